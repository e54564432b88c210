/*
 * Byte layouts of the packet header, packed with no padding: a 4-byte sequence, a 4-byte Client
 * field and a 4-byte header whose size field sits at byte offset 10.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Network
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct Packet_HEADER
	{
		public common _Common;
        public UInt32 Client;
		public header _Header;
	};

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct common
	{
		[FieldOffset(0)]
		public UInt32 sequence;
	};

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct header
	{
		[FieldOffset(0)]
		public UInt32 packetstruct;
		[FieldOffset(0)]
		public UInt16 id;
		[FieldOffset(2)]
		public UInt16 size;
	};
}
