/*
 * Controls a two-output bench power supply over one shared static serial port by sending
 * newline-terminated SCPI text. Connect must succeed before any other call, because both send
 * methods refuse to write on a closed port. Connect opens the port and puts the instrument in
 * remote mode. The P8V and P20V methods turn millivolt and milliamp arguments into APPL commands,
 * each sent after an INST command that picks an output. RecvSCPIData reads one reply line after a
 * query. Errors are shown in a message box and reported as false or an empty string.
 */
using System;
using System.Globalization;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;

namespace ValriZo
{
    public class AgilentE3646A
    {
        /// <summary>
        /// The one port is shared by every method in this class, so a call to Connect reconfigures
        /// it for all later sends and reads.
        /// </summary>
        static SerialPort MySerial = new SerialPort();//声明使用SerialPort串口通信类
        public static string DevName = "";
        /// <summary>
        /// An empty port name only shows a message box. Otherwise an open port is closed first so
        /// its settings can be changed, and the port is reopened at 9600 baud, 8 data bits, no
        /// parity and 2 stop bits. RTS and DTR are raised so the send methods can wait on DSR.
        /// After opening, SYST:REM is sent and the method waits 100 ms. Every path, including a
        /// failed open, returns an empty string, so callers cannot learn the result from the return
        /// value.
        /// </summary>
        public static string Connect(string SerialPortName = "")
        {
            DevName = "";
            if (SerialPortName == "")
            {
                MessageBox.Show("请输入电源E3646A的串口号", "Agilent E3646A",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
            try
            {
                if (MySerial.IsOpen)
                {
                    MySerial.Close();
                }
                MySerial.PortName = SerialPortName;
                MySerial.BaudRate = 9600;
                MySerial.DataBits = 8;
                MySerial.Parity = Parity.None;
                MySerial.StopBits = StopBits.Two;
                MySerial.RtsEnable = true;
                MySerial.DtrEnable = true;
                MySerial.Open();
                SendSCPICmd("SYST:REM");
                HDStr.DelayMs(100);
                return "";
            }
            catch (Exception ex)
            {
                MessageBox.Show("打开串口出错，出错信息如下：\n" + ex.Message, "Agilent E3646A",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }

        /// <summary>
        /// 断开与E3646A之间的通讯 
        /// </summary>
        public static void DisConnect()
        {
            DevName = "";
            if (MySerial.IsOpen)
            {
                MySerial.Close();
            }
        }
        /// <summary>
        /// 发送SCPI命令，以新行（\n为结束符）
        /// </summary>
        /// <param name="strCmd"></param>
        /// <returns></returns>
        public static bool SendSCPICmd(string strCmd)
        {
            try
            {
                if (!MySerial.IsOpen)
                {
                    MessageBox.Show("请建立PC与电源之前的串口连接再发送命令", "Agilent E3646A",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                Byte[] TempBytes = System.Text.Encoding.ASCII.GetBytes(strCmd + "\n");
                MySerial.DiscardInBuffer();
                MySerial.DiscardOutBuffer();
                DateTime T1 = DateTime.Now;
                bool bOk = false;
                while ((DateTime.Now - T1).TotalMilliseconds < 2000)
                {
                    if (MySerial.DsrHolding)
                    {
                        bOk = true; break;
                    }
                }
                if (bOk)
                {
                    MySerial.Write(TempBytes, 0, TempBytes.Length);
                    bOk = false;
                    T1 = DateTime.Now;
                    while ((DateTime.Now - T1).TotalMilliseconds < 2000)
                    {
                        if (MySerial.BytesToWrite == 0)//发送完成
                        {
                            bOk = true; break;
                        }
                    }
                }
                return bOk;
            }
            catch (Exception ex)
            {
                MessageBox.Show("写数据到串口出错，出错信息如下：\n" + ex.Message, "Agilent E3646A",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        /// <summary>
        /// 发送SCPI命令，以新行（\n为结束符），逐字节发送
        /// </summary>
        /// <param name="strCmd"></param>
        /// <returns></returns>
        public static bool SendSCPICmd0(string strCmd)
        {
            try
            {
                if (!MySerial.IsOpen)
                {
                    MessageBox.Show("请建立PC与电源之前的串口连接再发送命令", "Agilent E3646A",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                MySerial.DiscardInBuffer();
                MySerial.DiscardOutBuffer();

                Byte[] TempBytes = System.Text.Encoding.ASCII.GetBytes(strCmd + "\n");
                for (int i = 0; i < TempBytes.Length; i++)
                {
                    for (int j = 0; j < 2000; j++)//发送的超时时间为2s
                    {
                        if (MySerial.DsrHolding)
                        {
                            break;//检验可以发送数据，否则延时1ms以后再检验
                        }
                        HDStr.DelayMs(1);
                    }
                    if (MySerial.DsrHolding)
                    {
                        MySerial.Write(TempBytes, i, 1);//1字符1字符分解发送
                    }
                    else//发送超时
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("写数据到串口出错，出错信息如下：\n" + ex.Message, "Agilent E3646A",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// 接收SCPI命令操作的结果 
        /// </summary>
        /// <returns></returns>
        public static string RecvSCPIData()
        {
            const int BufferSize = 1024;
            Byte[] TempBytes = new Byte[BufferSize];
            int Num = 0;
            try
            {
                int i;
                MySerial.ReadTimeout = 2000;
                for (i = 0; i < BufferSize; i++)//自己写while(1)函数时，一定要跳出来，设置最长值以跳出来
                {
                    TempBytes[i] = (byte)(MySerial.ReadByte());//此函数从输入缓冲区读取一个同步的字节，它会阻塞，必须检验从回以后再运行到这句
                    Num++;
                    if (TempBytes[i] == '\n')
                    {
                        break;
                    }
                }
                string strRet = System.Text.Encoding.ASCII.GetString(TempBytes, 0, Num - 2);//这句执行到i=1024时The operation has timed out.
                return strRet;
            }
            catch (Exception ex)
            {
                MessageBox.Show("从串口读数据出错，出错信息如下：\n" + ex.Message, "Agilent E3646A",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }
        /// <summary>
        /// E3646A的P8V为正电源
        /// </summary>
        /// <param name="VoltageInmV"></param>
        /// <param name="CurrentInmA"></param>
        /// <returns></returns>
        public static bool P8V_SetValue(int VoltageInmV, int CurrentInmA = 0)//0表示不设置电流，默认电流输出5A
        {
            string SCPICmd_P8V;

            if (CurrentInmA != 0)
            {
                CurrentInmA = CurrentInmA > 5000 ? 5000 : CurrentInmA;
                SCPICmd_P8V = "APPL " + (VoltageInmV / 1000.0).ToString("F3", CultureInfo.InvariantCulture) + "," + (CurrentInmA / 1000.0).ToString("F3", CultureInfo.InvariantCulture);
            }
            else
            {
                SCPICmd_P8V = "APPL " + (VoltageInmV / 1000.0).ToString("F3", CultureInfo.InvariantCulture);
            }

            bool bOk = SendSCPICmd("INST OUT1");
            if (bOk)
            {
                bOk = SendSCPICmd(SCPICmd_P8V);
            }
            return bOk;
        }
        /// <summary>
        /// Sends only OUTP ON or OUTP OFF, with no INST command. The strings are the same as in
        /// P20V_SetOutPut, so the result depends on the instrument's state, not on which of the two
        /// methods is called.
        /// </summary>
        public static bool P8V_SetOutPut(bool TrueOfFalse)
        {
            bool bOk = true;
            if (bOk)
            {
                if (TrueOfFalse)
                {
                    bOk = SendSCPICmd("OUTP ON");
                }
                else
                {
                    bOk = SendSCPICmd("OUTP OFF");
                }
            }
            return bOk;
        }
        /// <summary>
        /// Agilent E3646A的P20V为负电源
        /// </summary>
        /// <param name="VoltageInmV"></param>
        /// <param name="CurrentInmA"></param>
        /// <returns></returns>
        public static bool P20V_SetValue(int VoltageInmV, int CurrentInmA = 0)
        {
            string SCPICmd_P20V;
            if (CurrentInmA != 0)
            {
                CurrentInmA = CurrentInmA > 1000 ? 1000 : CurrentInmA;
                SCPICmd_P20V = "APPL " + (VoltageInmV / 1000.0).ToString("F3", CultureInfo.InvariantCulture) + "," + (CurrentInmA / 1000.0).ToString("F3", CultureInfo.InvariantCulture);
            }
            else
            {
                SCPICmd_P20V = "APPL " + (VoltageInmV / 1000.0).ToString("F3", CultureInfo.InvariantCulture);
            }
            bool bOk = SendSCPICmd("INST OUT2");
            if (bOk)
            {
                bOk = SendSCPICmd(SCPICmd_P20V);
            }
            return bOk;
        }
        public static bool P20V_SetOutPut(bool TrueOfFalse)
        {
            bool bOk = true;

            if (TrueOfFalse)
            {
                bOk = SendSCPICmd("OUTP ON");
            }
            else
            {
                bOk = SendSCPICmd("OUTP OFF");
            }
            return bOk;
        }
    }
}
