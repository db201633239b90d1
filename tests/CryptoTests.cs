using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ValriZo.Tests
{
    public class CryptoTests
    {
        const string Key = "0123456789ABCDEFFEDCBA9876543210";

        [Fact]
        public void RandomData()
        {
            string hex = RNG.GenRandomHexString(16);
            Assert.Matches("^[0-9A-F]{32}$", hex);
            Assert.NotEqual(hex, RNG.GenRandomHexString(16));
            Assert.All(Enumerable.Range(0, 200).Select(_ => RNG.GenRandomInt(7)), n => Assert.InRange(n, 0, 6));
        }

        [Fact]
        public void Sm4AgainstTheStandardsExample()
        {
            Assert.Equal("681EDF34D206965E86B3E94F536E4246", SM4.SM4_Enc("01234567 89ABCDEF FEDCBA98 76543210", Key));
            Assert.Equal(Key, SM4.SM4_Dec("681EDF34D206965E86B3E94F536E4246", Key));
            string cipher = SM4.SM4_DataEnc("11 22 33", Key);
            Assert.Equal(32, cipher.Length);
            Assert.Equal("112233", SM4.SM4_DataDec(cipher, Key));
            string block = new string('A', 30);
            Assert.Equal(32, SM4.SM4_DataEnc(block, Key).Length);
            Assert.Equal(block, SM4.SM4_DataDec(SM4.SM4_DataEnc(block, Key), Key));
        }

        [Fact]
        public void Sm4MacIsTheLastCbcBlock()
        {
            string data = "00112233445566778899AABBCCDDEEFF0102";
            string padded = data + "80" + new string('0', 26);
            string c1 = SM4.SM4_Enc(padded.Substring(0, 32), Key);
            string c2 = SM4.SM4_Enc(HDStr.MultHexStr_Xor(c1, padded.Substring(32)), Key);
            Assert.Equal(c2.Substring(0, 8), SM4.SM4_Mac(data, Key));
            Assert.Equal(c2, SM4.SM4_Mac(data, Key, "00", 20));
            string iv = "000102030405060708090A0B0C0D0E0F";
            Assert.Equal(SM4.SM4_Enc(HDStr.MultHexStr_Xor(iv, "80" + new string('0', 30)), Key).Substring(0, 12),
                SM4.SM4_Mac("", Key, iv, 6));
        }

        [Fact]
        public void Sm4WrongLengthsShowABoxAndGiveEmpty()
        {
            Assert.Equal(new[] { "Info" }, Boxes.During(() => Assert.Equal("", SM4.SM4_Enc(Key, "0011"))));
            Assert.Equal(new[] { "Info" }, Boxes.During(() => Assert.Equal("", SM4.SM4_Dec("0011", Key))));
            Assert.Equal(new[] { "Info" }, Boxes.During(() => Assert.Equal("", SM4.SM4_Mac("00", "0011"))));
            Task<string> overLengthHeader = Task.Run(() => SM4.SM4_DataEnc(new string('A', 512), Key));
            Assert.Equal(new[] { "Info" }, Boxes.During(() => Assert.True(overLengthHeader.Wait(5000))));
            Assert.Equal("", overLengthHeader.Result);
        }

        [Fact]
        public void ProtectedSm4RefusesWithoutALicence()
        {
            Assert.ThrowsAny<Exception>(() => SM4.SM4S_Enc(Key, Key));
            Assert.ThrowsAny<Exception>(() => SM4.SM4S_Dec(Key, Key));
            Assert.ThrowsAny<Exception>(() => SM4.SM4S_DataEnc("1122", Key));
            Assert.ThrowsAny<Exception>(() => SM4.SM4S_DataDec(Key, Key));
            Assert.ThrowsAny<Exception>(() => SM4.SM4S_Mac("1122", Key));
            Task<string> overLengthHeader = Task.Run(() => SM4.SM4S_DataEnc(new string('A', 512), Key));
            Assert.Equal(new[] { "Info" }, Boxes.During(() => Assert.True(overLengthHeader.Wait(5000))));
            Assert.Equal("", overLengthHeader.Result);
        }

        [Fact]
        public void PcInfoIsHexOfWhatThePcTells()
        {
            string memTotal = File.ReadLines("/proc/meminfo").First(line => line.StartsWith("MemTotal:"))
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
            string info = System.Text.Encoding.Default.GetString(HDStr.HexStr2ByteArrary(SM4.GetPcInfo()));
            Assert.EndsWith("-based PC" + ulong.Parse(memTotal) * 1024, info);
        }

        [Fact]
        public void HashAndRsaBehindTheLicenceCheck()
        {
            Assert.Equal("DDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD"
                + "454D4423643CE80E2A9AC94FA54CA49F", Hash.SHA512_Calc("61 62 63"));
            Assert.Equal("0AE6", RSA.RSA_Calc("41", "11", "0CA1"));
            Assert.ThrowsAny<FormatException>(() => RSA.RSA_Calc("41", "<RSA_PRIVATE_MODULUS>", "0CA1"));
        }
    }
}
