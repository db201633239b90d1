/*
 * Gives general-purpose binary serial I/O through one shared static port, with bytes carried in
 * hexadecimal strings in both directions. Connect must be called first. SendHexString and
 * RecvHexString then form a request and reply pair: the send clears both buffers, so the following
 * receive sees only bytes that arrive after the request. Every failure shows a message box and
 * returns false or an empty string, and no exceptions reach the caller.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Management;

namespace ValriZo
{
    public class HDSerialPort
    {
        /// <summary>
        /// The only port this class uses, so ConfigBaud and both transfer methods act on whatever
        /// Connect last opened.
        /// </summary>
        static SerialPort MySerial = new SerialPort();//声明使用SerialPort串口通信类

        /// <summary>
        /// 建立串口连接，默认：串口号，8bit数据位，无校验位，1停止位
        /// </summary>
        /// <param name="SerialPortName"></param>
        /// <param name="Baud"></param>
        /// <param name="DataBits"></param>
        /// <param name="sParity",>ODD for 奇校验; EVEN for 偶校验； 默认 N </param>
        /// <param name="iStopBit"></param>
        /// <returns></returns>
        public static bool Connect(string SerialPortName, int Baud, int DataBits, string sParity, int iStopBit)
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
        }

        /// <summary>
        /// 断开通信串口
        /// </summary>
        /// <returns></returns>
        public static bool DisConnect()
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
        }


        /// <summary>
        /// 配置串口波特率
        /// </summary>
        /// <param name="Baud"></param>
        public static void ConfigBaud( int Baud)
        {
            MySerial.BaudRate = Baud;
        }


        /// <summary>
        /// 通过串口发送HEX字符窜
        /// </summary>
        /// <param name="TxHexString"></param>
        /// <returns></returns>
        public static bool SendHexString(string TxHexString)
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
        }

        /// <summary>
        /// 接收串口数据，直到接收到设定字节数或者超时，返回出去的都是接收到字符的HEX字符串
        /// </summary>
        /// <param name="RxByteCnt"></param>
        /// <param name="TimeOutMs"></param>
        /// <returns></returns>
        public static string RecvHexString(int RxByteCnt, int TimeOutMs)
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
                        if (i == RxByteCnt) {return HDStr.ByteArrary2HexStr(bBuffer);}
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
        }
    }//end class HDSerialPort
}
