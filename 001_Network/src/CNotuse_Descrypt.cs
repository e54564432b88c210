/*
 * Pass-through decryptor: decrypt reports success with the input size and leaves the caller's
 * bytes as they are, and the hash is always 0.
 */
using System;

namespace Network
{
    public class CNotuse_Descrypt : IDescrypt
    {

        public void     init() { }
        public Int32    get_hash_value(Byte[] buffer, Int32 buffer_start_pos, Int32 buffer_size) { return 0; }
        public Boolean  decrypt(Byte[] encrypted_data, Int32 encrypted_start_pos, Int32 encrypted_size, Byte[] data, Int32 data_start_pos, out Int32 data_size)
        {
            data = encrypted_data;
            data_size = encrypted_size;
            return true;
        }
    };
}
