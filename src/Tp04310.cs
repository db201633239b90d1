using System;
using System.Globalization;
using System.Text;
using System.IO.Ports;

namespace ValriZo
{
    public class TP04310
    {
        #region  函数实现区
        //----------------------------------------
        static SerialPort MySerial = new SerialPort();
        public static string DevName = "";
        //----------------------------------------
        public static string Connect(string SerialPortName = "")
        {
            DevName = "";
            if (SerialPortName == "")
            {
                System.Windows.Forms.MessageBox.Show("请输入TP04310的串口号", "Temptronic TP04310",
                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return "";
            }
            try
            {
                if (MySerial.IsOpen)
                    MySerial.Close();

                MySerial.PortName = SerialPortName;
                MySerial.BaudRate = 9600;
                MySerial.DataBits = 8;
                MySerial.Parity = System.IO.Ports.Parity.None;
                MySerial.StopBits = System.IO.Ports.StopBits.One;
                MySerial.Open();
                SendSCPICmd("SETN 10");
                HDStr.DelayMs(100);
                SendSCPICmd("setp 25.0");
                HDStr.DelayMs(100);
                return "";
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("打开串口出错，出错信息如下：\n" + ex.Message, "Temptronic TP04310",
                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return "";
            }
        }
        //----------------------------------------
        public static void DisConnect()
        {
            DevName = "";
            if (MySerial.IsOpen)
                MySerial.Close();
        }
        //----------------------------------------
        public static bool SendSCPICmd(string strCmd)
        {
            try
            {
                if(MySerial.IsOpen == false)
                {
                    System.Windows.Forms.MessageBox.Show("请建立PC与温控设备的串口连接后再发送命令", "Temptronic TP04310",
                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
                Byte[] SendBytes = System.Text.Encoding.ASCII.GetBytes(strCmd + '\n');
                MySerial.DiscardInBuffer();
                MySerial.DiscardOutBuffer();
                MySerial.Write(SendBytes, 0, SendBytes.Length);
                bool RetValue = false;
                DateTime StartTime = DateTime.Now;
                while ((DateTime.Now - StartTime).TotalMilliseconds < 2000)
                {
                    if (MySerial.BytesToWrite == 0)
                    {
                        RetValue = true;
                        break;
                    }
                }
                return RetValue;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("写数据到串口出错，出错信息如下：\n" + ex.Message, "Temptronic TP04310",
                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
        }
        //----------------------------------------
        public static string RecvSCPIData()
        {
            byte[] ReceBytes = new byte[1024];
            int StrCntInBuf = 0;
            try
            {
                MySerial.ReadTimeout = 2000;
                for (int i = 0; i < 1024; i++)
                {
                    ReceBytes[i] = (Byte)MySerial.ReadByte();
                    StrCntInBuf ++;
                    if (ReceBytes[i] == '\x0a')
                        break;
                }
                string RetValue = System.Text.Encoding.ASCII.GetString(ReceBytes, 0, StrCntInBuf - 2);
                return RetValue;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("从串口读数据出错，出错信息如下：\n" + ex.Message, "Temptronic TP04310",
                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return "";
            }
        }
        //----------------------------------------
        /// <summary>
        /// 设置温度
        /// </summary>
        public static void SetTemperture(float Temperture)
        {
            SendSCPICmd("SETP " + Temperture.ToString("F1", CultureInfo.InvariantCulture));
        }
        //---------------------------------------
        /// <summary>
        /// 读取温度
        /// </summary>
        public static float ReadTemperture()
        {
            bool RetValue = SendSCPICmd("TEMP?");
            if(RetValue)
            {
                HDStr.DelayMs(100);
                float Temper;
                string AnsTemp = RecvSCPIData();
                if(float.TryParse(AnsTemp, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Temper))
                {
                    return Temper;
                }
            }
            return 1234;
        }
        #endregion
    }
}
