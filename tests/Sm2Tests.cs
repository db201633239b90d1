using Xunit;

namespace ValriZo.Tests
{
    public class Sm2Tests
    {
        // Two key pairs made once with openssl genpkey -algorithm SM2.
        const string Pri1 = "76BA6D9F83DC7E826F34D137E9D3F6E4BF5DF50F23E3D70FFA5C961746A09696";
        const string Pub1 = "116AB91FC38A513A2C6C9C0EBD60DA0FB5D8284578506C32279F942F47572850958FA15CD298226E6201DC4D661534B37F18A807273E54F33FDBAC7C3C6A8295";
        const string Pri2 = "5426CC56BABB067B7ADD39ACE618ABC56B5A8FA4BEFE6FDB990F932DC1A0F429";
        const string Pub2 = "17711925E80069352450AAE1C3E87E697F115AD76A7B66501108C216DD9716E3EEC4F1A355D672EDDAA6A4CA58D6E088388EF0434A53C92DCAAE8088916518FF";
        const string Hash = "66C7F0F462EEEDD9D1F2D46BDC10E4E24167C4875CF2F7A2297DA02B8F4BA8E0";

        [Fact]
        public void EncryptThenDecrypt()
        {
            string cipher = SM2.SM2_Enc("00 11 22 33 44 55 66 77 88", Pub1);
            Assert.Equal(2 * (97 + 9), cipher.Length);
            Assert.StartsWith("04", cipher);
            Assert.NotEqual(cipher, SM2.SM2_Enc("001122334455667788", Pub1));
            Assert.Equal("001122334455667788", SM2.SM2_Dec(cipher, Pri1));
            string large = RNG.GenRandomHexString(5000);
            Assert.Empty(Boxes.During(() => Assert.Equal(large, SM2.SM2_Dec(SM2.SM2_Enc(large, Pub1), Pri1))));
        }

        [Fact]
        public void AnotherKeyOrAShortCiphertextDoesNotDecrypt()
        {
            string cipher = SM2.SM2_Enc("0011223344", Pub1);
            Assert.Equal("", SM2.SM2_Dec(cipher, Pri2));
            Assert.Equal("", SM2.SM2_Dec("04", Pri1));
        }

        [Fact]
        public void SignThenVerify()
        {
            string sign = SM2.SM2_GenSign(Hash, Pri2);
            Assert.Equal(128, sign.Length);
            Assert.Equal("PASS", SM2.SM2_VerifySign(Hash, sign, Pub2));
            Assert.Equal("FAIL", SM2.SM2_VerifySign("00" + Hash.Substring(2), sign, Pub2));
            Assert.Equal("FAIL", SM2.SM2_VerifySign(Hash, HDStr.TwoHexStr_Add(sign, new string('0', 127) + "1"), Pub2));
        }
    }
}
