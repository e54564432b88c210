using System;

namespace Network
{
    //보낼 패킷을 모아두는 큐 (사용자 thread와 sender가 같이 사용)
    public class SendQueue
    {
        //아직 FrontData로 넘기지 않은 byte들
        private Byte[] _buffer;
        private Int32 _write_pos;
        //FrontData로 넘겼지만 Dequeue되지 않은(보내는 중인) byte 수
        private Int32 _sending_size;

        private Object lockobj = new System.Object();

        public bool Initialize(Int32 size)
        {
            lock(lockobj)
            {
                _buffer = new Byte[size];
                _write_pos = 0;
                _sending_size = 0;
            }
            return true;
        }

        //넣은 byte 수, 자리가 없으면 0
        public Int32 Enqueue(PacketSend packetsend)
        {
            Byte[] packet = packetsend.get_buffer();

            lock(lockobj)
            {
                if(_buffer.Length - _write_pos - _sending_size < packet.Length)
                    return 0;

                Buffer.BlockCopy(packet, 0, _buffer, _write_pos, packet.Length);
                _write_pos += packet.Length;
            }
            return packet.Length;
        }

        //기다리는 byte를 한 덩어리로 복사해서 넘긴다. 넘긴 byte는 다시 넘기지 않는다.
        public bool FrontData(ref Byte[] buffer, out Int32 pos, out Int32 size)
        {
            lock(lockobj)
            {
                pos = 0;
                size = _write_pos;
                if(size == 0)
                    return false;

                buffer = new Byte[size];
                Buffer.BlockCopy(_buffer, 0, buffer, 0, size);

                _write_pos = 0;
                _sending_size += size;
            }
            return true;
        }

        //보낸 byte 만큼 자리를 돌려준다
        public void Dequeue(Int32 size)
        {
            lock(lockobj)
            {
                _sending_size = Math.Max(0, _sending_size - size);
            }
        }

        public void Clear()
        {
            lock(lockobj)
            {
                _write_pos = 0;
                _sending_size = 0;
            }
        }
    }
}
