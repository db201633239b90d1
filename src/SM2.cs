using System;
using System.Runtime.InteropServices;


namespace ValriZo
{
    /// <summary>
    /// Static wrappers over the native SM2 library. Every argument is a hex string, and spaces,
    /// tabs and commas are stripped from it before it is parsed.
    /// </summary>
    public class SM2
    {
        /// <summary>
        /// The path is relative, so it resolves against the process working directory, which may
        /// differ from the executable folder.
        /// </summary>
        [DllImport(@".\Driver\SM2.dll")]
        static extern int SM2Enc(byte[] pKey, byte[] pInData, uint nInDataLen, byte[] pOutData, out uint nOutDataLen);//SM2加密

        [DllImport(@".\Driver\SM2.dll")]
        static extern int SM2Dec(byte[] pKey, byte[] pInData, uint nInDataLen, byte[] pOutData, out uint nOutDataLen);//SM2解密

        [DllImport(@".\Driver\SM2.dll")]
        static extern int SM2Gensig(byte[] Signature_data, byte[] hash_result, byte[] privatekey);//SM2签名

        [DllImport(@".\Driver\SM2.dll")]
        static extern int SM2Verifysig(byte[] Signature_data, byte[] hash_result, byte[] publickey);//SM2验签

        /// <summary>
        /// Encrypts hex plaintext with a hex public key and returns the ciphertext as hex.
        /// </summary>
        public static string SM2_Enc(string strData, string strPubKey)
        {
            strPubKey = strPubKey.Replace(" ", "").Replace("\t", "").Replace(",", "");
            strData = strData.Replace(" ", "").Replace("\t", "").Replace(",", "");
            byte[] bPubKey = HDStr.HexStr2ByteArrary(strPubKey);
            byte[] bData = HDStr.HexStr2ByteArrary(strData);

            // The native call takes no buffer size, so the output buffer holds the plaintext's
            // length plus 4096 bytes for the rest of the ciphertext. The native call reports the
            // used length through nOutDataLen, and a failure gives an empty string.
            byte[] outData = new byte[bData.Length + 4096];
            uint nInDataLen = (uint)bData.Length;
            uint nOutDataLen = 0;
            int ret = SM2Enc(bPubKey, bData, nInDataLen, outData, out nOutDataLen);
            if (ret != 0)
                return "";
            // Only the first nOutDataLen bytes are converted, so the rest of the buffer is not
            // returned.
            string strCiphertext = HDStr.ByteArrary2HexStr(outData, (int)nOutDataLen);
            return strCiphertext;

        }
        /// <summary>
        /// Decrypts hex ciphertext with a hex private key and returns the plaintext as hex, using
        /// the same buffer scheme as SM2_Enc.
        /// </summary>
        public static string SM2_Dec(string strData, string strPriKey)
        {
            strPriKey = strPriKey.Replace(" ", "").Replace("\t", "").Replace(",", "");
            strData = strData.Replace(" ", "").Replace("\t", "").Replace(",", "");
            byte[] bPriKey = HDStr.HexStr2ByteArrary(strPriKey);
            byte[] bData = HDStr.HexStr2ByteArrary(strData);

            byte[] outData = new byte[bData.Length + 4096];
            uint nInDataLen = (uint)bData.Length;
            uint nOutDataLen = 0;
            int ret = SM2Dec(bPriKey, bData, nInDataLen, outData, out nOutDataLen);
            if (ret != 0)
                return "";
            string strPlaintext = HDStr.ByteArrary2HexStr(outData, (int)nOutDataLen);
            return strPlaintext;
        }

        /// <summary>
        /// Signs a hash value given as hex with a hex private key.
        /// </summary>
        public static string SM2_GenSign(string strHashValue, string strPriKey)
        {
            strPriKey = strPriKey.Replace(" ", "").Replace("\t", "").Replace(",", "");
            strHashValue = strHashValue.Replace(" ", "").Replace("\t", "").Replace(",", "");
            byte[] bPriKey = HDStr.HexStr2ByteArrary(strPriKey);
            byte[] bHashValue = HDStr.HexStr2ByteArrary(strHashValue);

            byte[] signdata = new byte[256];
            int ret = SM2Gensig(signdata, bHashValue, bPriKey);
            if (ret != 0)
                return "";
            // Only the first 64 bytes of the 256-byte buffer are returned as the signature, which
            // is 128 hex characters; a failure gives an empty string.
            string strSignValue = HDStr.ByteArrary2HexStr(signdata, 64);
            return strSignValue;
        }

        /// <summary>
        /// Returns "PASS" only when the native verify returns 0. Any other value gives "FAIL".
        /// </summary>
        public static string SM2_VerifySign(string strHashValue, string strSignValue, string strPubKey)
        {
            strPubKey = strPubKey.Replace(" ", "").Replace("\t", "").Replace(",", "");
            strSignValue = strSignValue.Replace(" ", "").Replace("\t", "").Replace(",", "");
            strHashValue = strHashValue.Replace(" ", "").Replace("\t", "").Replace(",", "");
            byte[] bPubKey = HDStr.HexStr2ByteArrary(strPubKey);
            byte[] bSignValue = HDStr.HexStr2ByteArrary(strSignValue);
            byte[] bHashValue = HDStr.HexStr2ByteArrary(strHashValue);
            int ret = SM2Verifysig(bSignValue, bHashValue, bPubKey);
            if (ret == 0)
            {
                return "PASS";
            }
            else
            {
                return "FAIL";
            }
        }

    }//end class SM2
}
