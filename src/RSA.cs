using System;
using System.Globalization;
using System.Numerics;

namespace ValriZo
{
    /// <summary>
    /// Plain RSA over hex strings.
    /// </summary>
    public class RSA
    {
        /// <summary>
        /// Data ^ Exponent mod Modulus, all as hex; the result is upper-case hex as long as the modulus.
        /// </summary>
        public static string RSA_Calc(string HexData, string HexExponent, string HexModulus)
        {
            BigInteger Data = BigInteger.Parse("0" + HexData, NumberStyles.HexNumber);
            BigInteger Exponent = BigInteger.Parse("0" + HexExponent, NumberStyles.HexNumber);
            BigInteger Modulus = BigInteger.Parse("0" + HexModulus, NumberStyles.HexNumber);
            string RetHexStr = BigInteger.ModPow(Data, Exponent, Modulus).ToString("X").TrimStart('0');
            int HexLen = (HexModulus.TrimStart('0').Length + 1) / 2 * 2;
            return RetHexStr.PadLeft(HexLen, '0');
        }
    }
}
