using System;

namespace Network
{
    public class Constants
    {
        //Packet_HEADER의 크기 (sequence 4 + Client 4 + id 2 + size 2)
        public const Int32 PacketheaderSize = 12;
    }
}
