using System.IO;
using Xunit;

namespace ValriZo.Tests
{
    public class HDStrTests
    {
        [Fact]
        public void HexConversions()
        {
            Assert.Equal("0123456789ABCDEF", HDStr.Uint64_2_HexStr(0x0123456789ABCDEF));
            Assert.Equal(0x0123456789ABCDEFUL, HDStr.HexStr_2_Uint64("01 23\t45,67 89AB CDEF"));
            Assert.Equal("0000BEEF", HDStr.Uint32_2_HexStr(0xBEEF));
            Assert.Equal(0xDEADBEEFu, HDStr.HexStr_2_Uint32("DE AD BE EF"));
            Assert.Equal("0A", HDStr.Byte_2_HexStr(10));
            Assert.Equal(0xA5, HDStr.HexStr_2_Byte(" A5 FF"));
            Assert.Equal(new byte[] { 0x12, 0xAB, 0x00 }, HDStr.HexStr2ByteArrary("12,ab 00"));
            Assert.Equal("12AB00", HDStr.ByteArrary2HexStr(new byte[] { 0x12, 0xAB, 0x00 }));
            Assert.Equal("12AB", HDStr.ByteArrary2HexStr(new byte[] { 0x12, 0xAB, 0x00 }, 2));
            Assert.Equal("1122", HDStr.LEFT("11 22 33", 4));
            Assert.Equal("2233", HDStr.MID("11\t22,33", 3));
            Assert.Equal("22", HDStr.MID("112233", 3, 2));
            Assert.Equal("33", HDStr.RIGHT("11 22 33", 2));
        }

        [Fact]
        public void HexArithmeticAndLogic()
        {
            Assert.Equal("FF0F5A", HDStr.HexStr_Inverse("00 F0 A5"));
            Assert.Equal("605040302010", HDStr.HexStr_Antitone("1020 3040 5060"));
            Assert.Equal("07", HDStr.OneHexStr_Xor("01 02 04"));
            Assert.Equal("0F", HDStr.MultHexStr_Xor("01", "02", "04", "08"));
            Assert.Equal("F3", HDStr.MultHexStr_Or("F0", "03"));
            Assert.Equal("10", HDStr.MultHexStr_And("F0", "3C", "1F"));
            Assert.Equal("01000000", HDStr.TwoHexStr_Add("00FFFFFF", "00000001"));
            Assert.Equal("00FFFFFF", HDStr.TwoHexStr_Sub("01000000", "00000001"));
        }

        [Fact]
        public void UnequalLengthsGiveEmpty()
        {
            Assert.Equal("", HDStr.TwoHexStr_Add("0102", "01"));
            Assert.Equal("", HDStr.TwoHexStr_Sub("0102", "01"));
            Assert.Equal("", HDStr.MultHexStr_Xor("0102", "01"));
        }

        [Fact]
        public void TextFiles()
        {
            string path = Path.GetTempFileName();
            Assert.Equal("OK", HDStr.TxtFile_Open(path, "W"));
            HDStr.TxtFile_WriteLine("first");
            HDStr.TxtFile_Close();
            Assert.Equal("OK", HDStr.TxtFile_Open(path, "w+"));
            Assert.Equal("OK", HDStr.TxtFile_WriteLine("second"));
            HDStr.TxtFile_Close();
            Assert.Equal("OK", HDStr.TxtFile_Open(path, "R"));
            Assert.Equal("first", HDStr.TxtFile_ReadLine());
            Assert.Equal("second" + System.Environment.NewLine, HDStr.TxtFile_ReadAll());
            HDStr.TxtFile_Close();
            File.Delete(path);
        }

        [Fact]
        public void BinaryFiles()
        {
            string path = Path.GetTempFileName();
            Assert.Equal("OK", HDStr.BinFile_Open(path, "W"));
            HDStr.BinFile_Write("00 11 22 33 44 55");
            HDStr.BinFile_Close();
            Assert.Equal("OK", HDStr.BinFile_Open(path, "R"));
            HDStr.BinFile_SeekFromFileBegin(1);
            Assert.Equal("1122", HDStr.BinFile_Read(2));
            HDStr.BinFile_SeekFromCurrent(1);
            Assert.Equal("44", HDStr.BinFile_Read(1));
            HDStr.BinFile_SeekFromEnd(-1);
            Assert.Equal("55", HDStr.BinFile_Read(4));
            HDStr.BinFile_Close();
            File.Delete(path);
        }

        [Fact]
        public void GetNewAuthCodeMarksTheFirstFreeCode()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "#AAAA", "BBBB", "CCCC" });
            Assert.Equal("BBBB", HDStr.GetNewAuthCode(path));
            Assert.Equal(new[] { "#AAAA", "#BBBB", "CCCC" }, File.ReadAllLines(path));
            Assert.Equal("CCCC", HDStr.GetNewAuthCode(path));
            Assert.Equal("", HDStr.GetNewAuthCode(path));
            File.Delete(path);
        }

        [Fact]
        public void MessagesAndDelays()
        {
            Assert.Equal(new[] { "Info" }, Boxes.During(() => HDStr.MsgBox("hello")));
            Assert.Equal(new[] { "Info" }, Boxes.During(() => Assert.Equal(0u, HDStr.HexStr_2_Uint32("XYZ"))));
            try
            {
                HDStr.SetDisplayLevel(0);
                Assert.Empty(Boxes.During(() => Assert.Equal(0u, HDStr.HexStr_2_Uint32("XYZ"))));
                Assert.Empty(Boxes.During(() => Assert.Null(HDStr.HexStr2ByteArrary("G0"))));
            }
            finally { HDStr.SetDisplayLevel(1); }
            var watch = System.Diagnostics.Stopwatch.StartNew();
            HDStr.DelayMs(50);
            HDStr.SleepMs(50);
            Assert.InRange(watch.ElapsedMilliseconds, 100, 1000);
        }
    }
}
