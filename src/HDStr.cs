using System;
using System.IO.Ports;
using System.IO;

namespace ValriZo
{
    public class HDStr
    {
        private static int DisplayLevel = 1;
        //----------------------------------------
        public static void SetDisplayLevel(int dspLevel)
        {
            DisplayLevel = dspLevel;
        }
        //----------------------------------------
        /// <summary>
        /// 精确到毫秒的休眠函数
        /// </summary>
        /// <param name="msCnt"></param>
        public static void SleepMs(int msCnt)
        {
            DateTime StartTime = DateTime.Now;
            TimeSpan DelayCnt;
            do
            {
                // 获得延迟时间
                DelayCnt = DateTime.Now - StartTime;
            } while (DelayCnt.TotalMilliseconds < msCnt);
        }
        //----------------------------------------
        public static void DelayMs(int msCnt)
        {
            DateTime StartTime = DateTime.Now;
            TimeSpan DelayCnt;
            do
            {
                // 获得延迟时间
                DelayCnt = DateTime.Now - StartTime;
            } while (DelayCnt.TotalMilliseconds < msCnt);
        }
        #region  函数实现区
        /// <summary>
        /// 64Bit整数转换成8字节长度字符串
        /// </summary>
        /// <param name="va">输入数据</param>
        public static string Uint64_2_HexStr(ulong va)
        {
            return (va.ToString("X16"));
        }
        /// <summary>
        /// 16个ASCII字符转换为64Bit整数
        /// </summary>
        /// <param name="HexStr">输入数据是由0-9,A-F或空格组成的16字符数据</param>
        public static ulong HexStr_2_Uint64(string HexStr)  
        {
            try
            {
                //删除字符串里面可能的空格和Tab
                HexStr = HexStr.Replace(" ", "").Replace("\t", "").Replace(",", "");
                ulong RetValue = System.Convert.ToUInt64(HexStr, 16);
                return RetValue;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return 0;
            }
        }
        //--------------------------------------------------
        /// <summary>
        /// 32Bit整数转换成4字节长度字符串
        /// </summary>
        /// <param name="va">输入数据</param>
        public static string Uint32_2_HexStr(UInt32 va)
        {
            return (va.ToString("X8"));
        }
        /// <summary>
        /// 8个ASCII字符转换为32Bit整数
        /// </summary>
        /// <param name="HexStr">输入数据是由0-9,A-F或空格组成的8字符数据</param>
        public static UInt32 HexStr_2_Uint32(string HexStr)  
        {
            try
            {
                HexStr = HexStr.Replace(" ", "").Replace("\t", "").Replace(",", "");
                UInt32 RetValue = System.Convert.ToUInt32(HexStr, 16);
                return RetValue;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return 0;
            }
        }
        //----------------------------------------
        /// <summary>
        /// 8Bit整数转换成2字节长度字符串
        /// </summary>
        /// <param name="va">输入数据</param>
        public static string Byte_2_HexStr(byte va)
        {
            return (va.ToString("X2"));
        }
        /// <summary>
        /// 2个ASCII字符转换为8Bit整数
        /// </summary>
        /// <param name="HexStr">输入数据是由0-9,A-F或空格组成的2个以上字符数据</param>
        public static Byte HexStr_2_Byte(string HexStr) 
        {
            try
            {
                HexStr = HexStr.Replace(" ", "").Replace("\t", "").Replace(",", "");
                byte RetValue = System.Convert.ToByte(HexStr.Substring(0, 2), 16);
                return RetValue;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return 0;
            }
        }
        //------------------------------------
        /// <summary>
        /// 取字符串左边的字符
        /// </summary>
        /// <param name="HexStr">来源字符串</param>
        /// <param name="CharCount">左边字符串的长度</param>
        public static string LEFT(String HexStr, int CharCount)
        {
            HexStr = HexStr.Replace(" ", "").Replace("\t", "").Replace(",", "");
            try
            {
                return (HexStr.Substring(0, CharCount));
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        //------------------------------------
        /// <summary>
        /// 取字符串中间的字符
        /// </summary>
        /// <param name="HexStr">来源字符串</param>
        /// <param name="StartPosition">起始位置（从1开始）</param>
        /// <param name="CharCount">中间字符串的长度(如果为0则取到最后)</param>
        public static string MID(String HexStr, int StartPosition, int CharCount = 0)
        {
            HexStr = HexStr.Replace(" ", "").Replace("\t", "").Replace(",", "");
            try
            {
                if (CharCount == 0)
                    return (HexStr.Substring(StartPosition - 1));
                else
                    return (HexStr.Substring(StartPosition - 1,CharCount));   
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        //------------------------------------
        /// <summary>
        /// 取字符串右边的字符
        /// </summary>
        /// <param name="HexStr">来源字符串</param>
        /// <param name="CharCount">右边字符串的长度</param>
        public static string RIGHT(String HexStr, int CharCount)
        {
            HexStr = HexStr.Replace(" ", "").Replace("\t", "").Replace(",", "");
            try
            {
                return (HexStr.Substring(HexStr.Length - CharCount));
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        //----------------------------------------
        /// <summary>
        /// 字节数组转字符串
        /// </summary>
        /// <param name="ByteArr">输入的字节数组</param>
        /// <param name="ByteArrLen">要转换的字节数,-1表示转换整个字节数组</param>
        public static string ByteArrary2HexStr(byte[] ByteArr, Int32 ByteArrLen = -1) 
        {
            string RetHexStr = "";
            try
            {
                if ((ByteArrLen == -1) && (ByteArr != null))
                    ByteArrLen = ByteArr.Length;
                for (int i = 0; i < ByteArrLen; i++)
                {
                    RetHexStr = RetHexStr + ByteArr[i].ToString("X2");
                }
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
            }
            return RetHexStr;
        }
        //----------------------------------------
        public static byte[] HexStr2ByteArrary( string HexStr0)
        {
            try
            {
                string HexStr = HexStr0.Replace(" ", "").Replace("\t", "").Replace(",", "");
                byte[] MyArr = new byte[HexStr.Length / 2];
                for (int i = 0; i < HexStr.Length / 2; i++)
                    MyArr[i] = System.Convert.ToByte(HexStr.Substring(i * 2, 2), 16);
                return MyArr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message + "\x0d\x0a该字符串为：" + HexStr0);
                return null;
            }
        }
        //----------------------------------------
        /// <summary>
        /// 将HexStr的每个字节按位取反
        /// </summary>
        public static string HexStr_Inverse(string HexStr0)
        {
            try
            {
                string HexStr = HexStr0.Replace(" ", "").Replace("\t", "").Replace(",", "");
                byte[] MyArr = HexStr2ByteArrary(HexStr);
                for (int i = 0; i < MyArr.Length; i++)
                    MyArr[i] ^= 0xFF;
                string RetValueStr = ByteArrary2HexStr(MyArr, -1);
                return RetValueStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message + "\x0d\x0a该字符串为：" + HexStr0);
                return "";
            }
        }
        //----------------------------------------
        /// <summary>
        /// 改变长度为任意字节的HexStr的字节顺序，低位变高位，高位变低位；1020，3040，5060，... ->... 6050，4030，2010
        /// </summary>
        public static string HexStr_Antitone(string HexStr0)
        {
            try
            {
                string HexStr = HexStr0.Replace(" ", "").Replace("\t", "").Replace(",", "");
                string RetValueStr = "";
                while (HexStr.Length > 0)
                {
                    RetValueStr = HexStr.Substring(0, 2) + RetValueStr;
                    HexStr = HexStr.Substring(2);
                }
                return RetValueStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message + "\x0d\x0a该字符串为：" + HexStr0);
                return "";
            }
        }
        //----------------------------------------
        public static string OneHexStr_Xor(string HexStr)
        {
            try
            {
                Byte[] TstBytes = HexStr2ByteArrary(HexStr);   //将字符串转换为Byte数组
                byte TempByte = 0;
                for (int i = 0; i < TstBytes.Length; i++)					
                {
                    TempByte = (byte)(TempByte^TstBytes[i]);   //进行异或运算
                }
                string RetHexStr = TempByte.ToString("X2");
                return RetHexStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        //--------------------------------------------------
        public static string MultHexStr_Xor(string HexStr1, string HexStr2, string HexStr3 = "", string HexStr4 = "")
        {
            try
            {
                string AnsStr = TwoHexStr_Xor(HexStr1, HexStr2);
                if (HexStr3.Length > 0)
                    AnsStr = TwoHexStr_Xor(AnsStr, HexStr3);
                if (HexStr4.Length > 0)
                    AnsStr = TwoHexStr_Xor(AnsStr, HexStr4);
                return AnsStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        public static string MultHexStr_Or(string HexStr1, string HexStr2, string HexStr3 = "", string HexStr4 = "")
        {
            try
            {
                string AnsStr = TwoHexStr_Or(HexStr1, HexStr2);
                if (HexStr3.Length > 0)
                    AnsStr = TwoHexStr_Or(AnsStr, HexStr3);
                if (HexStr4.Length > 0)
                    AnsStr = TwoHexStr_Or(AnsStr, HexStr4);
                return AnsStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        public static string MultHexStr_And(string HexStr1, string HexStr2, string HexStr3 = "", string HexStr4 = "")
        {
            try
            {
                string AnsStr = TwoHexStr_And(HexStr1, HexStr2);
                if (HexStr3.Length > 0)
                    AnsStr = TwoHexStr_And(AnsStr, HexStr3);
                if (HexStr4.Length > 0)
                    AnsStr = TwoHexStr_And(AnsStr, HexStr4);
                return AnsStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        //----------------------------------------
        /// <summary>
        /// 两个等长HexStr相加，结果达到：HexStr1 = HexStr1 + HexStr2
        /// </summary>
        public static string TwoHexStr_Add(string HexStr1, string HexStr2)
        {
            try
            {
                HexStr1 = HexStr1.Replace(" ", "").Replace("\t", "").Replace(",", "");
                HexStr2 = HexStr2.Replace(" ", "").Replace("\t", "").Replace(",", "");
                if (HexStr1.Length != HexStr2.Length)
                    return "";
                byte[] HexArr1 = HexStr2ByteArrary(HexStr1);
                byte[] HexArr2 = HexStr2ByteArrary(HexStr2);
                int[] TempArr = new int[HexArr1.Length];
                byte[] RetHexArr = new byte[HexArr1.Length];
                for (int i = 0; i < HexArr1.Length; i++)
                {
                    int Pos = HexArr1.Length - i - 1;
                    TempArr[Pos] = HexArr1[Pos] + HexArr2[Pos];
                }
                for (int i = 0; i < HexArr1.Length; i++)
                {
                    int Pos = HexArr1.Length - i - 1;
                    if (TempArr[Pos] > 0xff)
                    {
                        TempArr[Pos] = TempArr[Pos] - 256;
                        if (Pos > 0)
                            TempArr[Pos - 1]++;
                    }
                    RetHexArr[Pos] = (byte)(TempArr[Pos] & 0xff);
                }
                string RetStr = ByteArrary2HexStr(RetHexArr, -1);
                return RetStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        //----------------------------------------
        /// <summary>
        /// 两个等长HexStr相减，结果达到：HexStr1 = HexStr1 - HexStr2
        /// </summary>
        public static string TwoHexStr_Sub(string HexStr1, string HexStr2)
        {
            try
            {
                HexStr1 = HexStr1.Replace(" ", "").Replace("\t", "").Replace(",", "");
                HexStr2 = HexStr2.Replace(" ", "").Replace("\t", "").Replace(",", "");
                if (HexStr1.Length != HexStr2.Length)
                    return "";
                byte[] HexArr1 = HexStr2ByteArrary(HexStr1);
                byte[] HexArr2 = HexStr2ByteArrary(HexStr2);
                byte[] RetHexArr = new byte[HexArr1.Length];
                for (int i = 0; i < HexArr1.Length; i++)
                {
                    int Pos = HexArr1.Length - i - 1;
                    if (HexArr1[Pos] >= HexArr2[Pos])
                    {
                        RetHexArr[Pos] = (byte)(HexArr1[Pos] - HexArr2[Pos]);
                    }
                    else
                    {
                        if (Pos > 0)
                        {
                            int BorrowPos = Pos - 1;
                            while ((BorrowPos > 0) && (HexArr1[BorrowPos] == 0))
                            {
                                HexArr1[BorrowPos] = 0xFF;
                                BorrowPos--;
                            }
                            HexArr1[BorrowPos]--;
                        }
                        RetHexArr[Pos] = (byte)(0x100 + HexArr1[Pos] - HexArr2[Pos]);
                    }
                }
                string RetStr = ByteArrary2HexStr(RetHexArr, -1);
                return RetStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        //----------------------------------------
        static string TwoHexStr_Xor(string HexStr1, string HexStr2)
        {
            try
            {
                HexStr1 = HexStr1.Replace(" ", "").Replace("\t", "").Replace(",", "");
                HexStr2 = HexStr2.Replace(" ", "").Replace("\t", "").Replace(",", "");
                if (HexStr1.Length != HexStr2.Length)
                    return "";
                byte[] HexArr1 = HexStr2ByteArrary(HexStr1);
                byte[] HexArr2 = HexStr2ByteArrary(HexStr2);
                byte[] RetHexArr = new byte[HexArr1.Length];
                for (int i = 0; i < HexArr1.Length; i++)
                {
                    RetHexArr[i] = (byte)(HexArr1[i] ^ HexArr2[i]);
                }
                string RetStr = ByteArrary2HexStr(RetHexArr, -1);
                return RetStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        static string TwoHexStr_Or(string HexStr1, string HexStr2)
        {
            try
            {
                HexStr1 = HexStr1.Replace(" ", "").Replace("\t", "").Replace(",", "");
                HexStr2 = HexStr2.Replace(" ", "").Replace("\t", "").Replace(",", "");
                if (HexStr1.Length != HexStr2.Length)
                    return "";
                byte[] HexArr1 = HexStr2ByteArrary(HexStr1);
                byte[] HexArr2 = HexStr2ByteArrary(HexStr2);
                byte[] RetHexArr = new byte[HexArr1.Length];
                for (int i = 0; i < HexArr1.Length; i++)
                {
                    RetHexArr[i] = (byte)(HexArr1[i] | HexArr2[i]);
                }
                string RetStr = ByteArrary2HexStr(RetHexArr, -1);
                return RetStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        static string TwoHexStr_And(string HexStr1, string HexStr2)
        {
            try
            {
                HexStr1 = HexStr1.Replace(" ", "").Replace("\t", "").Replace(",", "");
                HexStr2 = HexStr2.Replace(" ", "").Replace("\t", "").Replace(",", "");
                if (HexStr1.Length != HexStr2.Length)
                    return "";
                byte[] HexArr1 = HexStr2ByteArrary(HexStr1);
                byte[] HexArr2 = HexStr2ByteArrary(HexStr2);
                byte[] RetHexArr = new byte[HexArr1.Length];
                for (int i = 0; i < HexArr1.Length; i++)
                {
                    RetHexArr[i] = (byte)(HexArr1[i] & HexArr2[i]);
                }
                string RetStr = ByteArrary2HexStr(RetHexArr, -1);
                return RetStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        //----------------------------------------
        /// <summary>
        /// 打开指定路径下的文本文件。
        /// </summary>
        /// <param name="pathName">文本文件路径</param>
        /// <param name="RWmode">R为读模式，W为写模式，W+为追加写模式</param>
        static StreamReader sr = null;
        static StreamWriter sw = null;
        public static string TxtFile_Open(string pathName, string RWmode)
        {
            string openRetStr = "OK";
            try
            {
                if (RWmode.ToUpper() == "R")
                    sr = new StreamReader(pathName);
                if (RWmode.ToUpper() == "W")
                    sw = new StreamWriter(pathName);
                if (RWmode.ToUpper() == "W+")
                    sw = File.AppendText(pathName);
                return openRetStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                openRetStr = "Open File 【" + pathName + "】 Failed!";
            }
            return openRetStr;
        }
        /// <summary>
        /// 读一行
        /// </summary>
        public static string TxtFile_ReadLine()
        {
            try
            {
                string StrBuf = sr.ReadLine();
                return StrBuf;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        /// <summary>
        /// 读整个文件
        /// </summary>
        public static string TxtFile_ReadAll()
        {
            try
            {
                string StrBuf = sr.ReadToEnd();
                return StrBuf;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        /// <summary>
        /// 写一行
        /// </summary>
        public static string TxtFile_WriteLine(string msg)
        {
            try
            {
                sw.WriteLine(msg);
                return "OK";
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                return "";
            }
        }
        /// <summary>
        /// 关闭文件
        /// </summary>
        public static void TxtFile_Close()
        {
            try
            {
                if (sw != null)
                    sw.Close();
                if (sr != null)
                    sr.Close();
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
            }
        }
        //--------------------------------------------------
        /// <summary>
        /// 二进制文件操作
        /// </summary>
        static BinaryWriter bw = null;
        static BinaryReader br = null;
        static FileStream fs = null;
        public static string BinFile_Open(string pathName, string RWmode)
        {
            string openRetStr = "OK";
            try
            {
                fs = new FileStream(pathName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                if (RWmode.ToUpper() == "R")
                    br = new System.IO.BinaryReader(fs);
                if (RWmode.ToUpper() == "W")
                    bw = new System.IO.BinaryWriter(fs);
                return openRetStr;
            }
            catch (Exception ex)
            {
                if (DisplayLevel > 0)
                    MsgBox(ex.Message);
                openRetStr = "Open File 【" + pathName + "】 Failed!";
            }
            return openRetStr;
        }
        public static void BinFile_Write(string HexStr)
        {
            bw.Write(HexStr2ByteArrary(HexStr));
        }
        public static string BinFile_Read(int ByteCnt)
        {
            byte[] Buffer = br.ReadBytes(ByteCnt);
            return ByteArrary2HexStr(Buffer);
        }
        public static void BinFile_SeekFromFileBegin(int Offset)
        {
            fs.Seek(Offset, System.IO.SeekOrigin.Begin);
        }
        public static void BinFile_SeekFromCurrent(int Offset)
        {
            fs.Seek(Offset, System.IO.SeekOrigin.Current);
        }
        public static void BinFile_SeekFromEnd(int Offset)
        {
            fs.Seek(Offset, System.IO.SeekOrigin.End);
        }
        public static void BinFile_Close()
        {
            if (br != null)
                br.Close();
            if (bw != null)
                bw.Close();
            fs.Close();
        }
        //--------------------------------------------------
        /// <summary>
        /// 获取新Auth码
        /// </summary>
        /// <param name="pathName">文件路径</param>
        public static string GetNewAuthCode(string pathName)
        {
            string RetValueStr = "";
            string[] TempLines = System.IO.File.ReadAllLines(pathName);
            for (int i = 0; i < TempLines.Length; i++)
            {
                if (TempLines[i].Substring(0, 1) != "#")
                {
                    RetValueStr = TempLines[i];
                    TempLines[i] = "#" + TempLines[i];
                    break;
                }
            }
            System.IO.File.WriteAllLines(pathName, TempLines);
            return RetValueStr;
        }
        //--------------------------------------------------
        /// <summary>
        /// 弹出提示框
        /// </summary>
        public static void MsgBox(
            string StrMsg)
        {
            System.Windows.Forms.MessageBox.Show(
                StrMsg,
                "Info",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Information,
                System.Windows.Forms.MessageBoxDefaultButton.Button1,
                System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
        }
        #endregion
    }
}
