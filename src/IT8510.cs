/*
 * Drives a programmable electronic load over serial with fixed-size binary frames. The private
 * region repeats HDSerialPort's connect, send and receive logic on its own static port.
 * SendAndRecive is the single path to the device: it pads a command to 25 bytes, adds a 1-byte
 * sum, sends it and waits for a 26-byte reply. Connect opens the port at 38400 8N1 and identifies
 * the device by the length of one reply. The public setters turn current and time values into hex
 * parameters through HDStr.HexStr_Antitone before sending.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace ValriZo
{
    public class IT8510
    {
        /// <summary>
        /// Separate from HDSerialPort's port, so this device and a generic HDSerialPort link can be
        /// open at the same time.
        /// </summary>
        static SerialPort MySerial = new SerialPort();//声明使用SerialPort串口通信类
        #region 私有函数

        /// <summary>
        /// 配置、打开串口，默认：串口号，8bit数据位，无校验位，1停止位
        /// </summary>
        /// <param name="SerialPortName"></param>
        /// <param name="Baud"></param>
        /// <param name="DataBits"></param>
        /// <param name="sParity",>ODD for 奇校验; EVEN for 偶校验； 默认 N </param>
        /// <param name="iStopBit"></param>
        /// <returns></returns>
        private static bool ComConnect(string SerialPortName, int Baud, int DataBits, string sParity, int iStopBit)
        {
            try
            {
                if (MySerial.IsOpen)
                {
                    MySerial.Close();
                }
                MySerial.PortName = SerialPortName;
                MySerial.BaudRate = Baud;
                MySerial.DataBits = DataBits;
                MySerial.Parity = Parity.None;
                MySerial.StopBits = StopBits.One;
                if (sParity.ToUpper() == "ODD")
                {
                    MySerial.Parity = Parity.Odd;
                }
                if (sParity.ToUpper() == "EVEN")
                {
                    MySerial.Parity = Parity.Even;
                }
                if (iStopBit == 2)
                {
                    MySerial.StopBits = StopBits.Two;
                }
                MySerial.Open();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("打开串口出错，出错信息如下：\n" + ex.Message, "MySerial",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }//end function ComConnect

        /// <summary>
        /// 关闭串口，但串口未必关闭成功
        /// </summary>
        /// <returns></returns>
        private static bool ComDisConnect()
        {
            try
            {
                if (MySerial.IsOpen)
                {
                    MySerial.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("关闭串口出错，出错信息如下：\n" + ex.Message, "MySerial",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }//end function ComDisConnect


        /// <summary>
        /// 配置串口当前波特率
        /// </summary>
        /// <param name="Baud"></param>
        private static void ConfigBaud(int Baud)
        {
            MySerial.BaudRate = Baud;
        }//end function ConfigBaud


        /// <summary>
        /// 通过串口发送16进制数据
        /// </summary>
        /// <param name="TxHexString"></param>
        /// <returns></returns>
        private static bool SendHexString(string TxHexString)
        {
            try
            {
                if (!MySerial.IsOpen)
                {
                    MessageBox.Show("请先打开串口，再发送数据", "MySerial",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                TxHexString = TxHexString.Replace("\t", "").Replace(" ", "");
                byte[] bytes = HDStr.HexStr2ByteArrary(TxHexString);
                MySerial.DiscardInBuffer();   //清空串口接收缓存  
                MySerial.DiscardOutBuffer();  //清空串口发送缓存  
                MySerial.Write(bytes, 0, bytes.Length);

                DateTime T1 = DateTime.Now;
                while ((DateTime.Now - T1).TotalMilliseconds < 500)
                {
                    if (MySerial.BytesToWrite == 0)//发送完成
                    {
                        return true;
                    }
                }
                MessageBox.Show("写数据到串口超时", "MySerial",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("写数据到串口出错，出错信息如下：\n" + ex.Message, "MySerial",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }//end function SendHexString

        /// <summary>
        /// 接收串口数据，直到接收到设定字节书或者超时，返回接收到字符的16进制字符串
        /// </summary>
        /// <param name="RxByteCnt"></param>
        /// <param name="TimeOutMs"></param>
        /// <returns></returns>
        private static string RecvHexString(int RxByteCnt, int TimeOutMs)
        {
            byte[] bBuffer = new byte[RxByteCnt];
            try
            {
                if (!MySerial.IsOpen)
                {
                    MessageBox.Show("请先打开串口，再接收数据", "MySerial",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return "";
                }
                int i = 0;
                DateTime T1 = DateTime.Now;
                while ((DateTime.Now - T1).TotalMilliseconds < TimeOutMs)
                {
                    if (MySerial.BytesToRead > 0)
                    {
                        bBuffer[i] = (byte)MySerial.ReadByte();
                        i++;
                        if (i == RxByteCnt) { return HDStr.ByteArrary2HexStr(bBuffer); }
                    }
                }
                MessageBox.Show("从串口读数据超时", "MySerial",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
            catch (Exception ex)
            {
                MessageBox.Show("从串口读取数据出错，出错信息如下：\n" + ex.Message, "Agilent E3631A",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }//end function RecvHexString

        #endregion 私有函数



        /// <summary>
        /// 建立连接（就串口通信而言）
        /// </summary>
        /// <param name="SerialPortName"></param>
        /// <returns></returns>
        public static bool Connect(string SerialPortName)
        {
            //先用38400 8 无检验位开启一次
            ComConnect(SerialPortName, 38400, 8, "N", 1);//串口参数从IT8510手册里面可以查到，这是出厂值
            string RetHexStr = SendAndRecive("20 01 ");
            if (RetHexStr.Length == 52)//设备是IT8510
            {
                return true;
            }
            else
            {
                return false;
            }
        }//end function
        /// <summary>
        /// 断开连接
        /// </summary>
        public static void Disconnect()
        {
            // Command 20 is sent with all parameter bytes zero, unlike the 20 01 used in Connect,
            // before the port is closed.
            SendAndRecive("20");
            ComDisConnect();
        }
        /// <summary>
        /// ON，负载使能
        /// </summary>
        public static void Load_On()
        {
            SendAndRecive("21", "01");
        }
        /// <summary>
        /// OFF，关闭负载
        /// </summary>
        public static void Load_Off()
        {
            SendAndRecive("21", "00");
        }
        /// <summary>
        /// I SET, 启用定电流mode并且设定定电流值
        /// </summary>
        /// <param name="DbmA"></param>
        public static void LoadCurrent_Set(double DbmA)
        {
            // The current is multiplied by 10, truncated to an integer and increased by 1, then
            // written as 8 hex digits. For example, 150 gives 1501 and "000005DD" before
            // HexStr_Antitone.
            UInt32 TempInt = (UInt32)(DbmA * 10) + 1;
            string TempStr = TempInt.ToString("X8");
            TempStr = HDStr.HexStr_Antitone(TempStr);
            SendAndRecive("2A", TempStr);
        }
        /// <summary>
        /// 设定SHORT模式下可以提供的最大电流
        /// </summary>
        /// <param name="DbmA"></param>
        public static void MaxCurrent_Set(double DbmA)
        {
            // Unlike LoadCurrent_Set, no 1 is added: 150 gives 1500 and "000005DC".
            UInt32 TempInt = (UInt32)(DbmA * 10);
            string TempStr = TempInt.ToString("X8");
            TempStr = HDStr.HexStr_Antitone(TempStr);
            SendAndRecive("24", TempStr);
        }
        /// <summary>
        /// Send Command And Recive Response
        /// </summary>
        /// <param name="Cmd"></param>
        /// <param name="Pa"></param>
        /// <returns></returns>
        public static string SendAndRecive(string Cmd, string Pa = "")//"AA 00 24 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E EF 10 11 12 13 14 15 16 17 18 19 1A 1B"
        {
            string Dlink = "AA 00 " + Cmd + Pa;
            Dlink = Dlink.Replace(" ", "");
            while (Dlink.Length < 50)
            {
                Dlink += "0";
            }
            Dlink = Dlink.Substring(0, 50);
            byte[] Temp = HDStr.HexStr2ByteArrary(Dlink);
            int Sum = 0;
            for (int i = 0; i < Temp.Length; i++)
            {
                Sum += Temp[i];
                Sum %= 256;
            }
            Dlink += Sum.ToString("X2");
            SendHexString(Dlink);
            string RetStr = RecvHexString(26, 1000);
            return RetStr;
        }
        /// <summary>
        /// 释放临时设置的短路电流
        /// </summary>
        public static void Load_WorkMode_Transition()
        {
            SendAndRecive("5d", "02");
        }
        /// <summary>
        /// 定电流模式工作
        /// </summary>
        public static void Load_WorkMode_Fixed()
        {
            SendAndRecive("5d", "00");
        }
        /// <summary>
        /// SHORT SCALE 电流小，抖动效果明显，精度好。 电流大，精度低。模式是临时的，释放后模式切换到 Fixed
        /// </summary>
        public static void Load_WorkMode_Short()
        {
            SendAndRecive("5d", "01");
        }
        /// <summary>
        /// 短路MODE与正常模式切换时的电流值
        /// </summary>
        /// <param name="A_DbmA"></param>
        /// <param name="A_DbmS"></param>
        /// <param name="B_DbmA"></param>
        /// <param name="B_DbmS"></param>
        public static void Stran_Set(double A_DbmA, double A_DbmS, double B_DbmA, double B_DbmS)
        {
            // Currents are multiplied by 10 and written as 8 hex digits, and times are multiplied
            // by 10 and written as 4 hex digits, each truncated and then passed through
            // HexStr_Antitone. The parameter order is A current, A time, B current, B time, 24 hex
            // characters in all. For example, a time of 2.5 gives 25 and "0019".
            string A_CurrentStr = HDStr.HexStr_Antitone(((UInt32)(A_DbmA * 10)).ToString("X8"));
            string B_CurrentStr = HDStr.HexStr_Antitone(((UInt32)(B_DbmA * 10)).ToString("X8"));
            string A_TimeStr = HDStr.HexStr_Antitone(((UInt32)(A_DbmS * 10)).ToString("X4"));
            string B_TimeStr = HDStr.HexStr_Antitone(((UInt32)(B_DbmS * 10)).ToString("X4"));
            SendAndRecive("32", A_CurrentStr + A_TimeStr + B_CurrentStr + B_TimeStr);
        }
    }
}
