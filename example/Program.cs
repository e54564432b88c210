// Uses both parts as a client would: prints the records of a .tdb file, then sends two packets
// to a server and prints what comes back.
// Usage: Example <file.tdb> <host> <port>
using System;
using System.Text;
using System.Threading;
using Network;
using TDBLoader;

string file = args[0];
TDBManager manager = new TDBManager();
// Type 1 and table 1 are the numbers the table is stored under, and the lookups below use the same
// pair; any result other than NO_PROBLEM is an error code, turned into text by GetAssertString.
byte result = manager.LoadTdbFile(1, ref file, 1);
if (result != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
{
	Console.WriteLine("load failed: " + TDBManager.GetAssertString(result));
	return 1;
}

TDBTableManager tables = manager.GetTDBTableManager();
UInt32 columns = 0, records = 0;
tables.GetColumnCount(ref columns, 1, 1);
tables.GetRecordCount(ref records, 1, 1);

StringClass name = new StringClass();
StringBuilder line = new StringBuilder("ID");
for (UInt32 c = 0; c < columns; c++)
{
	tables.GetColumnNameByIndex(1, 1, c, ref name);
	line.Append('\t').Append(name.m_string);
}
Console.WriteLine(line);

for (UInt32 r = 0; r < records; r++)
{
	UInt32 unique = 0;
	tables.GetRecordUniqueByIndex(ref unique, 1, 1, r);
	line = new StringBuilder(unique.ToString());
	for (UInt32 c = 0; c < columns; c++)
	{
		RECORD_DATA data = new RECORD_DATA();
		tables.GetColumnValueByIndex(ref data, 1, 1, r, c);
		// Text columns are checked first; any column that is neither text nor TDB_NUMBER is
		// printed from SingleValue.
		if (TDBManager.CheckStringType(ref data))
			line.Append('\t').Append(data.StringValue.m_string);
		else if (data.DataType == TDB_TYPE.TDB_NUMBER)
			line.Append('\t').Append(data.IntegerValue);
		else
			line.Append('\t').Append(data.SingleValue);
	}
	Console.WriteLine(line);
}

ManualResetEvent answered = new ManualResetEvent(false);
bool connected = false;
ClientNet client = new ClientNet();
// The success and failure handlers both release the wait, but only success sets connected. The
// check below tells the two apart, and the 5-second timeout covers the case where neither fires.
client.Initialize(args[1], int.Parse(args[2]), 4096,
	(sender, e) => { connected = true; answered.Set(); },
	(sender, e) => answered.Set(),
	(sender, e) => Console.WriteLine("disconnected by the server"));
client.Connect();
if (!answered.WaitOne(5000) || !connected)
{
	Console.WriteLine("could not connect");
	return 1;
}

client.Send(new PacketSend(1, Encoding.UTF8.GetBytes("hello")));
client.Send(new PacketSend(2, Encoding.UTF8.GetBytes("world")));

PacketRecv packet = new PacketRecv();
// Each packet gets up to 5 seconds of polling, and the loop stops at the first timeout, so fewer
// than two lines may print.
for (int i = 0; i < 2 && SpinWait.SpinUntil(() => client.Recv(packet), 5000); i++)
	Console.WriteLine("packet " + packet.get_id() + ": " + Encoding.UTF8.GetString(packet.get_body()));

client.Disconnect(true);
return 0;
