/*
 * Exercises ClientNet and AsyncNet/AsyncSession against a TcpListener on a free loopback port,
 * with the server side played by hand through raw sockets. Start wires the connect, fail and
 * disconnect handlers to events and keeps the NetWorkEvent they receive. Connect pairs the
 * client's connect with Accept and waits for the success callback. Read and Recv pull an exact
 * byte count or one whole packet with bounded waits. Packets are built with PacketSend so that
 * wire bytes can be compared directly, and Encrypt produces headers in the scheme CDescrypt is
 * tested against.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Network;
using Xunit;

// The server side of each test is a TcpListener on 127.0.0.1; every wait is bounded.
public class NetworkTests : IDisposable
{
	const int Wait = 10000;

	/// <summary>
	/// Port 0 lets the OS pick a free port; Port reads the chosen one back once the listener has
	/// started.
	/// </summary>
	TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	ClientNet client = new ClientNet();
	ManualResetEventSlim connected = new ManualResetEventSlim(), failed = new ManualResetEventSlim(), disconnected = new ManualResetEventSlim();
	NetWorkEvent connectEvent;
	BlockingCollection<string> errors = new BlockingCollection<string>();
	/// <summary>
	/// Starts at 0 and carries over between Encrypt calls, so packets must be encrypted in the same
	/// order they are sent.
	/// </summary>
	uint lastKey;

	public NetworkTests()
	{
		listener.Start();
		// Error messages land in a thread-safe collection so the test thread can assert on them
		// after the client's own threads report them.
		client.relpace_error_handler(msg => errors.Add(msg));
	}

	public void Dispose()
	{
		// Runs after every test, including ones that never connected or whose client was already
		// dropped by the server.
		client.Disconnect(true);
		listener.Stop();
	}

	int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

	void Start(int port, int queuesize = 4096)
	{
		Assert.True(client.Initialize("127.0.0.1", port, queuesize,
			(s, e) => { connectEvent = e; connected.Set(); },
			(s, e) => { connectEvent = e; failed.Set(); },
			(s, e) => disconnected.Set()));
		client.Connect();
	}

	Socket Accept()
	{
		var accept = listener.AcceptSocketAsync();
		Assert.True(accept.Wait(Wait));
		// With a timeout set, a blocking Receive in Read throws instead of hanging when the client
		// sends fewer bytes than expected.
		accept.Result.ReceiveTimeout = Wait;
		return accept.Result;
	}

	Socket Connect(int queuesize = 4096)
	{
		Start(Port, queuesize);
		Socket server = Accept();
		// The server socket is accepted first, then the client's success callback is awaited, so
		// the returned socket is the peer of this connection.
		Assert.True(connected.Wait(Wait));
		return server;
	}

	static byte[] Packet(ushort id, params byte[] body)
	{
		return new PacketSend(id, body).get_buffer();
	}

	static byte[] Read(Socket server, int size)
	{
		byte[] buffer = new byte[size];
		// Loops until exactly size bytes have arrived; n of 0 means the client closed early, which
		// fails the assertion.
		for (int got = 0; got < size; )
		{
			int n = server.Receive(buffer, got, size - got, SocketFlags.None);
			Assert.True(n > 0);
			got += n;
		}
		return buffer;
	}

	PacketRecv Recv()
	{
		PacketRecv packet = new PacketRecv();
		// On timeout the packet is returned unfilled, so its id reads 0 and the caller's id
		// assertion fails.
		SpinWait.SpinUntil(() => client.Recv(packet), Wait);
		return packet;
	}

	// Encrypts a header the way CDescrypt.decrypt undoes it: Client holds the hash of id and size,
	// which are XORed with this key and the one before it.
	byte[] Encrypt(byte[] packet, uint key)
	{
		BitConverter.GetBytes(key).CopyTo(packet, 0);
		// The hash covers the plain id and size, bytes 8-11, before they are XORed below.
		BitConverter.GetBytes(new CDescrypt().get_hash_value(packet, 8, 4)).CopyTo(packet, 4);
		byte[] process = BitConverter.GetBytes(key ^ lastKey);
		// i % 4 maps header bytes 8-11 onto bytes 0-3 of the combined key, so each byte of id and
		// size gets one key byte.
		for (int i = 8; i < 12; i++)
			packet[i] ^= process[i % 4];
		lastKey = key;
		return packet;
	}

	[Fact]
	public void Connect_RaisesSuccessWithTheSocketHandle()
	{
		Connect();

		Assert.True(client.Connected);
		// A successful connect is expected to carry a nonzero IntPtr socket handle in Result.
		Assert.IsType<IntPtr>(connectEvent.Result);
		Assert.NotEqual(IntPtr.Zero, (IntPtr)connectEvent.Result);
	}

	[Fact]
	public void Connect_NothingListening_RaisesFailedAndReportsTheError()
	{
		// The port is read before Stop, so the client then targets a port that refuses
		// connections.
		int port = Port;
		listener.Stop();
		Start(port);

		Assert.True(failed.Wait(Wait));
		Assert.False(connected.IsSet);
		Assert.True(errors.TryTake(out string msg, Wait));
		Assert.NotEmpty(msg);
		// A client whose connect failed must refuse to queue a packet.
		Assert.False(client.Send(new PacketSend(1, new byte[0])));
	}

	[Fact]
	public void Send_PutsEachPacketOnTheWireInOrder()
	{
		Socket server = Connect();

		Assert.True(client.Send(new PacketSend(5, new byte[] { 1, 2, 3 })));
		Assert.True(client.Send(new PacketSend(6, new byte[0])));

		// Each packet is a 12-byte header, then its body. For packet 5, bytes 0-7 are zero, id 5
		// is little-endian at 8-9, size 15 (12 + 3) is at 10-11, then body 1, 2, 3 follows. The
		// empty packet 6 follows with size 12, making 27 bytes in all.
		Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 5, 0, 15, 0, 1, 2, 3, 0, 0, 0, 0, 0, 0, 0, 0, 6, 0, 12, 0 }, Read(server, 27));
	}

	[Fact]
	public void Recv_YieldsWholePackets_SplitOrJoined()
	{
		Socket server = Connect();
		PacketRecv packet = new PacketRecv();
		Assert.False(client.Recv(packet));

		byte[] first = Packet(1, 10, 11, 12, 13);
		// Only 14 of the 16 bytes go out, so the client must hold the partial packet and yield
		// nothing yet.
		server.Send(first, 0, 14, SocketFlags.None);
		Thread.Sleep(100);
		Assert.False(client.Recv(packet));
		// The last 2 bytes of packet 1 arrive joined with two whole packets in a single send.
		List<byte> rest = new List<byte>(first[14..]);
		rest.AddRange(Packet(2));
		rest.AddRange(Packet(3, 30));
		server.Send(rest.ToArray());

		packet = Recv();
		Assert.Equal(1, packet.get_id());
		// 16 is the 12-byte header plus the 4-byte body.
		Assert.Equal(16, packet.get_size());
		Assert.Equal(new byte[] { 10, 11, 12, 13 }, packet.get_body());
		Assert.Equal(2, Recv().get_id());
		packet = Recv();
		Assert.Equal(3, packet.get_id());
		Assert.Equal(new byte[] { 30 }, packet.get_body());
		Assert.False(client.Recv(packet));
	}

	[Fact]
	public void Recv_FullQueue_DropsThePacket_AndKeepsReceiving()
	{
		// With a queue size of 20, the first 16-byte packet fits and the second is dropped. Packet
		// 3 still gets in after the first is taken out, and the connection stays up.
		Socket server = Connect(20);

		List<byte> two = new List<byte>(Packet(1, 1, 1, 1, 1));
		two.AddRange(Packet(2, 2, 2, 2, 2));
		server.Send(two.ToArray());
		// The pause lets both packets reach the queue before anything is dequeued.
		Thread.Sleep(300);
		Assert.Equal(1, Recv().get_id());
		Assert.False(client.Recv(new PacketRecv()));

		server.Send(Packet(3));
		Assert.Equal(3, Recv().get_id());
		Assert.True(client.Connected);
	}

	[Fact]
	public void Recv_HeaderSizeUnderTwelve_ReportsThenDisconnects()
	{
		Socket server = Connect();

		byte[] bad = Packet(1);
		// Byte 10 is the low byte of size; with a zero high byte the size becomes 11, one short of
		// the header length.
		bad[10] = 11;
		server.Send(bad);

		Assert.True(disconnected.Wait(Wait));
		Assert.Contains("invalid packet size", errors);
		Assert.False(client.Connected);
	}

	[Fact]
	public void Disconnect_Self_RaisesNoEvent_ServerClose_RaisesDisconnected()
	{
		Socket server = Connect();
		Assert.True(client.Disconnect(true));
		Assert.False(client.Connected);
		// Closing from the client side must not raise the disconnect handler; 500 ms bounds the
		// check.
		Assert.False(disconnected.Wait(500));

		// The event is reset so the second Connect on the same client waits for a fresh success
		// callback.
		connected.Reset();
		server = Connect();
		server.Close();
		Assert.True(disconnected.Wait(Wait));
	}

	[Fact]
	public void Disconnect_NoDisconnectHandler_ServerClose_LeavesDisconnectUsable()
	{
		// The failure and disconnect handlers are null, and the server closes the connection at
		// once, so the client's drop path runs with no handler to call.
		Assert.True(client.Initialize("127.0.0.1", Port, 4096, (s, e) => connected.Set(), null, null));
		client.Connect();
		Accept().Close();

		Assert.True(connected.Wait(Wait));
		Assert.True(SpinWait.SpinUntil(() => !client.Connected, Wait));
		// Disconnect runs on a task, so a hang fails the test instead of blocking the run.
		Assert.True(Task.Run(() => client.Disconnect(true)).Wait(Wait));
	}

	[Fact]
	public void Settings_RefusedWhileConnected()
	{
		// Both replacements are accepted before connecting and refused once connected, while Nagle
		// can still be switched.
		Assert.True(client.replace_descrypt(new CNotuse_Descrypt()));
		Assert.True(client.replace_buffer(new CBuffer(1024)));
		Connect();

		Assert.False(client.replace_descrypt(new CDescrypt()));
		Assert.False(client.replace_buffer(new CBuffer(1024)));
		client.Nagle = false;
		Assert.False(client.Nagle);
		client.Nagle = true;
		Assert.True(client.Nagle);
	}

	[Fact]
	public void CDescrypt_DecryptsRollingKeyHeaders_EvenSplit_AndPassesPlainOnes()
	{
		client.replace_descrypt(new CDescrypt());
		Socket server = Connect();

		// Packet 7 is 14 bytes; 13 go out first, and its last body byte follows after a pause.
		byte[] split = Encrypt(Packet(7, 1, 2), 0x12345678);
		server.Send(split, 0, 13, SocketFlags.None);
		Thread.Sleep(100);
		server.Send(split[13..]);
		// The key for packet 8 is combined with packet 7's key, because lastKey has carried over.
		server.Send(Encrypt(Packet(8, 3), 0x0badf00d));
		byte[] plain = Packet(9);
		// Only the hash is filled in, and id and size are left unXORed; the client must still
		// accept this packet after the two encrypted ones.
		BitConverter.GetBytes(new CDescrypt().get_hash_value(plain, 8, 4)).CopyTo(plain, 4);
		server.Send(plain);

		PacketRecv packet = Recv();
		Assert.Equal(7, packet.get_id());
		Assert.Equal(new byte[] { 1, 2 }, packet.get_body());
		packet = Recv();
		Assert.Equal(8, packet.get_id());
		// Size 13 is the header plus one body byte, which shows size was decoded as well as id.
		Assert.Equal(13, packet.get_size());
		Assert.Equal(9, Recv().get_id());
	}

	[Fact]
	public void CDescrypt_HashMismatch_FailsAndCloses()
	{
		client.replace_descrypt(new CDescrypt());
		Socket server = Connect();

		byte[] bad = Encrypt(Packet(7), 0x12345678);
		// Flipping one bit of the stored hash makes it disagree with the decoded id and size.
		bad[4] ^= 1;
		server.Send(bad);

		Assert.True(disconnected.Wait(Wait));
		Assert.Contains("decrypt fail", errors);
		// No packet from the rejected header reaches the receive queue.
		Assert.False(client.Recv(new PacketRecv()));
	}

	[Theory]
	[InlineData("parser refuses")]
	[InlineData("parser throws")]
	[InlineData("size under twelve")]
	[InlineData("server closes")]
	[InlineData("session disconnects")]
	public void AsyncSession_ParsesPackets_AndCallsClosedSession(string cause)
	{
		BlockingCollection<ushort> parsed = new BlockingCollection<ushort>();
		ManualResetEventSlim closed = new ManualResetEventSlim();
		AsyncNet net = new AsyncNet();
		net.Init(2);
		// The parser records every id, throws for id 8 and returns false for id 9; these are the
		// two parser-side causes.
		net.SetSessionInfo(1, 4096, (packet, session) =>
		{
			parsed.Add(packet.get_id());
			if (packet.get_id() == 8)
				throw new InvalidOperationException();
			return packet.get_id() != 9;
		}, session => closed.Set());
		AsyncSession session = net.GetSession(1);

		session.Connect("127.0.0.1", Port);
		Socket server = Accept();
		Assert.True(SpinWait.SpinUntil(session.IsConnected, Wait));

		session.Send(new PacketSend(1, new byte[] { 1 }));
		session.Send(new PacketSend(2, new byte[] { 2, 2 }));
		// The two packets of 13 and 14 bytes arrive back to back as 27 bytes and are echoed to the
		// session unchanged, joined in one send.
		byte[] sent = Read(server, 27);
		Assert.Equal(Packet(1, 1), sent[..13]);
		Assert.Equal(Packet(2, 2, 2), sent[13..]);
		server.Send(sent);
		Assert.True(parsed.TryTake(out ushort id, Wait));
		Assert.Equal(1, id);
		Assert.True(parsed.TryTake(out id, Wait));
		Assert.Equal(2, id);
		Assert.False(closed.IsSet);

		byte[] bad = Packet(3);
		// A size of 4 is under the 12-byte header.
		bad[10] = 4;
		switch (cause)
		{
			case "parser refuses": server.Send(Packet(9)); break;
			case "parser throws": server.Send(Packet(8)); break;
			case "size under twelve": server.Send(bad); break;
			case "server closes": server.Close(); break;
			case "session disconnects": session.DisConnect(); break;
		}

		Assert.True(closed.Wait(Wait));
		Assert.False(session.IsConnected());
		// The session keeps its index and the pool keeps its size after the session closes.
		Assert.Equal(1, session.GetSessionIndex());
		Assert.Equal(2, net.GetSessionCount());
	}

	[Fact]
	public void AsyncSession_ConnectRefused_CallsClosedSession()
	{
		ManualResetEventSlim closed = new ManualResetEventSlim();
		AsyncNet net = new AsyncNet();
		net.Init(1);
		net.SetSessionInfo(0, 4096, (packet, session) => true, session => closed.Set());
		int port = Port;
		// The listener is stopped so the session's connect is refused.
		listener.Stop();

		net.GetSession(0).Connect("127.0.0.1", port);

		Assert.True(closed.Wait(Wait));
		Assert.False(net.GetSession(0).IsConnected());
	}

	[Fact]
	public void AsyncSession_ReconnectAfterAPartialPacket_StartsWithAnEmptyBuffer()
	{
		BlockingCollection<ushort> parsed = new BlockingCollection<ushort>();
		ManualResetEventSlim closed = new ManualResetEventSlim();
		PacketParser parser = (packet, session) => { parsed.Add(packet.get_id()); return true; };
		AsyncNet net = new AsyncNet();
		net.Init(1);
		AsyncSession session = net.GetSession(0);

		net.SetSessionInfo(0, 4096, parser, s => closed.Set());
		session.Connect("127.0.0.1", Port);
		Socket server = Accept();
		// Only 5 bytes of a 13-byte packet arrive before the close. After reconnecting, packet 2
		// must parse as the first packet, which requires those leftover bytes to be gone.
		server.Send(Packet(1, 1)[..5]);
		server.Close();
		Assert.True(closed.Wait(Wait));

		// Session info is set again before the second Connect, as it was before the first.
		net.SetSessionInfo(0, 4096, parser, s => closed.Set());
		session.Connect("127.0.0.1", Port);
		Accept().Send(Packet(2, 2));

		Assert.True(parsed.TryTake(out ushort id, Wait));
		Assert.Equal(2, id);
	}
}
