/*
 * Implements the XXTEA block cipher over arrays of 32-bit words. Byte-array wrappers pack bytes
 * little-endian into words, run the word-level routine and unpack the result. The word routines
 * work in place and return the array they were given. Keys are used as four words and zero-padded
 * when shorter. No length is stored with the data, so byte output is always a whole number of
 * 4-byte words.
 */
using System;
using System.Text;


namespace BitMap.Protocol
{
    /// <summary>
    /// XXTEA encryption algorithm library for .NET.
    /// </summary>
    public class XXTEA
    {
        /// <summary>
        /// Private constructor, so the class cannot be instantiated; every member is static.
        /// </summary>
        private XXTEA() { }
        #region "Encrypt / Decrypt Functions"

        /// <summary>
        /// Encrypt data with key.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] Data, byte[] Key)
        {
            // Empty input is returned as the same array instance.
            if (Data.Length == 0)
            {
                return Data;
            }
            // Other inputs are padded to whole words: 5 bytes become 2 words and an 8-byte result.
            // Inputs of 1 to 4 bytes form a single word, which the word-level Encrypt returns
            // unchanged.
            return ToByteArray(Encrypt(ToUInt32Array(Data, false), ToUInt32Array(Key, false)), false);
        }

        /// <summary>
        /// Decrypt data with key.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] Data, byte[] Key)
        {
            if (Data.Length == 0)
            {
                return Data;
            }
            return ToByteArray(Decrypt(ToUInt32Array(Data, false), ToUInt32Array(Key, false)), false);
        }

        /// <summary>
        /// Encryption Algorithm.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        #region "XXTEA Encrypt Algorithm"
        public static UInt32[] Encrypt(UInt32[] v, UInt32[] k)
        {
            // n is the index of the last word; arrays with fewer than two words are returned as
            // they are.
            Int32 n = v.Length - 1;
            if (n < 1)
            {
                return v;
            }
            UInt32 z, y, sum, e, DELTA = 0x9e3779b9;
            Int32 p, q;
            // Keys shorter than four words are copied into a zero-filled four-word array, leaving
            // the caller's array untouched. Words past the fourth are never read, because the key
            // index (p & 3) ^ e is always 0 to 3.
            if (k.Length < 4)
            {
                UInt32[] Key = new UInt32[4];
                k.CopyTo(Key, 0);
                k = Key;
            }
            z = v[n];
            y = v[0];
            sum = 0;
            // The round count is 6 + 52 / word count: 2 words give 32 rounds, 8 words give 12, and
            // 53 or more words give 6.
            for (q = 6 + 52 / (n + 1); q-- > 0; )
            {
                sum += DELTA;
                // e takes bits 2 and 3 of sum; XORed with the low two bits of the word position,
                // it picks the key word.
                e = sum >> 2 & 3;
                for (p = 0; p < n; p++)
                {
                    y = v[p + 1];
                    // Each word is updated from its left neighbour z, already updated this round,
                    // and its right neighbour y, not yet updated.
                    z = v[p] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[((p & 3) ^ e)] ^ z);
                }
                y = v[0];
                // The last word wraps around and uses v[0] as its right neighbour; p equals n
                // here, so its key index is (n & 3) ^ e.
                z = v[n] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[((p & 3) ^ e)] ^ z);
            }
            return v;
        }
        #endregion

        /// <summary>
        /// Decryption Algorithm.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        #region "XXTEA Decrypt Algorithm"
        public static UInt32[] Decrypt(UInt32[] v, UInt32[] k)
        {
            Int32 n = v.Length - 1;
            if (n < 1)
            {
                return v;
            }
            UInt32 z, y, sum, e, DELTA = 0x9e3779b9;
            Int32 p;
            if (k.Length < 4)
            {
                UInt32[] Key = new UInt32[4];
                k.CopyTo(Key, 0);
                k = Key;
            }
            z = v[n];
            y = v[0];
            // Starts sum at the value Encrypt reaches after its last round. The int-by-uint
            // product is computed as a long and the cast keeps its low 32 bits, so subtracting
            // DELTA once per round brings sum back to exactly 0.
            sum = (UInt32)((6 + 52 / (n + 1)) * DELTA);
            while (sum != 0)
            {
                e = sum >> 2 & 3;
                // Walks from the last word down to the first. When word p is restored, its right
                // neighbour y already holds its restored value and its left neighbour z still
                // holds the encrypted value, the same pair Encrypt used.
                for (p = n; p > 0; p--)
                {
                    z = v[p - 1];
                    y = v[p] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[((p & 3) ^ e)] ^ z);
                }
                z = v[n];
                // After the loop p is 0, so the first word uses key index e, matching Encrypt's
                // first step.
                y = v[0] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[((p & 3) ^ e)] ^ z);
                sum -= DELTA;
            }
            return v;
        }

        #endregion

        #endregion
        #region "Subsidiary functions"

        /// <summary>
        /// Convert byte array to UInt32 array.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="IncludeLength"></param>
        /// <returns></returns>
        private static UInt32[] ToUInt32Array(byte[] Data, Boolean IncludeLength)
        {
            // Rounds the byte count up to whole words: 5 bytes give 2 words, and 8 bytes also give
            // 2.
            Int32 n = (((Data.Length & 3) == 0) ? (Data.Length >> 2) : ((Data.Length >> 2) + 1));
            UInt32[] Result;
            if (IncludeLength)
            {
                Result = new UInt32[n + 1];
                // With IncludeLength, an extra final word holds the byte count; both callers in
                // this class pass false.
                Result[n] = (UInt32)Data.Length;
            }
            else
            {
                Result = new UInt32[n];
            }
            n = Data.Length;
            for (Int32 i = 0; i < n; i++)
            {
                // Byte i fills bits 8*(i mod 4) and up of word i/4, so bytes 01 02 03 04 form
                // 0x04030201; missing trailing bytes stay zero.
                Result[i >> 2] |= (UInt32)Data[i] << ((i & 3) << 3);
            }
            return Result;
        }

        /// <summary>
        /// Convert UInt32 array to byte array.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="IncludeLength"></param>
        /// <returns></returns>
        private static byte[] ToByteArray(UInt32[] Data, Boolean IncludeLength)
        {
            Int32 n = Data.Length << 2;
            byte[] Result;
            if (IncludeLength)
            {
                // With IncludeLength, the last word is read as a byte count and must not exceed
                // the packed size, or XXTEAException is thrown. The callers here pass false, so
                // the result is always 4 bytes per word.
                Int32 m = (Int32)Data[Data.Length - 1];
                if (m > n)
                {
                    throw new XXTEAException("XXTEA Decrypt Error: Wrong input data.");
                }
                else
                {
                    n = m;
                }
            }
            Result = new byte[n];
            for (Int32 i = 0; i < Data.Length; i++)
            {
                // BitConverter writes in the machine's byte order, which matches the little-endian
                // packing in ToUInt32Array on little-endian hosts.
                BitConverter.GetBytes(Data[i]).CopyTo(Result, i * 4);
            }
            return Result;
        }
        #endregion
    }

}
