using System;

namespace Network
{
    public interface IDescrypt
    {
        void   init();

        Int32  get_hash_value(Byte[] buffer, Int32 buffer_start_pos, Int32 buffer_size);
        /// <summary>
        /// Returns false on failure; data_size receives the number of bytes produced.
        /// </summary>
        Boolean  decrypt(Byte[] encrypted_data, Int32 encrypted_start_pos, Int32 encrypted_size, Byte[] data, Int32 data_start_pos, out Int32 data_size);
    }//암호화 되어 있는 encrypt 데이터를 가지고 decrypt 해서 data를 데이터를 뺏어 오기 때문에 mutable 하다.
}
