/*
 * Decrypts packets whose first eight bytes hold a key part and a hash. The bytes after them are
 * XORed with a key that changes every packet, then checked against that hash.
 */
using System;

namespace Network
{
    public class CDescrypt : IDescrypt
    {
        public CDescrypt()
        {
            _process_key = new Byte[KEY_SIZE];
            _sync_key = new Byte[KEY_SIZE];
            
        }

        /// <summary>
        /// Zeroes both keys so the next decrypt starts the key chain afresh.
        /// </summary>
        public void init()
        {
            for (int i = 0; i < KEY_SIZE; i++)
            {
                _process_key[i] = 0;
                _sync_key[i] = 0;
            }
        }

        /// <summary>
        /// Multiplicative hash whose int arithmetic wraps on overflow; for a single byte 5 the
        /// result is 0*63689+5 = 5.
        /// </summary>
        public Int32 get_hash_value(Byte[] buffer, Int32 buffer_start_pos, Int32 buffer_size)
        {
            unsafe
            {
                const int p = 378551;
                int b = 63689;
                int b_hash_value = 0;
                for (int i = 0; i < buffer_size; i++)
                {
                    b_hash_value = b_hash_value * b + buffer[(buffer_start_pos + i)];
                    b *= p;
                }

                return b_hash_value;
            }
        }

        public Boolean decrypt(Byte[] encrypted_data, Int32 encrypted_start_pos, Int32 encrypted_size, Byte[] data, Int32 data_start_pos, out Int32 data_size)
        {
            Int32 hash_value = 0;
            for (int i = 0; i < KEY_SIZE; i++)
            {
                // This packet's key is its first four bytes XORed with the previous packet's first
                // four, which are kept in _sync_key, so packets must pass through here in the
                // order they arrived.
                _process_key[i] = (Byte)(encrypted_data[(encrypted_start_pos + i)] ^ _sync_key[i]);
            }

            Buffer.BlockCopy(encrypted_data, encrypted_start_pos, _sync_key, 0, KEY_SIZE);

            unsafe
            {
                fixed(byte* _pkey = &encrypted_data[encrypted_start_pos + KEY_SIZE])
                {
                    hash_value = *( (int*) _pkey);                 
                }
            }

            //암호화 안하는 옵션
            if (hash_value == get_hash_value(encrypted_data, (encrypted_start_pos + (KEY_SIZE + CRC_SIZE)), encrypted_size-ENCRYPT_INFO_SIZE))
            {
                // When the hash already matches the bytes as received, they are treated as
                // unencrypted and left unchanged.
                data_size = encrypted_size;
                return true;
            }

            for (int i = ENCRYPT_INFO_SIZE; i < encrypted_size; i++)
            {
                // Byte i uses key byte i % 4, so byte 9 is XORed with key byte 1.
                data[encrypted_start_pos + i] = (Byte)(encrypted_data[encrypted_start_pos + i] ^ _process_key[i % 4]);
            }

            if (hash_value != get_hash_value(data, (encrypted_start_pos + (KEY_SIZE + CRC_SIZE)), (encrypted_size - ENCRYPT_INFO_SIZE)))
            {
                // A hash that still does not match after the XOR reports failure with size 0.
                data_size = 0;
                return false;
            }

            data_size = encrypted_size;
            return true;
        }

        public const int KEY_SIZE = sizeof(Int32);
        public const int CRC_SIZE = sizeof(Int32);
        public const int ENCRYPT_INFO_SIZE = KEY_SIZE + CRC_SIZE;

        private Byte[] _process_key;
        private Byte[] _sync_key;
    }
}
