/*
 * Holds one received packet with its header. set_buffer keeps the array and copies its leading
 * Packet_HEADER out of the raw bytes. The getters read id and size from that copy or slice off the
 * body.
 */
using System;

namespace Network
{
    public class PacketRecv
    {
        //받은 패킷 하나 (헤더 포함)
        private Byte[] _buffer;
        private Packet_HEADER _header;

        public unsafe void set_buffer(Byte[] buffer)
        {
            _buffer = buffer;

            fixed(byte* _packet = _buffer)
            {
                _header = *(Packet_HEADER*)_packet;
            }
        }

        public UInt16 get_id()
        {
            return _header._Header.id;
        }

        public UInt16 get_size()
        {
            return _header._Header.size;
        }

        public Byte[] get_body()
        {
            // Body length comes from the array length, not from the header's size field; a 16-byte
            // array gives a 4-byte body.
            Byte[] body = new Byte[_buffer.Length - Constants.PacketheaderSize];
            Buffer.BlockCopy(_buffer, Constants.PacketheaderSize, body, 0, body.Length);
            return body;
        }
    }
}
