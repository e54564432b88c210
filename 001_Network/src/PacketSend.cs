/*
 * Builds an outgoing packet in one array: a 12-byte header, whose id and size fields are written
 * through a pointer over the array, followed by a copy of the body.
 */
using System;

namespace Network
{
    public class PacketSend
    {
        //헤더(12 byte)와 body를 합친 보낼 패킷
        private Byte[] _buffer;

        public PacketSend(UInt16 id, Byte[] body)
        {
            _buffer = new Byte[Constants.PacketheaderSize + body.Length];

            unsafe
            {
                fixed(byte* _packet = _buffer)
                {
                    Packet_HEADER* cast_packet = (Packet_HEADER*)_packet;
                    cast_packet->_Header.id = id;
                    // Size counts the header too, so a 3-byte body gives 15; the other header
                    // bytes stay zero from the allocation.
                    cast_packet->_Header.size = (UInt16)_buffer.Length;
                }
            }

            Buffer.BlockCopy(body, 0, _buffer, Constants.PacketheaderSize, body.Length);
        }

        public Byte[] get_buffer()
        {
            return _buffer;
        }
    }
}
