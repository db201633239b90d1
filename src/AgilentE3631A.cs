/*
 * Drives an E3631A-type bench supply over one shared static serial port by sending SCPI text lines
 * and reading back newline-terminated replies. Connect must run first: it configures and opens the
 * port and sends SYST:REM. Every later command goes through SendSCPICmd, which waits for the DSR
 * line before writing and then waits for the driver's output buffer to drain. The per-output
 * setters turn millivolt and milliamp arguments into APPL commands in volts, and the getters send
 * a MEAS query and read the answer with RecvSCPIData. Every failure shows a message box and
 * returns false or an empty string instead of throwing.
 */
using System;
using System.Globalization;
using System.Text;

namespace ValriZo
{
    public class AgilentE3631A
    {
        /// <summary>
        /// One port instance shared by all methods, so Connect, the senders and the reader all act
        /// on the same connection and must not be used from several threads at once.
        /// </summary>
        private static System.IO.Ports.SerialPort MySerial = new System.IO.Ports.SerialPort();

        public static string DevName = "";

        /// <summary>
        ///  建立PC与电源见面之间的串口连接初始化，上位机串口参数最终必须设为
        ///      9600波特、无奇偶校验、8位数据位、2位停止位数这样的特定参数
        /// </summary>
        /// <param name="SerialPortName"></param>
        /// <returns></returns>
        public static string Connect(string SerialPortName = "")
        {
            // Cleared first, so a failed or rejected connect leaves it empty.
            DevName = "";
            if (SerialPortName == "")
            {
                //避免用户没有填写串口名
                System.Windows.Forms.MessageBox.Show("请输入电源E3631A的串口号",
                    "Agilent E3631A", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                // An empty port name is rejected before the port is touched, and the empty return
                // value tells the caller that no connection was made.
                return "";
            }
            // Closing an open port first lets Connect be called again with a different port name,
            // because PortName cannot be changed while the port is open.
            try
            {
                //先将串口连接关闭
                if (MySerial.IsOpen == true)
                    MySerial.Close();

                //配置上位机与电源之间的连接关系初始化
                //      9600波特、无奇偶校验、8位数据位、2位停止位数这样的特定参数
                //【9600,N,8,2】

                MySerial.PortName = SerialPortName;
                MySerial.BaudRate = 9600;
                MySerial.DataBits = 8;
                MySerial.Parity = System.IO.Ports.Parity.None;
                MySerial.StopBits = System.IO.Ports.StopBits.Two;
                // RTS and DTR are raised so the handshake lines are active; SendSCPICmd later
                // depends on DSR being held by the instrument.
                MySerial.RtsEnable = true;
                MySerial.DtrEnable = true;
                MySerial.Open();

                // This is sent through SendSCPICmd, so if the instrument never raises DSR within
                // two seconds the command is not written, yet Connect still returns the port name.
                SendSCPICmd("SYST:REM");    //避免出现面板提示"RS-232 REM"的现象
                HDStr.DelayMs(100);
                // On success the caller gets back the same name it passed in; on failure it gets
                // an empty string.
                return SerialPortName;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("打开串口出错，出错信息如下：\n" + ex.Message,
                    "Agilent E3631A", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return "";
            }
        }

        public static void DisConnect()
        {
            DevName = "";
            if (MySerial.IsOpen == true)
                MySerial.Close();
        }


        /// <summary>
        /// 向E3631A写SCPI控制命令
        /// </summary>
        /// <param name="strCmd"></param>
        /// <returns></returns>
        public static bool SendSCPICmd(string strCmd)
        {
            bool Flag = false;
            try
            {
                if (MySerial.IsOpen == false)      //避免在没有建立上位机串口的情况下直接发送命令
                {
                    System.Windows.Forms.MessageBox.Show("请建立PC与电源之前的串口连接再发送命令",
                        "Agilent E3631A", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }

                // Each command goes out as ASCII followed by one line feed. For example "OUTP ON"
                // becomes 8 bytes ending in 0x0A.
                byte[] Buf = System.Text.Encoding.ASCII.GetBytes(strCmd + '\n');   //加"\n"表示把SCPI命令的字符串最后添加上换行符
                // Discarding unread input means stale bytes from an earlier query cannot be taken
                // as the reply to the next query read with RecvSCPIData.
                MySerial.DiscardInBuffer();      //初始自动清空所有PC端的串口buffer
                MySerial.DiscardOutBuffer();

                Flag = false;
                //循环检查电源是否可接收数据，最多等待2sec,避免使用死循环
                DateTime StartTime = DateTime.Now;

                // A busy wait with no sleep that polls DSR for at most 2000 ms. If DSR is never
                // seen, Flag stays false and nothing is written.
                while ((DateTime.Now - StartTime).TotalMilliseconds < 2000)   //等待最长不超过2秒时间
                {
                    if (MySerial.DsrHolding == true)
                    {
                        Flag = true;
                        break;
                    }
                }
                if (Flag == true)   //电源端I/O缓冲区为空，则开始发送命令
                {
                    // The whole line is handed to the driver in one call; the loop below only
                    // confirms that the driver has pushed it out.
                    MySerial.Write(Buf, 0, Buf.Length);  //发送整条命令到串口Buffer中
                    Flag = false;

                    //循环检查PC I/O缓冲区是否为空，最多等待2sec,避免使用死循环
                    StartTime = DateTime.Now;
                    // Returns true only when BytesToWrite reaches zero within 2000 ms of the
                    // write. A slow drain yields false even though the bytes may still be sent
                    // afterwards.
                    while ((DateTime.Now - StartTime).TotalMilliseconds < 2000)   //等待最长不超过2秒时间
                    {
                        if (MySerial.BytesToWrite == 0)  //串口I/O缓冲中的数据已发送完成
                        {
                            Flag = true;
                            break;
                        }
                    }
                }

                return Flag;
            }

            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("写数据到串口出错，出错信息如下：\n" + ex.Message,
                    "Agilent E3631A", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// 向E3631A写SCPI控制命令,不建议使用
        /// </summary>
        /// <param name="strCmd"></param>
        /// <returns></returns>
        public static bool SendSCPICmd0(string strCmd)
        {
            //增加【0】表示逐字符发送数据，如果电源的I/O缓冲已为空，则发送字符，否则延时等
            try
            {
                if (MySerial.IsOpen == false)      //避免在没有建立上位机串口的情况下直接发送命令
                {
                    System.Windows.Forms.MessageBox.Show("请建立PC与电源之前的串口连接再发送命令",
                        "Agilent E3631A", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
                MySerial.DiscardInBuffer();      //初始自动清空所有PC端的串口buffer
                MySerial.DiscardOutBuffer();

                byte[] Buf = System.Text.Encoding.ASCII.GetBytes(strCmd + '\n');   //加"\n"表示把SCPI命令的字符串最后添加上换行符
                for (int j = 0; j < Buf.Length; j++)
                {
                    //循环检查I/O缓冲区是否为空，最多只检查2000*1ms=2sec,避免使用死循环
                    for (int i = 0; i < 2000; i++)
                    {
                        if (MySerial.DsrHolding == true)
                        {
                            break;
                        }
                        HDStr.DelayMs(1);
                    }
                    if (MySerial.DsrHolding == true)   //电源端I/O缓冲区为空，则开始发送命令
                    {
                        MySerial.Write(Buf, j, 1);  //逐字节发送命令到串口Buffer中
                    }
                    else
                    {
                        // Returns at the first byte for which DSR is not held. Bytes already
                        // written stay sent, so the instrument may be left holding a partial line.
                        return false;
                    }
                }
                // Unlike SendSCPICmd, this does not wait for BytesToWrite to reach zero before
                // reporting success.
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("写数据到串口出错，出错信息如下：\n" + ex.Message,
                    "Agilent E3631A", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// 从E3631A读SCPI返回数据
        /// </summary>
        /// <returns></returns>
        public static string RecvSCPIData()
        {
            byte[] InBuffer = new byte[1024];
            int len = 0;
            string strdata;
            try
            {
                // The timeout applies to each ReadByte call, not to the whole reply.
                MySerial.ReadTimeout = 2000;
                for (int i = 0; i < 1024; i++)
                {
                    InBuffer[i] = (byte)MySerial.ReadByte();
                    len++;

                    // Stops at the line feed, which is kept in the buffer and counted in len.
                    if (InBuffer[i] == 0x0a)    //结尾数据一般为0x0D,0x0A
                    {
                        break;
                    }
                }
                // The last two bytes are dropped as CR LF. For example "+5.00000000E+00\r\n" is 17
                // bytes and leaves 15 characters. A reply of only "\n" gives len 1, so the count
                // is -1, GetString throws, and the catch returns "". If no line feed arrives
                // within 1024 bytes, the last two data bytes are cut off.
                strdata = System.Text.Encoding.ASCII.GetString(InBuffer, 0, len - 2);
                return strdata;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("从串口读数据出错，出错信息如下：\n" + ex.Message,
                    "Agilent E3631A", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return "";
            }
        }

        /**********************P6V***********************/
        /// <summary>
        /// 设置并打开P6V输出电压值及对应输出电流限制值在mV及mA单位
        /// </summary>
        /// <param name="VoltageInmV"></param>
        /// <param name="CurrentInmA"></param>
        /// <returns></returns>
        public static bool P6V_SetValue(int VoltageInmV, int CurrentInmA = 0)
        {
            string ScpiCmd;
            // A current of 0 means the current argument is left out entirely and only the voltage
            // is sent.
            if (CurrentInmA != 0)
            {
                // Only values above 5000 mA are clamped; zero and negative currents pass through
                // unchanged, and the voltage is not range-checked.
                CurrentInmA = CurrentInmA > 5000 ? 5000 : CurrentInmA;
                // Both values are sent in volts with three decimals. For example 3300 mV and 1500
                // mA give "APPL P6V, 3.300,1.500", with a decimal point in every culture.
                ScpiCmd = "APPL P6V, " + ((double)VoltageInmV / 1000).ToString("F3", CultureInfo.InvariantCulture) + "," + ((double)CurrentInmA / 1000).ToString("F3", CultureInfo.InvariantCulture);
            }
            else
            {
                ScpiCmd = "APPL P6V, " + ((double)VoltageInmV / 1000).ToString("F3", CultureInfo.InvariantCulture);
            }
            // Returns SendSCPICmd's result, which only reports that the line was written, not
            // whether the instrument accepted the values.
            bool ret = SendSCPICmd(ScpiCmd);
            return ret;
        }

        public static string P6V_Voltage_GetValue()
        {
            string ret = "";

            // Query and read form one round trip. If the send fails, no read is attempted and the
            // result is "".
            bool flag = SendSCPICmd("MEAS? P6V");

            if (flag == true)
            {
                // This call sits between sending the query and reading, so the reply is read only
                // after the query has been fully sent.
                HDStr.DelayMs(100);
                // Returns the raw reply text with the line ending removed; it is not parsed into a
                // number here.
                ret = RecvSCPIData();
            }
            return ret;
        }

        public static string P6V_Current_GetValue()
        {
            string ret = "";
            bool flag = SendSCPICmd("MEAS:CURR? P6V");
            if (flag == true)
            {
                HDStr.DelayMs(100);
                ret = RecvSCPIData();
            }
            return ret;
        }

        /// <summary>
        /// 设置P6V的LED面板的开关状态
        /// </summary>
        /// <param name="TrueOfFalse"></param>
        /// <returns></returns>
        public static bool P6V_SetOutPut(bool TrueOfFalse)
        {
            // ret starts true, so the if block always runs and the result is simply SendSCPICmd's
            // result.
            bool ret = true;
            if (ret == true)
            {
                // The OUTP command names no output, so the P6V, P25V and N25V versions send
                // identical text.
                if (TrueOfFalse == true)
                {
                    ret = SendSCPICmd("OUTP ON");
                }
                else
                {
                    ret = SendSCPICmd("OUTP OFF");
                }
            }
            return ret;
        }

        //P25v
        /// <summary>
        /// 设置并打开P25V输出电压值及对应输出电流限制值在mV及mA单位
        /// </summary>
        /// <param name="VoltageInmV"></param>
        /// <param name="CurrentInmA"></param>
        /// <returns></returns>
        public static bool P25V_SetValue(int VoltageInmV, int CurrentInmA = 0)
        {
            string ScpiCmd;
            if (CurrentInmA != 0)
            {
                // Clamped at 1000 mA, a lower limit than the 5000 mA used for P6V. For example
                // 1500 mA becomes 1000, giving ",1.000".
                CurrentInmA = CurrentInmA > 1000 ? 1000 : CurrentInmA;
                ScpiCmd = "APPL P25V, " + ((double)VoltageInmV / 1000).ToString("F3", CultureInfo.InvariantCulture) + "," + ((double)CurrentInmA / 1000).ToString("F3", CultureInfo.InvariantCulture);
            }
            else
            {
                // Without a current the line carries the voltage only. For example 12000 mV gives
                // "APPL P25V, 12.000".
                ScpiCmd = "APPL P25V, " + ((double)VoltageInmV / 1000).ToString("F3", CultureInfo.InvariantCulture);
            }
            bool ret = SendSCPICmd(ScpiCmd);
            return ret;
        }

        public static string P25V_Voltage_GetValue()
        {
            string ret = "";
            // Same query-then-read sequence as the P6V getter, so a failed send returns "" without
            // reading.
            bool flag = SendSCPICmd("MEAS? P25V");
            if (flag == true)
            {
                HDStr.DelayMs(100);
                ret = RecvSCPIData();
            }
            return ret;
        }

        public static string P25V_Current_GetValue()
        {
            string ret = "";
            // Current is queried with MEAS:CURR?, while the voltage getters use MEAS? alone.
            bool flag = SendSCPICmd("MEAS:CURR? P25V");
            if (flag == true)
            {
                HDStr.DelayMs(100);
                ret = RecvSCPIData();
            }
            return ret;
        }

        /// <summary>
        /// 设置P25V的LED面板的开关状态
        /// </summary>
        /// <param name="TrueOfFalse"></param>
        /// <returns></returns>
        public static bool P25V_SetOutPut(bool TrueOfFalse)
        {
            bool ret = true;
            if (ret == true)
            {
                if (TrueOfFalse == true)
                {
                    ret = SendSCPICmd("OUTP ON");
                }
                else
                {
                    ret = SendSCPICmd("OUTP OFF");
                }
            }
            return ret;
        }

        /***********************N25V**********************/
        /// <summary>
        /// 设置并打开N25V输出电压值及对应输出电流限制值在mV及mA单位
        /// </summary>
        /// <param name="VoltageInmV"></param>
        /// <param name="CurrentInmA"></param>
        /// <returns></returns>
        public static bool N25V_SetValue(int VoltageInmV, int CurrentInmA = 0)
        {
            string ScpiCmd;
            if (CurrentInmA != 0)
            {
                // Same 1000 mA clamp as P25V. The voltage is formatted with its sign, so -5000 mV
                // gives "-5.000".
                CurrentInmA = CurrentInmA > 1000 ? 1000 : CurrentInmA;
                ScpiCmd = "APPL N25V, " + ((double)VoltageInmV / 1000).ToString("F3", CultureInfo.InvariantCulture) + "," + ((double)CurrentInmA / 1000).ToString("F3", CultureInfo.InvariantCulture);
            }
            else
            {
                // Only the voltage is sent when the current is 0, so the output keeps whatever
                // current limit it already had.
                ScpiCmd = "APPL N25V, " + ((double)VoltageInmV / 1000).ToString("F3", CultureInfo.InvariantCulture);
            }
            bool ret = SendSCPICmd(ScpiCmd);
            return ret;
        }

        public static string N25V_Voltage_GetValue()
        {
            string ret = "";
            // Returns "" when the send fails; otherwise it returns RecvSCPIData's text, which is
            // also "" after a read error.
            bool flag = SendSCPICmd("MEAS? N25V");
            if (flag == true)
            {
                HDStr.DelayMs(100);
                ret = RecvSCPIData();
            }
            return ret;
        }

        public static string N25V_Current_GetValue()
        {
            string ret = "";
            // Each getter issues its own query, so reading voltage and then current takes two
            // separate round trips, and each send clears any unread input first.
            bool flag = SendSCPICmd("MEAS:CURR? N25V");
            if (flag == true)
            {
                HDStr.DelayMs(100);
                ret = RecvSCPIData();
            }
            return ret;
        }

        public static bool N25V_SetOutPut(bool TrueOfFalse)
        {
            // Identical to the P6V and P25V versions; the same OUTP line is sent whichever of the
            // three methods is called.
            bool ret = true;
            if (ret == true)
            {
                if (TrueOfFalse == true)
                {
                    ret = SendSCPICmd("OUTP ON");
                }
                else
                {
                    ret = SendSCPICmd("OUTP OFF");
                }
            }
            return ret;
        }
    }
}
