using System;
using System.Security.Cryptography;

namespace ValriZo
{
    /// <summary>
    /// Hash helpers over hex strings.
    /// </summary>
    public class Hash
    {
        /// <summary>
        /// SHA-512 of the bytes that the hex string stands for, as 128 upper-case hex characters.
        /// </summary>
        public static string SHA512_Calc(string HexStr)
        {
            byte[] Data = HDStr.HexStr2ByteArrary(HexStr);
            using (SHA512 Sha = SHA512.Create())
            {
                return HDStr.ByteArrary2HexStr(Sha.ComputeHash(Data));
            }
        }
    }
}
