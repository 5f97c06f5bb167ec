/*
 * Maps a string to a 64-bit value by hashing its UTF-16 bytes with SHA-256 and folding three of
 * the four 8-byte blocks together with XOR. StringToUniqueInt64 only forwards to
 * GetInt64UniqueHashCode.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace PST_RestorerLogic
{
    class Global_Utils
    {
        public long StringToUniqueInt64(string str)
        {
            return GetInt64UniqueHashCode(str);
        }

        internal long GetInt64UniqueHashCode(string strText)
        {
            // Locks on the instance, so concurrent calls on the same object run one at a time.
            lock (this)
            {
                long hashCode = 0;
                // Null or empty input skips hashing and returns 0.
                if (!string.IsNullOrEmpty(strText))
                {
                    //Unicode Encode Covering all characterset
                    byte[] byteContents = Encoding.Unicode.GetBytes(strText);
                    SHA256 hash = new SHA256CryptoServiceProvider();
                    byte[] hashText = hash.ComputeHash(byteContents);

                    //32Byte hashText separate
                    //hashCodeStart = 0~7  8Byte
                    //hashCodeMedium = 8~15 8Byte
                    //hashCodeEnd = 24~31  8Byte
                    //and Fold
                    long hashCodeStart = BitConverter.ToInt64(hashText, 0);
                    long hashCodeMedium = BitConverter.ToInt64(hashText, 8);
                    long hashCodeEnd = BitConverter.ToInt64(hashText, 24);
                    hashCode = hashCodeStart ^ hashCodeMedium ^ hashCodeEnd;
                }
                return hashCode;
            }
        }

    }
}
