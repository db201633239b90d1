/*
 * Implements a 128-bit block cipher with a 32-round key schedule and wraps it in hex-string
 * helpers for block encryption, length-headed encryption and a chained MAC, plus a second
 * transform built around a native SM1 routine. The public hex entry points strip spaces, tabs and
 * commas, check lengths, and hand each 16-byte block to the round functions, which share the
 * static Sbox, FK and CK tables. The SM4S methods put every SM1 call between two SM4
 * encrypt/decrypt pairs whose keys are cached in four static strings. GenSm1ProtectKeys fills that
 * cache before use: one key of each pair comes from RSA over a hash of WMI hardware data, and the
 * other from a matching entry in a licence file under .\Driver, which is created when absent.
 * Length errors are reported through HDStr.MsgBox and an empty return string.
 */
using System;
using System.Numerics;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

/************************************************************
 * 注：该代码是SM4，以及SM4保护算法C#版本的代码。
 ************************************************************/

namespace ValriZo
{
    //----------------------------------------------------------------
    // SM4加解密的静态类定义开始
    //----------------------------------------------------------------
    public class SM4
    {
        /// <summary>
        /// Native entry point in the library file under .\Driver. SM1_Enc calls it with a 16-byte
        /// data length, a 1024-byte result buffer, RstLen written back by reference and a 32-byte
        /// message buffer holding the ASCII routine name; a return of 0 is treated as success.
        /// </summary>
        [DllImport(".\\Driver\\SharpErr.dat", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SM1Enc(byte[] pKeyBuf, byte[] pDataBuf, int DataLen, byte[] pRstBuf, ref int RstLen, byte[] StrMsg);

        /// <summary>
        /// Native decrypt entry point, called by SM1_Dec with the same argument layout and success
        /// rule as SM1Enc.
        /// </summary>
        [DllImport(".\\Driver\\SharpErr.dat", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SM1Dec(byte[] pKeyBuf, byte[] pDataBuf, int DataLen, byte[] pRstBuf, ref int RstLen, byte[] StrMsg);
        //----------------------------------------------------------------
        #region //--SM4相关程序-----------------------------------------------
        //----------------------------------------------------------------
        //SBOX表
        private static uint[] Sbox = new uint[256]
          {
            0xD6, 0x90, 0xE9, 0xFE, 0xCC, 0xE1, 0x3D, 0xB7, 0x16, 0xB6, 0x14, 0xC2, 0x28, 0xFB, 0x2C, 0x05,
            0x2B, 0x67, 0x9A, 0x76, 0x2A, 0xBE, 0x04, 0xC3, 0xAA, 0x44, 0x13, 0x26, 0x49, 0x86, 0x06, 0x99,
            0x9C, 0x42, 0x50, 0xF4, 0x91, 0xEF, 0x98, 0x7A, 0x33, 0x54, 0x0B, 0x43, 0xED, 0xCF, 0xAC, 0x62,
            0xE4, 0xB3, 0x1C, 0xA9, 0xC9, 0x08, 0xE8, 0x95, 0x80, 0xDF, 0x94, 0xFA, 0x75, 0x8F, 0x3F, 0xA6,
            0x47, 0x07, 0xA7, 0xFC, 0xF3, 0x73, 0x17, 0xBA, 0x83, 0x59, 0x3C, 0x19, 0xE6, 0x85, 0x4F, 0xA8,
            0x68, 0x6B, 0x81, 0xB2, 0x71, 0x64, 0xDA, 0x8B, 0xF8, 0xEB, 0x0F, 0x4B, 0x70, 0x56, 0x9D, 0x35,
            0x1E, 0x24, 0x0E, 0x5E, 0x63, 0x58, 0xD1, 0xA2, 0x25, 0x22, 0x7C, 0x3B, 0x01, 0x21, 0x78, 0x87,
            0xD4, 0x00, 0x46, 0x57, 0x9F, 0xD3, 0x27, 0x52, 0x4C, 0x36, 0x02, 0xE7, 0xA0, 0xC4, 0xC8, 0x9E,
            0xEA, 0xBF, 0x8A, 0xD2, 0x40, 0xC7, 0x38, 0xB5, 0xA3, 0xF7, 0xF2, 0xCE, 0xF9, 0x61, 0x15, 0xA1,
            0xE0, 0xAE, 0x5D, 0xA4, 0x9B, 0x34, 0x1A, 0x55, 0xAD, 0x93, 0x32, 0x30, 0xF5, 0x8C, 0xB1, 0xE3,
            0x1D, 0xF6, 0xE2, 0x2E, 0x82, 0x66, 0xCA, 0x60, 0xC0, 0x29, 0x23, 0xAB, 0x0D, 0x53, 0x4E, 0x6F,
            0xD5, 0xDB, 0x37, 0x45, 0xDE, 0xFD, 0x8E, 0x2F, 0x03, 0xFF, 0x6A, 0x72, 0x6D, 0x6C, 0x5B, 0x51,
            0x8D, 0x1B, 0xAF, 0x92, 0xBB, 0xDD, 0xBC, 0x7F, 0x11, 0xD9, 0x5C, 0x41, 0x1F, 0x10, 0x5A, 0xD8,
            0x0A, 0xC1, 0x31, 0x88, 0xA5, 0xCD, 0x7B, 0xBD, 0x2D, 0x74, 0xD0, 0x12, 0xB8, 0xE5, 0xB4, 0xB0,
            0x89, 0x69, 0x97, 0x4A, 0x0C, 0x96, 0x77, 0x7E, 0x65, 0xB9, 0xF1, 0x09, 0xC5, 0x6E, 0xC6, 0x84,
            0x18, 0xF0, 0x7D, 0xEC, 0x3A, 0xDC, 0x4D, 0x20, 0x79, 0xEE, 0x5F, 0x3E, 0xD7, 0xCB, 0x39, 0x48
          };
        //System parameter FK用于加密和解密算法的轮密钥生成
        private static uint[] FK = new uint[4]
          {
            0xA3B1BAC6,0x56AA3350,0x677D9197,0xB27022DC
          };
        //fixed parameter CK（32个）用于加密和解密算法的轮密钥生成
        private static uint[] CK = new uint[32]
          {
            0x00070E15,0x1C232A31,0x383F464D,0x545B6269,0x70777E85,0x8C939AA1,0xA8AFB6BD,0xC4CBD2D9,
            0xE0E7EEF5,0xFC030A11,0x181F262D,0x343B4249,0x50575E65,0x6C737A81,0x888F969D,0xA4ABB2B9,
            0xC0C7CED5,0xDCE3EAF1,0xF8FF060D,0x141B2229,0x30373E45,0x4C535A61,0x686F767D,0x848B9299,
            0xA0A7AEB5,0xBCC3CAD1,0xD8DFE6ED,0xF4FB0209,0x10171E25,0x2C333A41,0x484F565D,0x646B7279
          };
        //----------------------------------------------------------------
        private static uint T(uint A)
        {
            // Substitutes byte by byte: each of A's four bytes, high to low, indexes Sbox, and the
            // looked-up value is shifted back into the same byte position, so byte order is kept.
            // Because A is a uint, A >> 24 is always below 256, and every index stays inside the
            // 256-entry table.
            uint[] S = new uint[4];
            S[0] = Sbox[A >> 24] << 24;
            S[1] = Sbox[(A & 0x00FF0000) >> 16] << 16;
            S[2] = Sbox[(A & 0x0000FF00) >> 8] << 8;
            S[3] = Sbox[(A & 0x000000FF)];
            return S[0] | S[1] | S[2] | S[3];
        }
        //----------------------------------------------------------------
        private static uint F(uint x0, uint x1, uint x2, uint x3, uint rk)
        {
            // Computes one round: the three newest words and the round key are XORed and
            // substituted, giving A. A is then mixed with copies of itself rotated left by 2, 10,
            // 18 and 24 bits, and the mix is XORed into x0, the oldest word. Each rotation is
            // built as (A << n) | (A >> (32 - n)); the & 0xFFFFFFFF mask leaves a uint unchanged.
            uint A = T(x1 ^ x2 ^ x3 ^ rk);
            uint A_L = ((A & 0xFFFFFFFF) << 2) | (A >> 30);
            uint A_LL = ((A & 0xFFFFFFFF) << 10) | (A >> 22);
            uint A_LLL = ((A & 0xFFFFFFFF) << 18) | (A >> 14);
            uint A_LLLL = ((A & 0xFFFFFFFF) << 24) | (A >> 8);
            uint F = x0 ^ (A ^ A_L ^ A_LL ^ A_LLL ^ A_LLLL);
            return F;
        }
        //----------------------------------------------------------------
        private static void ExpandKey(uint[] MK, ref uint[] rk)
        {
            // K holds the 4 starting words plus 32 generated words. Each new word K[i+4] depends
            // on K[i] through K[i+3], so the loop must run in increasing order. rk must already
            // hold at least 32 entries; only its elements are written.
            uint[] K = new uint[36];
            uint TT;
            uint TTT;
            uint TTTT;

            // The four 32-bit master key words are XORed with the fixed FK words before any round
            // key is derived.
            K[0] = MK[0] ^ FK[0];
            K[1] = MK[1] ^ FK[1];
            K[2] = MK[2] ^ FK[2];
            K[3] = MK[3] ^ FK[3];


            // Round i mixes the three latest words with CK[i], substitutes them, and XORs in
            // rotations by 13 and 23 bits; the right shifts by 19 and 9 complete each rotation.
            // The result is both the next schedule word and round key rk[i], so rk[0] comes from
            // K[4] and rk[31] from K[35].
            for (int i = 0; i < 32; i++)
            {
                TT = T(K[i + 1] ^ K[i + 2] ^ K[i + 3] ^ CK[i]);
                TTT = ((TT & 0xFFFFFFFF) << 13) | (TT >> 19);
                TTTT = ((TT & 0xFFFFFFFF) << 23) | (TT >> 9);
                K[i + 4] = K[i] ^ (TT ^ TTT ^ TTTT);
                rk[i] = K[i + 4];
            }
        }
        //----------------------------------------------------------------
        private static void SM4_16Byte_Enc(ref byte[] pDataBuf, byte[] pKeyBuf)
        {
            // X is laid out like K in ExpandKey: X[0..3] are the input block and X[4..35] the 32
            // round outputs. Only the first 16 bytes of pKeyBuf and pDataBuf are read; shorter
            // arrays throw IndexOutOfRangeException.
            uint[] X = new uint[36];
            uint[] MK = new uint[4];
            uint[] rk = new uint[32];

            // Key bytes are packed big-endian, so bytes 00 11 22 33 become MK[0] = 0x00112233.
            MK[0] = (uint)pKeyBuf[0 + 0] << 24 | (uint)pKeyBuf[0 + 1] << 16 | (uint)pKeyBuf[0 + 2] << 8 | pKeyBuf[0 + 3];
            MK[1] = (uint)pKeyBuf[4 + 0] << 24 | (uint)pKeyBuf[4 + 1] << 16 | (uint)pKeyBuf[4 + 2] << 8 | pKeyBuf[4 + 3];
            MK[2] = (uint)pKeyBuf[8 + 0] << 24 | (uint)pKeyBuf[8 + 1] << 16 | (uint)pKeyBuf[8 + 2] << 8 | pKeyBuf[8 + 3];
            MK[3] = (uint)pKeyBuf[12 + 0] << 24 | (uint)pKeyBuf[12 + 1] << 16 | (uint)pKeyBuf[12 + 2] << 8 | pKeyBuf[12 + 3];

            // Data bytes are packed the same big-endian way, four bytes per word.
            X[0] = (uint)pDataBuf[0 + 0] << 24 | (uint)pDataBuf[0 + 1] << 16 | (uint)pDataBuf[0 + 2] << 8 | pDataBuf[0 + 3];
            X[1] = (uint)pDataBuf[4 + 0] << 24 | (uint)pDataBuf[4 + 1] << 16 | (uint)pDataBuf[4 + 2] << 8 | pDataBuf[4 + 3];
            X[2] = (uint)pDataBuf[8 + 0] << 24 | (uint)pDataBuf[8 + 1] << 16 | (uint)pDataBuf[8 + 2] << 8 | pDataBuf[8 + 3];
            X[3] = (uint)pDataBuf[12 + 0] << 24 | (uint)pDataBuf[12 + 1] << 16 | (uint)pDataBuf[12 + 2] << 8 | pDataBuf[12 + 3];

            // The whole schedule is rebuilt for every 16-byte block, even when consecutive blocks
            // share a key.
            ExpandKey(MK, ref rk);
            //----------------------------------------------------------------
            for (int i = 0; i < 32; i++)
            {
                // Each round feeds the four latest words and rk[i] to F; after 32 rounds,
                // X[32..35] hold the final state.
                X[i + 4] = F(X[i], X[i + 1], X[i + 2], X[i + 3], rk[i]);
            }
            //----------------------------------------------------------------
            pDataBuf[0] = (byte)(X[35] >> 24);
            // The output takes the last four words in reverse order, X[35] first down to X[32].
            // Each word is unpacked big-endian and overwrites the caller's buffer in place.
            pDataBuf[1] = (byte)(X[35] >> 16);
            pDataBuf[2] = (byte)(X[35] >> 8);
            pDataBuf[3] = (byte)(X[35] >> 0);

            pDataBuf[4] = (byte)(X[34] >> 24);
            pDataBuf[5] = (byte)(X[34] >> 16);
            pDataBuf[6] = (byte)(X[34] >> 8);
            pDataBuf[7] = (byte)(X[34] >> 0);

            pDataBuf[8] = (byte)(X[33] >> 24);
            pDataBuf[9] = (byte)(X[33] >> 16);
            pDataBuf[10] = (byte)(X[33] >> 8);
            pDataBuf[11] = (byte)(X[33] >> 0);

            pDataBuf[12] = (byte)(X[32] >> 24);
            pDataBuf[13] = (byte)(X[32] >> 16);
            pDataBuf[14] = (byte)(X[32] >> 8);
            pDataBuf[15] = (byte)(X[32] >> 0);
        }
        //----------------------------------------------------------------
        private static void SM4_16Byte_Dec(ref byte[] pDataBuf, byte[] pKeyBuf)
        {
            // Same layout as SM4_16Byte_Enc; decryption differs only in taking the round keys from
            // rk[31] down to rk[0].
            uint[] X = new uint[36];
            uint[] MK = new uint[4];
            uint[] rk = new uint[32];

            MK[0] = (uint)pKeyBuf[0 + 0] << 24 | (uint)pKeyBuf[0 + 1] << 16 | (uint)pKeyBuf[0 + 2] << 8 | pKeyBuf[0 + 3];
            MK[1] = (uint)pKeyBuf[4 + 0] << 24 | (uint)pKeyBuf[4 + 1] << 16 | (uint)pKeyBuf[4 + 2] << 8 | pKeyBuf[4 + 3];
            MK[2] = (uint)pKeyBuf[8 + 0] << 24 | (uint)pKeyBuf[8 + 1] << 16 | (uint)pKeyBuf[8 + 2] << 8 | pKeyBuf[8 + 3];
            MK[3] = (uint)pKeyBuf[12 + 0] << 24 | (uint)pKeyBuf[12 + 1] << 16 | (uint)pKeyBuf[12 + 2] << 8 | pKeyBuf[12 + 3];

            X[0] = (uint)pDataBuf[0 + 0] << 24 | (uint)pDataBuf[0 + 1] << 16 | (uint)pDataBuf[0 + 2] << 8 | pDataBuf[0 + 3];
            X[1] = (uint)pDataBuf[4 + 0] << 24 | (uint)pDataBuf[4 + 1] << 16 | (uint)pDataBuf[4 + 2] << 8 | pDataBuf[4 + 3];
            X[2] = (uint)pDataBuf[8 + 0] << 24 | (uint)pDataBuf[8 + 1] << 16 | (uint)pDataBuf[8 + 2] << 8 | pDataBuf[8 + 3];
            X[3] = (uint)pDataBuf[12 + 0] << 24 | (uint)pDataBuf[12 + 1] << 16 | (uint)pDataBuf[12 + 2] << 8 | pDataBuf[12 + 3];

            ExpandKey(MK, ref rk);
            //----------------------------------------------------------------
            for (int i = 0; i < 32; i++)
            {
                // Using the round keys in reverse, together with the reversed output word order,
                // makes the same rounds return the block that SM4_16Byte_Enc was given.
                X[i + 4] = F(X[i], X[i + 1], X[i + 2], X[i + 3], rk[31 - i]);
            }
            //----------------------------------------------------------------
            pDataBuf[0] = (byte)(X[35] >> 24);
            // The output is unpacked exactly as in encryption, X[35] first, and written in place.
            pDataBuf[1] = (byte)(X[35] >> 16);
            pDataBuf[2] = (byte)(X[35] >> 8);
            pDataBuf[3] = (byte)(X[35] >> 0);

            pDataBuf[4] = (byte)(X[34] >> 24);
            pDataBuf[5] = (byte)(X[34] >> 16);
            pDataBuf[6] = (byte)(X[34] >> 8);
            pDataBuf[7] = (byte)(X[34] >> 0);

            pDataBuf[8] = (byte)(X[33] >> 24);
            pDataBuf[9] = (byte)(X[33] >> 16);
            pDataBuf[10] = (byte)(X[33] >> 8);
            pDataBuf[11] = (byte)(X[33] >> 0);

            pDataBuf[12] = (byte)(X[32] >> 24);
            pDataBuf[13] = (byte)(X[32] >> 16);
            pDataBuf[14] = (byte)(X[32] >> 8);
            pDataBuf[15] = (byte)(X[32] >> 0);
        }
        //----------------------------------------------------------------
        // 功能：数据块加密，对任意长度数据都可以进行加密操作，
        // 数据长度必须是16字节的整数倍。
        // 输入参数1：strData0，16进制数据字符串。
        // 输入参数2：strKey0，16进制密钥长度字符串。
        // 返回值：16进制加密数据字符串，出错时返回空字符串。
        public static string SM4_Enc(string strData0, string strKey0)
        {
            // Separators are removed before the length check, so "00 11,22" counts as 6 hex
            // characters; the error message still shows the caller's original string.
            string strKey = strKey0.Replace(" ", "").Replace("\t", "").Replace(",", "");
            string strData = strData0.Replace(" ", "").Replace("\t", "").Replace(",", "");

            // 32 hex characters make the 16-byte key. The data must be a whole number of
            // 32-character blocks, and an empty string passes this check.
            if (strKey.Length != 32)
            {
                HDStr.MsgBox("Length of Key is not 16Byte !" + "\r\n该出错字符串为：" + strKey0);
                return "";
            }
            else if (strData.Length % 32 != 0)
            {
                HDStr.MsgBox("Length of Data is not n*8Byte !" + "\r\n该出错字符串为：" + strData0);
                return "";
            }

            byte[] byteKey = HDStr.HexStr2ByteArrary(strKey);
            byte[] byteData = HDStr.HexStr2ByteArrary(strData);
            // DataLen is counted in bytes: 64 hex characters give 32 bytes and two loop passes, at
            // i = 0 and i = 16.
            int DataLen = strData.Length / 2;
            // Each 16-byte block is copied out, encrypted with the same key and copied back on its
            // own. No state passes between blocks, so identical plaintext blocks give identical
            // ciphertext blocks.
            for (int i = 0; i < DataLen; i += 16)
            {
                byte[] sub16byte = new byte[16];
                for (int j = 0; j < 16; j++) { sub16byte[j] = byteData[i + j]; }
                SM4_16Byte_Enc(ref sub16byte, byteKey);
                for (int j = 0; j < 16; j++) { byteData[i + j] = sub16byte[j]; }
            }

            string strDataOut = HDStr.ByteArrary2HexStr(byteData, -1);	//获取16进制字符串数据。
            return strDataOut;
        }
        //----------------------------------------------------------------
        // 功能：数据块解密，对任意长度数据都可以进行解密操作，
        // 数据长度必须是16字节的整数倍。
        // 输入参数1：strData0，16进制数据字符串。
        // 输入参数2：strKey0，16进制密钥长度字符串。
        // 返回值：16进制解密数据字符串，出错时返回空字符串。
        public static string SM4_Dec(string strData0, string strKey0)
        {
            string strKey = strKey0.Replace(" ", "").Replace("\t", "").Replace(",", "");
            string strData = strData0.Replace(" ", "").Replace("\t", "").Replace(",", "");

            if (strKey.Length != 32)
            {
                HDStr.MsgBox("Length of Key is not 16Byte !" + "\r\n该出错字符串为：" + strKey0);
                return "";
            }
            else if (strData.Length % 32 != 0)
            {
                HDStr.MsgBox("Length of Data is not n*8Byte !" + "\r\n该出错字符串为：" + strData0);
                return "";
            }

            // Unlike SM4_Enc, hex is parsed here with Convert.ToByte in base 16, which throws
            // FormatException on a non-hex pair such as "G1" instead of returning an empty string.
            int DataLen = strData.Length / 2;
            byte[] byteData = new byte[DataLen];
            // The key is taken from the first 32 hex characters, two characters per byte.
            byte[] byteKey = new byte[16];
            for (int i = 0; i < 16; i++)
            { byteKey[i] = Convert.ToByte(strKey.Substring(i * 2, 2), 16); }
            for (int i = 0; i < DataLen; i++)
            { byteData[i] = Convert.ToByte(strData.Substring(i * 2, 2), 16); }

            // Blocks are decrypted one at a time with no chaining, matching SM4_Enc block for
            // block.
            for (int i = 0; i < DataLen; i += 16)
            {
                byte[] sub16byte = new byte[16];
                for (int j = 0; j < 16; j++) { sub16byte[j] = byteData[i + j]; }
                SM4_16Byte_Dec(ref sub16byte, byteKey);
                for (int j = 0; j < 16; j++) { byteData[i + j] = sub16byte[j]; }
            }

            // The output is built byte by byte as upper-case two-digit hex, so 0x0A becomes "0A".
            string strOutput = "";
            for (int i = 0; i < DataLen; i++)
            { strOutput += byteData[i].ToString("X2"); }
            return strOutput;
        }

        //----------------------------------------------------------------
        //带数据头的加解密功能。
        //在输入数据的数据头，增加1字节长度信息，然后使数据长度能够补齐到16字节的整数倍。
        //但是，最多只能补1个16字节的'80,00,00,00-00,00,00,00-00,00,00,00-00,00,00,'整数倍。

        public static string SM4_DataEnc(string strData, string strKey)
        {
            // Separators are stripped first, so the length limit counts only hex digits.
            strData = strData.Replace(" ", "").Replace("\t", "").Replace(",", "");
            // The length header is one byte, so the data holds at most 255 bytes.
            if (strData.Length / 2 > 255)
            {
                HDStr.MsgBox("Length of Data is more than 255Byte !" + "\r\n该出错字符串为：" + strData);
                return "";
            }
            // The byte count goes in front as two hex digits, so "A1B2" (2 bytes) becomes
            // "02A1B2".
            strData = (strData.Length / 2).ToString("X2") + strData;
            // If the headed string is not block-aligned, an 80 marker and then 00 bytes fill it to
            // the next 32-character boundary. For example, "02A1B2" (6 characters) gains "80" and
            // 12 pairs of "00" to reach 32. When it is already aligned, as with 15 data bytes
            // giving 16 headed bytes, no marker is added.
            if (strData.Length % 32 > 0)
            {
                strData += "80";
                while (strData.Length % 32 > 0) { strData += "00"; }
            }
            // The key length is checked inside SM4_Enc, which returns an empty string on failure.
            string strData_Out = SM4_Enc(strData, strKey);
            return strData_Out;
        }
        //----------------------------------------------------------------
        public static string SM4_DataDec(string strData, string strKey)
        {
            // Reads the header byte from the decrypted hex and returns that many bytes after it,
            // dropping the 80/00 fill; "02A1B280..." yields "A1B2". If SM4_Dec returns an empty
            // string, Substring on it throws ArgumentOutOfRangeException.
            string strData_Out = SM4_Dec(strData, strKey);
            Byte byteLen1 = Convert.ToByte(strData_Out.Substring(0, 2), 16);
            strData_Out = strData_Out.Substring(2, byteLen1 * 2);
            return strData_Out;
        }
        #endregion //---------------------------------------------------------


        //----------------------------------------------------------------
        //通过SM4获取Mac码
        public static string SM4_Mac(string StrHexData, string StrHexKey0, string StrIV = "00000000000000000000000000000000", int Mac_ByteCnt = 4)
        {
            // Key, data and IV are all stripped of separators; only the key length is checked.
            string StrHexKey = StrHexKey0.Replace(" ", "").Replace("\t", "").Replace(",", "");
            StrHexData = StrHexData.Replace(" ", "").Replace("\t", "").Replace(",", "");
            StrIV = StrIV.Replace(" ", "").Replace("\t", "").Replace(",", "");

            if (StrHexKey.Length != 32)
            {
                HDStr.MsgBox("Length of Key is not 16Byte !" + "\r\n该出错字符串为：" + StrHexKey0);
                return "";
            }

            // The 80 marker is appended even to aligned data, so 16 data bytes become two blocks:
            // 32 characters plus "80" give 34, padded with "00" to 64. Empty data becomes the
            // single block "80" followed by fifteen 00 bytes.
            StrHexData = StrHexData + "80";
            while ((StrHexData.Length % 32) > 0) { StrHexData = StrHexData + "00"; }
            // A short IV is filled on the right with 00 bytes up to 16 bytes; a longer one is not
            // cut here.
            while (StrIV.Length < 32) { StrIV = StrIV + "00"; }

            string StrRCK = "";
            // Chains the blocks: each block is XORed into the running value, and the result is
            // encrypted under the caller's key. Every block therefore affects the final value,
            // which StrRCK holds after the last pass.
            while (StrHexData.Length > 0)
            {
                string StrHexData16 = StrHexData.Substring(0, 32);
                StrHexData = StrHexData.Substring(32);

                // MultHexStr_Xor combines the running value with the current 32-character block.
                StrIV = HDStr.MultHexStr_Xor(StrIV, StrHexData16, "", "");
                StrIV = SM4_Enc(StrIV, StrHexKey);
                StrRCK = StrIV;
            }

            // Mac_ByteCnt is capped at 16, the size of one block; the default of 4 returns the
            // first 8 hex characters of the last encrypted value.
            if (Mac_ByteCnt > 16) { Mac_ByteCnt = 16; }
            return StrRCK.Substring(0, Mac_ByteCnt * 2);
        }

        //----------------------------------------------------------------
        //SM1加密启动修正程序
        private static string SM1_Enc(string StrHexData, string StrHexKey)
        {
            // The whole input is converted, but the native call is told 16 bytes, so one block is
            // processed per call; SM4S_Enc and SM4S_Mac pass exactly one block each time.
            byte[] InData = HDStr.HexStr2ByteArrary(StrHexData);
            byte[] KeyBuf = HDStr.HexStr2ByteArrary(StrHexKey);
            int RstLen = 0;
            // 1024-byte result buffer; RstLen reports how many of its bytes hold the result.
            byte[] pRstBuf = new byte[1024];
            // The 32-byte message buffer starts zeroed, and the routine name is copied into its
            // front, leaving the remaining bytes zero.
            byte[] StrMsg = new byte[32];
            byte[] StrName = Encoding.ASCII.GetBytes("SM1Enc");
            Buffer.BlockCopy(StrName, 0, StrMsg, 0, StrName.Length);

            int ret = SM1Enc(KeyBuf, InData, 16, pRstBuf, ref RstLen, StrMsg);
            // A non-zero return sets the length to 0, so no result bytes are turned into hex.
            RstLen = (ret == 0) ? RstLen : 0;
            string StrHexData_Out = HDStr.ByteArrary2HexStr(pRstBuf, RstLen);
            return StrHexData_Out;
        }
        //----------------------------------------------------------------
        //SM1解密启动修正程序
        private static string SM1_Dec(string StrHexData, string StrHexKey)
        {
            // Mirrors SM1_Enc, calling the native decrypt routine with the same 16-byte length and
            // buffers.
            byte[] InData = HDStr.HexStr2ByteArrary(StrHexData);
            byte[] KeyBuf = HDStr.HexStr2ByteArrary(StrHexKey);
            int RstLen = 0;
            byte[] pRstBuf = new byte[1024];
            byte[] StrMsg = new byte[32];
            byte[] StrName = Encoding.ASCII.GetBytes("SM1Dec");
            Buffer.BlockCopy(StrName, 0, StrMsg, 0, StrName.Length);

            int ret = SM1Dec(KeyBuf, InData, 16, pRstBuf, ref RstLen, StrMsg);
            RstLen = (ret == 0) ? RstLen : 0;
            string StrHexData_Out = HDStr.ByteArrary2HexStr(pRstBuf, RstLen);
            return StrHexData_Out;
        }

        //================================================================
        #region //--SM4保护算法-----------------------------------------------
        //================================================================

        //----------------------------------------------------------------
        //数据块加密（可以对任意长度数据进行加密操作，数据内容需要是16字节整数倍。）
        //输入参数：strHexData0，16进制数据字符串。
        //输入参数：strHexKey0，16进制密钥长度字符串。
        //返回值：16进制加密数据字符串，出错时返回空字符串。
        public static string SM4S_Enc(string StrHexData0, string StrHexKey0)
        {
            string StrHexKey = StrHexKey0.Replace(" ", "").Replace("\t", "").Replace(",", "");
            string StrHexData = StrHexData0.Replace(" ", "").Replace("\t", "").Replace(",", "");
            // The protection keys are generated, once per process, before the length checks. Even
            // an invalid first call therefore reads hardware data and may create the licence file.
            GenSm1ProtectKeys();  //生成保护密钥。

            if (StrHexKey.Length != 32)
            {
                HDStr.MsgBox("Length of Key is not 16Byte !" + "\r\n该出错字符串为：" + StrHexKey0);
                return "";
            }
            else if (StrHexData.Length % 32 != 0)
            {
                HDStr.MsgBox("Length of Data is not n*8Byte !" + "\r\n该出错字符串为：" + StrHexData0);
                return "";
            }

            string StrHexData_Out = "";
            // Each 32-character block goes through five steps: SM4 encrypt with the pre _Gen key,
            // SM4 decrypt with the pre _Lic key, SM1 under the caller's key, then the same SM4
            // pair with the post keys. When the two keys of a pair are equal, the pair cancels and
            // the block gets plain SM1. Otherwise the block reaching SM1, and the block returned,
            // depend on both keys of the pair.
            while (StrHexData.Length > 0)
            {
                string StrHexData16 = StrHexData.Substring(0, 32);
                StrHexData = StrHexData.Substring(32);
                StrHexData16 = SM4_Enc(StrHexData16, Sm1PreKey_Gen);  //加密
                StrHexData16 = SM4_Dec(StrHexData16, Sm1PreKey_Lic);  //解密
                StrHexData16 = SM1_Enc(StrHexData16, StrHexKey);      //加密
                StrHexData16 = SM4_Enc(StrHexData16, Sm1PosKey_Gen);  //加密
                StrHexData16 = SM4_Dec(StrHexData16, Sm1PosKey_Lic);  //解密
                StrHexData_Out = StrHexData_Out + StrHexData16;
            }

            return StrHexData_Out;
        }
        //----------------------------------------------------------------
        //数据块解密（可以对任意长度数据进行解密操作，数据内容需要是16字节整数倍。）
        //输入参数：strData0，16进制数据字符串。
        //输入参数：strKey0，16进制密钥长度字符串。
        //返回值：16进制解密数据字符串，出错时返回空字符串。
        public static string SM4S_Dec(string StrHexData0, string StrHexKey0)
        {
            string StrHexKey = StrHexKey0.Replace(" ", "").Replace("\t", "").Replace(",", "");
            string StrHexData = StrHexData0.Replace(" ", "").Replace("\t", "").Replace(",", "");
            GenSm1ProtectKeys();  //生成保护密钥。

            if (StrHexKey.Length != 32)
            {
                HDStr.MsgBox("Length of Key is not 16Byte !" + "\r\n该出错字符串为：" + StrHexKey0);
                return "";
            }
            else if (StrHexData.Length % 32 != 0)
            {
                HDStr.MsgBox("Length of Data is not n*8Byte !" + "\r\n该出错字符串为：" + StrHexData0);
                return "";
            }

            string StrHexData_Out = "";
            while (StrHexData.Length > 0)
            {
                string StrHexData16 = StrHexData.Substring(0, 32);
                StrHexData = StrHexData.Substring(32);
                // Decryption applies the same pre and post SM4 pairs in the same order as
                // SM4S_Enc, with SM1_Dec in the middle, so it undoes SM4S_Enc when each pair
                // cancels.
                StrHexData16 = SM4_Enc(StrHexData16, Sm1PreKey_Gen);  //加密
                StrHexData16 = SM4_Dec(StrHexData16, Sm1PreKey_Lic);  //解密
                StrHexData16 = SM1_Dec(StrHexData16, StrHexKey);      //解密
                StrHexData16 = SM4_Enc(StrHexData16, Sm1PosKey_Gen);  //加密
                StrHexData16 = SM4_Dec(StrHexData16, Sm1PosKey_Lic);  //解密
                StrHexData_Out = StrHexData_Out + StrHexData16;
            }

            return StrHexData_Out;
        }
        //----------------------------------------------------------------
        //带数据头的加解密功能。
        //在输入数据的数据头，增加1字节长度信息，然后使数据长度能够补齐到16字节的整数倍。
        //但是，最多只能补1个16字节的'80,00,00,00-00,00,00,00-00,00,00,00-00,00,00,'整数倍。

        public static string SM4S_DataEnc(string strData, string strKey)
        {
            strData = strData.Replace(" ", "").Replace("\t", "").Replace(",", "");
            // The length header is one byte, so the data holds at most 255 bytes.
            if (strData.Length / 2 > 255)
            {
                HDStr.MsgBox("Length of Data is more than 255Byte !" + "\r\n该出错字符串为：" + strData);
                return "";
            }
            // Same header as SM4_DataEnc: the byte count as two hex digits in front of the data.
            strData = (strData.Length / 2).ToString("X2") + strData;
            // The 80/00 fill follows the same rule as SM4_DataEnc, so data already aligned with
            // its header gets no marker.
            if (strData.Length % 32 > 0)
            {
                strData += "80";
                while (strData.Length % 32 > 0) { strData += "00"; }
            }
            // The padded string goes through the SM4S block path rather than plain SM4.
            string strData_Out = SM4S_Enc(strData, strKey);
            return strData_Out;
        }
        //----------------------------------------------------------------
        public static string SM4S_DataDec(string strData, string strKey)
        {
            // Strips the header and fill exactly as SM4_DataDec does, after SM4S decryption, and
            // throws the same way if decryption returns an empty string.
            string strData_Out = SM4S_Dec(strData, strKey);
            Byte byteLen1 = Convert.ToByte(strData_Out.Substring(0, 2), 16);
            strData_Out = strData_Out.Substring(2, byteLen1 * 2);
            return strData_Out;
        }
        //----------------------------------------------------------------
        //通过SM4S获取Mac码
        public static string SM4S_Mac(string StrHexData, string StrHexKey0, string StrIV = "00000000000000000000000000000000", int Mac_ByteCnt = 4)
        {
            string StrHexKey = StrHexKey0.Replace(" ", "").Replace("\t", "").Replace(",", "");
            StrHexData = StrHexData.Replace(" ", "").Replace("\t", "").Replace(",", "");
            StrIV = StrIV.Replace(" ", "").Replace("\t", "").Replace(",", "");
            // Key generation runs here too, because every chaining step below uses the cached
            // keys.
            GenSm1ProtectKeys();  //生成保护密钥。

            if (StrHexKey.Length != 32)
            {
                HDStr.MsgBox("Length of Key is not 16Byte !" + "\r\n该出错字符串为：" + StrHexKey0);
                return "";
            }

            // The marker and padding rules, and the IV fill, match SM4_Mac, so empty data still
            // makes one block.
            StrHexData = StrHexData + "80";
            while ((StrHexData.Length % 32) > 0) { StrHexData = StrHexData + "00"; }
            while (StrIV.Length < 32) { StrIV = StrIV + "00"; }

            string StrRCK = "";
            while (StrHexData.Length > 0)
            {
                string StrHexData16 = StrHexData.Substring(0, 32);
                StrHexData = StrHexData.Substring(32);

                // Same chaining as SM4_Mac, but each step runs the five-step SM4S transform, with
                // SM1 under the caller's key, in place of a single SM4 encryption.
                StrIV = HDStr.MultHexStr_Xor(StrIV, StrHexData16, "", "");
                StrIV = SM4_Enc(StrIV, Sm1PreKey_Gen);  //加密
                StrIV = SM4_Dec(StrIV, Sm1PreKey_Lic);  //解密
                StrIV = SM1_Enc(StrIV, StrHexKey);      //加密
                StrIV = SM4_Enc(StrIV, Sm1PosKey_Gen);  //加密
                StrIV = SM4_Dec(StrIV, Sm1PosKey_Lic);  //解密
                StrRCK = StrIV;
            }

            // The cap and truncation match SM4_Mac: at most 16 bytes, 4 by default.
            if (Mac_ByteCnt > 16) { Mac_ByteCnt = 16; }
            return StrRCK.Substring(0, Mac_ByteCnt * 2);
        }
        //----------------------------------------------------------------
        //生成SM1算法的保护密钥。
        //----------------------------------------------------------------
        private static void GenSm1ProtectKeys()
        {
            // Sm1PreKey_Gen starts empty and is set by GenSm1ProtectKeys_PcInfo, so both
            // generators run only on the first call that finds it empty; later calls reuse the
            // four cached strings.
            if (Sm1PreKey_Gen.Length == 0)
            {
                GenSm1ProtectKeys_PcInfo();
                GenSm1ProtectKeys_Lic();
            }
        }
        //----------------------------------------------------------------
        //从计算机硬件信息生成保护密钥
        private static void GenSm1ProtectKeys_PcInfo()
        {
            string strRsaPrivateModulus = "<RSA_PRIVATE_MODULUS>";
            string strRsaPrivateExponent = "<RSA_PRIVATE_EXPONENT>";

            // The hardware string is hashed, the first 128 characters are kept, and RSA over that
            // value yields the key material.
            string StrHexPcInfo = GetPcInfo();
            string StrHexPcInfoHash = Hash.SHA512_Calc(StrHexPcInfo).Substring(0, 128);
            string StrHexKey = RSA.RSA_Calc(StrHexPcInfoHash, strRsaPrivateModulus, strRsaPrivateExponent);
            // The first 32 hex characters become the pre key and the next 32 the post key, so the
            // RSA result must be at least 64 characters long.
            Sm1PreKey_Gen = StrHexKey.Substring(00, 32);
            Sm1PosKey_Gen = StrHexKey.Substring(32, 32);
        }

        //----------------------------------------------------------------

        //从Licence文件生成解密保护密钥
        private static void GenSm1ProtectKeys_Lic()
        {
            string strRsaPublicModulus = "10001";
            string strRsaPublicExponent = "80C3F478118D4F9AB4D01913DBD49F8E6A517CE66B7F815F7399A4071A5E36CA27F46A5665FF2988853EBB16ABFFEFCBF3A4E0108F49279E654426212923F9E0021149CA7D9958A035DCC593A57C8BCA61ED8C8AD113F5F5C9AAC81BAD2DF13ADF9D5F99DF9D993EF616344CA837E6E58F9BCDF77D164E8849DC7C64C7BCB8C9";

            //得到计算机的Hash信息。
            string StrHexPcInfo = GetPcInfo();
            // Same hash as in GenSm1ProtectKeys_PcInfo, used here as the line to look for in the
            // licence file.
            string StrHexPcInfoHash = Hash.SHA512_Calc(StrHexPcInfo).Substring(0, 128);

            //从Licence文件中，搜索匹配的信息，以生成密钥。
            if (!System.IO.File.Exists(".\\Driver\\licence.lic"))
            { GenFile_Licence(StrHexPcInfoHash); }
            // If the file was missing, GenFile_Licence has just written it, so it exists here
            // unless creating it threw.
            System.IO.StreamReader reader = new System.IO.StreamReader(".\\Driver\\licence.lic");
            // 128 random hex characters serve as the fallback. If no entry matches, the _Lic keys
            // are random and differ from one process run to the next.
            string StrHexKey = RNG.GenRandomHexString(128);  //获取随机数
            // The non-null starting value lets the loop run once; ReadLine returns null at end of
            // file, which ends it.
            string strLine = "test";
            while (strLine != null)
            {
                strLine = reader.ReadLine();
                // A line equal to the hash marks an entry. The line after it is used only when it
                // is exactly 256 characters long, and a later matching entry overwrites an earlier
                // one.
                if (strLine == StrHexPcInfoHash)
                {
                    strLine = reader.ReadLine();
                    if (strLine.Length == 256)
                    {
                        StrHexKey = RSA.RSA_Calc(strLine, strRsaPublicModulus, strRsaPublicExponent);
                    }
                }
            }

            // Split like the _Gen keys: characters 0–31 become the pre key and 32–63 the post key.
            Sm1PreKey_Lic = StrHexKey.Substring(00, 32);
            Sm1PosKey_Lic = StrHexKey.Substring(32, 32);
        }

        //----------------------------------------------------------------

        private static void GenFile_Licence(string HashedPcInfo)
        {
            string strRsaPrivateModulus = "<RSA_PRIVATE_MODULUS>";
            string strRsaPrivateExponent = "<RSA_PRIVATE_EXPONENT>";

            string strRsaPublicModulus = "10001";
            string strRsaPublicExponent = "81DA00AD066A93E1FF3961C5794B33326097B08B1BBDC0280EA5E363B4068D945FF647870F74053CDB4C8DDAB2E41F474DC73D83D1E85B93A70E45B20CE08D2B2B7B28C4D2556C276001588B2C8B93A3DF4C39F3553D2AAB0320771F22F528EDF839CB863010DE6BD53C603F67FCBB11";

            // The hash is run through RSA with the private values, the result goes through a
            // second RSA with the public values, and only the second result is kept.
            string s1 = RSA.RSA_Calc(HashedPcInfo, strRsaPrivateModulus, strRsaPrivateExponent);
            string s2 = RSA.RSA_Calc(s1, strRsaPublicModulus, strRsaPublicExponent);

            // false means overwrite, so the file ends with exactly two lines: the hash, then the
            // value that GenSm1ProtectKeys_Lic reads after it.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(".\\Driver\\licence.lic", false);
            sw.WriteLine(HashedPcInfo);
            sw.WriteLine(s2);
            sw.Close();
        }
        #endregion //---------------------------------------------------------


        #region //--SM4_功能函数---------------------------------------------
        //----------------------------------------------------------------
        public static string GetPcInfo()
        {
            // Concatenates disk model, system type and memory size, then hex-encodes the text's
            // bytes in Encoding.Default. The result, and every key derived from its hash, changes
            // when any of these values or the default encoding changes.
            string str = GetDiskID() + GetSystemType() + GetTotalPhysicalMemory();
            str = HDStr.ByteArrary2HexStr(Encoding.Default.GetBytes(str), -1);
            return str;
        }
        //----------------------------------------------------------------
        private static string GetDiskID()
        {
            try
            {
                string strDiskID = "";
                // With several disk drives, each pass overwrites strDiskID, so only the Model of
                // the last instance enumerated is kept; any exception returns the text "unknow".
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    strDiskID = (string)mo.Properties["Model"].Value;
                }
                moc = null; mc = null;
                return strDiskID;
            }
            catch { return "unknow"; }
        }
        //----------------------------------------------------------------
        private static string GetSystemType()
        {
            try
            {
                string SystemType = "";
                // Same pattern as GetDiskID: the last instance wins, and any failure, including a
                // null property reaching ToString, returns "unknow".
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                { SystemType = mo["SystemType"].ToString(); }
                moc = null; mc = null;
                return SystemType;
            }
            catch { return "unknow"; }
        }
        //----------------------------------------------------------------
        private static string GetTotalPhysicalMemory()
        {
            try
            {
                string TotalPhysicalMemory = "";
                // TotalPhysicalMemory is read as decimal text, so a machine with 8 GiB gives
                // "8589934592"; failures return "unknow".
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                { TotalPhysicalMemory = mo["TotalPhysicalMemory"].ToString(); }
                moc = null; mc = null;
                return TotalPhysicalMemory;
            }
            catch { return "unknow"; }
        }

        //----------------------------------------------------------------
        //成员对象定义
        //----------------------------------------------------------------
        private static string Sm1PreKey_Gen = "";
        /// <summary>
        /// These strings cache the hex keys for the SM4S transforms: the _Gen pair comes from
        /// hardware data and RSA, the _Lic pair from the licence file. GenSm1ProtectKeys treats an
        /// empty Sm1PreKey_Gen as meaning the cache is not yet filled.
        /// </summary>
        private static string Sm1PreKey_Lic = "";
        private static string Sm1PosKey_Gen = "";
        private static string Sm1PosKey_Lic = "";
        //----------------------------------------------------------------
        #endregion //---------------------------------------------------------

    }
    //SM4加解密静态类定义结束
}
