/*
 * Byte buffer with a read and a write position. Received bytes go in at the write position, whole
 * packets are taken from the read position, and arrange moves what is left to the front.
 */
using System;
using System.Net.Sockets;

namespace Network
{
    public class CBuffer 
    {
        protected Int32   _read_pos;
        protected Int32   _write_pos;
        protected Byte[] _buffer;
        protected Int32 _max_size;

        public CBuffer(Int32 max_size) 
        {
            _max_size = max_size;
            _read_pos = 0;
            _write_pos = 0;
            _buffer = new byte[max_size];
        }

        /// <summary>
        /// Blocks on one stream read into the free space; NetworkStream returns zero bytes when the
        /// peer has closed, and that gives false.
        /// </summary>
        virtual public bool recv_data_copy(NetworkStream networkStream) 
        {
            Int32 recvCount = networkStream.Read(get_buffer(), get_write_pos(), get_emtpy_size());

            if (recvCount == 0)
                return false;

            set_write_pos(recvCount);
            return true;
        }

        //public method
        public Byte[] get_buffer()
        {
            return _buffer;
        }

        public Int32 get_read_pos()
        {
            return _read_pos;
        }

        public Int32 get_write_pos()
        {
            return _write_pos;
        }

        /// <summary>
        /// Adds to the position rather than setting it, as set_write_pos does too.
        /// </summary>
        public void set_read_pos(Int32 add_pos)
        {
            _read_pos += add_pos;
        }
        public void set_write_pos(Int32 add_pos)
        {
            _write_pos += add_pos;
        }

        public Int32 get_max_size()
        {
            return _max_size;
        }
        public Int32 get_emtpy_size()
        {
            return (_max_size - get_used_size());
        }

        public Int32 get_used_size()
        {
            return ( _write_pos - _read_pos );
        }

        /// <summary>
        /// With read 4 and write 7, the three unread bytes move to 0..2, leaving read 0 and write
        /// 3; with nothing unread, both positions just reset to 0.
        /// </summary>
        public void arrange()
        {
            Int32 used_size = get_used_size();
            if (used_size <= 0)
            {
                _write_pos = _read_pos = 0;
                return;
            }

            Buffer.BlockCopy(_buffer, _read_pos, _buffer, 0, used_size);
            _read_pos = 0;
            _write_pos = used_size;
        }
    }
}
