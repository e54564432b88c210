/*
 * Keeps received packets in first-in, first-out order, each as its own copied array, all guarded
 * by one lock and limited by a byte budget. Enqueue refuses a packet that would push the stored
 * byte total past the limit set by Initialize. Dequeue hands the oldest array to a PacketRecv and
 * gives its bytes back to the budget.
 */
using System;

namespace Network
{
    //받은 패킷을 하나씩 쌓아두는 큐 (receiver와 사용자 thread가 같이 사용)
    public class Queue
    {
        private System.Collections.Generic.Queue<Byte[]> _packets = new System.Collections.Generic.Queue<Byte[]>();
        private Int32 _used_size;
        private Int32 _max_size;

        private Object lockobj = new System.Object();

        public bool Initialize(Int32 size)
        {
            lock(lockobj)
            {
                _max_size = size;
                _packets.Clear();
                _used_size = 0;
            }
            return true;
        }

        //가득 차면 패킷을 버리고 false
        public bool Enqueue(Byte[] buffer, Int32 pos, Int32 size)
        {
            lock(lockobj)
            {
                // With a limit of 20, one 16-byte packet fits in an empty queue, but a second
                // would make 32 and is refused until the first is dequeued.
                if(_max_size < _used_size + size)
                    return false;

                Byte[] packet = new Byte[size];
                Buffer.BlockCopy(buffer, pos, packet, 0, size);

                _packets.Enqueue(packet);
                _used_size += size;
            }
            return true;
        }

        public bool Dequeue(PacketRecv packetrecv)
        {
            lock(lockobj)
            {
                if(_packets.Count == 0)
                    return false;

                Byte[] packet = _packets.Dequeue();
                _used_size -= packet.Length;

                packetrecv.set_buffer(packet);
            }
            return true;
        }

        public void Clear()
        {
            lock(lockobj)
            {
                _packets.Clear();
                _used_size = 0;
            }
        }
    }
}
