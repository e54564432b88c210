// Stand-in for the game server the client talks to, not the server itself: it listens on
// 127.0.0.1 and sends every whole packet (size in header bytes 10-11) back, unchanged, to the
// client that sent it, until that client closes.
// Usage: EchoServer <port>
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("echo server on 127.0.0.1:" + args[0]);

while (true)
{
	Socket client = listener.AcceptSocket();
	new Thread(() => Echo(client)) { IsBackground = true }.Start();
}

static void Echo(Socket client)
{
	using (client)
	{
		byte[] header = new byte[12];
		while (Read(client, header, 0, 12))
		{
			int size = BitConverter.ToUInt16(header, 10);
			if (size < 12)
				return;

			byte[] packet = new byte[size];
			Buffer.BlockCopy(header, 0, packet, 0, 12);
			if (!Read(client, packet, 12, size - 12))
				return;

			client.Send(packet);
		}
	}
}

static bool Read(Socket client, byte[] buffer, int pos, int count)
{
	try
	{
		while (count > 0)
		{
			int n = client.Receive(buffer, pos, count, SocketFlags.None);
			if (n == 0)
				return false;
			pos += n;
			count -= n;
		}
		return true;
	}
	catch (SocketException)
	{
		return false;
	}
}
