using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace ValriZo
{
    /// <summary>
    /// One TCP connection per exchange: connect, write once, read once, close.
    /// </summary>
    public class TCPIP
    {
        /// <summary>
        /// PC与MCU的通信，通过文本显示Byte[]数组
        /// </summary>
        /// <param name="strIPAddr"></param>
        /// <param name="iPort"></param>
        /// <param name="AsciiStr_Send"></param>
        /// <returns></returns>
        public static string EncPc_ExAsciiData(string strIPAddr, int iPort, string AsciiStr_Send)//多字节数据交换 ASCii显示
        {
            Byte[] HexData = System.Text.Encoding.Default.GetBytes(AsciiStr_Send);
            string HexStr_Send = HDStr.ByteArrary2HexStr(HexData);
            string HexStr_Recv = EncPc_ExHexData(strIPAddr, iPort, HexStr_Send);
            if (!Regex.IsMatch(HexStr_Recv, "^([0-9A-F]{2})*$"))//返回的是错误信息
                return HexStr_Recv;
            Byte[] AsciiData = HDStr.HexStr2ByteArrary(HexStr_Recv);
            string AsciiStr_Recv = System.Text.Encoding.Default.GetString(AsciiData);
            return AsciiStr_Recv;
        }

        /// <summary>
        /// PC与MCU的通信，通过HEX的insert显示Byte[]数组
        /// </summary>
        /// <param name="strIPAddr"></param>
        /// <param name="iPort"></param>
        /// <param name="HexStr_Send"></param>
        /// <returns></returns>
        public static string EncPc_ExHexData(string strIPAddr, int iPort, string HexStr_Send)//多字节数据交换
        {
            HexStr_Send = HexStr_Send.Replace(" ", "").Replace(",", "").Replace("\t", "");//支持带 , 和 " "，以及回车的HexStr_Send，支持Asii数据发送
            HexStr_Send = (HexStr_Send.Length / 2).ToString("X4") + HexStr_Send;//高4字节为发送数据的字节数
            string RetHexStr = Tcp_SencAndRecvMsg(strIPAddr, iPort, HexStr_Send);
            // A successful reply has its first 4 hex characters (the count) removed. A reply of 4
            // characters or fewer, or one that is not hex, such as an exception message, is
            // returned as is.
            if (RetHexStr.Length > 4 && Regex.IsMatch(RetHexStr, "^([0-9A-F]{2})+$"))
            {
                return RetHexStr.Substring(4);//返回的结果的开头4字节为字节数
            }
            else//返回的是错误信息
            {
                return RetHexStr;
            }
        }

        /// <summary>
        /// Returns received bytes as hex, or the exception text on any failure, so callers can get
        /// non-hex text back.
        /// </summary>
        public static string Tcp_SencAndRecvMsg(string strIPAddr, int iPort, string HexStr_Send)//单字节数据交换
        {
            TcpClient TcpClientSend = null;
            try
            {
                TcpClientSend = new TcpClient(strIPAddr, iPort);
                NetworkStream TcpStream = TcpClientSend.GetStream();//（本机和远端是整个网络）网络流，就可以象正常的IO流操作那样操作了
                // The read waits at most 5 s before throwing, and that timeout ends up as the
                // returned message.
                TcpStream.ReadTimeout = 5000;
                Byte[] HexData = HDStr.HexStr2ByteArrary(HexStr_Send);
                TcpStream.Write(HexData, 0, HexData.Length);

                Byte[] HexBuf = new Byte[2048];
                string HexStr_Recv = "";

                // A single Read returns only what has arrived so far, up to 2048 bytes. A reply
                // split across packets is not reassembled.
                int ReadNum = TcpStream.Read(HexBuf, 0, HexBuf.Length);//当没有待读数据时，这个方法会等待到5S，超时后抛出异常
                if (ReadNum > 0)
                {
                    HexStr_Recv = HDStr.ByteArrary2HexStr(HexBuf, ReadNum);
                }
                TcpStream.Close();
                TcpClientSend.Close();
                return HexStr_Recv;
            }
            catch (Exception ex)//1）对方主动断（关闭软件等）：程序会异常，进入到这个模块，
            //2)对方服务器软件关闭，本地不主动关闭，程序会异常，检测到关闭的时候就需要进行权限关闭了           
            {
                if (TcpClientSend != null)
                    TcpClientSend.Close();
                return ex.Message;
            }
        }

    }//end class TCPIP
}
