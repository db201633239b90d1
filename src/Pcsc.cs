using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ValriZo
{
    public class PCSC
    {
        #region C->C#函数声明
        //----------------------------------------
        [System.Runtime.InteropServices.DllImport("Winscard.dll")]
        private static extern int SCardEstablishContext(uint scope, int reserved1, int reserved2, out int pcscContext);

        [System.Runtime.InteropServices.DllImport("winscard.dll")]
        private static extern int SCardListReaders(int hContext, byte[] mszGroups, byte[] mszReaders, ref int pcchReaders);

        [System.Runtime.InteropServices.DllImport("winscard.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int SCardConnect(int hContext, string szReader, int dwShareMode, int dwPreferredProtocols, ref int phCard,
                            ref int pdwActiveProtocol);

        private struct SCARD_IO_REQUEST
        {
            public int dwProtocol;
            public int cbPciLength;
        }
        [System.Runtime.InteropServices.DllImport("winscard.dll")]
        private static extern int SCardTransmit(int hCard, ref SCARD_IO_REQUEST pioSendPci,
            Byte[] pbSendBuffer, int cbSendLength, ref SCARD_IO_REQUEST pioRecvPci,
            Byte[] pbRecvBuffer, ref int pcbRecvLength);

        [System.Runtime.InteropServices.DllImport("winscard.dll")]
        private static extern int SCardDisconnect(int hCard, int dwDisposition);

        [System.Runtime.InteropServices.DllImport("winscard.dll")]
        private static extern int SCardReleaseContext(int hContext);

        [System.Runtime.InteropServices.DllImport("winscard.dll")]
        private static extern int SCardBeginTransaction(int hCard);

        [System.Runtime.InteropServices.DllImport("winscard.dll")]
        private static extern int SCardEndTransaction(int hCard, int dwDisposition);

        [System.Runtime.InteropServices.DllImport("winscard.dll")]
        private static extern int SCardStatus(int hCard, char[] szReaderName,
                            ref int pcchReaderLen, out int pdwState,
                            out int pdwProtocol, Byte[] pbAtr, ref int pbcAtrLen);

        [System.Runtime.InteropServices.DllImport("WinScard.dll")]
        public static extern int SCardGetAttrib(int hCard, uint dwAttrId, byte[] bytRecvAttr, ref int nRecLen);
        #endregion
        //--------------------------------------------------
        private static  int pcscContext = 0;
        private static  int CurrentReaderHandle = 0;
        private static int CurrentReaderIdx = -1;
        private static string[] AllReaderNames = new string[0];           //记录所有的读卡器名
        private static string[] ActiveReaderNames = new string[0];        //记录工作的读卡器名
        private static int[] ActiveReaderHandles;         //记录工作的读卡器Handle
        private static int[] ActivepdwActiveProtocol;     //记录工作的读卡器pdwActiveProtocol
        private static int pdwActiveProtocol = 0;
        //--------------------------------------------------
        private static int DisplayLevel = 2;
        //--------------------------------------------------
        private static string FdtTime;
        public static string gData;
        public static string gState;
        #region 函数实现区
        /// <summary>
        /// 连接卡
        /// </summary>
        /// <param name="strObjReaderName">目标读卡器名字符串（部分匹配)</param>
        public static string  Connect(string strObjReaderName = "")
        {
            ActiveReaderNames = new string[0];
            ActiveReaderHandles = null;
            ActivepdwActiveProtocol = null;
            CurrentReaderIdx = -1;
            CurrentReaderHandle = 0;
            if (pcscContext != 0)
                SCardReleaseContext(pcscContext);
            SCardEstablishContext(0, 0, 0, out pcscContext);

            if (pcscContext != 0)
                AllReaderNames = SCardListReaders(pcscContext);

            if (AllReaderNames.Length > 0)
            {
                int ActiveReaderCnt = 0;
                string[] TempActiveReaderNames = new string[10];
                int[] TempActiveReaderHandles = new int[10];
                int[] TempActivepdwActiveProtocol = new int[10];
                for (int i = 0; i < AllReaderNames.Length; i++)
                {
                    string CardATR = ConnectCard(AllReaderNames[i]);

                    if (CardATR.Length > 0)
                    {
                        TempActiveReaderNames[ActiveReaderCnt] = AllReaderNames[i];
                        TempActiveReaderHandles[ActiveReaderCnt] = CurrentReaderHandle;
                        TempActivepdwActiveProtocol[ActiveReaderCnt] = pdwActiveProtocol;
                        ActiveReaderCnt ++;
                    }
                }
                if(ActiveReaderCnt > 0)
                {
                    ActiveReaderNames = new string[ActiveReaderCnt];
                    ActiveReaderHandles = new int[ActiveReaderCnt];
                    ActivepdwActiveProtocol = new int[ActiveReaderCnt];
                    for (int i = 0; i < ActiveReaderCnt; i++)
                    {
                        ActiveReaderNames[i] = TempActiveReaderNames[i];
                        ActiveReaderHandles[i] = TempActiveReaderHandles[i];
                        ActivepdwActiveProtocol[i] = TempActivepdwActiveProtocol[i];
                    }
                    if (strObjReaderName == "")
                    {
                        CurrentReaderIdx = 0;
                        CurrentReaderHandle = ActiveReaderHandles[0];
                    }
                    else
                    {
                        for (int i = 0; i < ActiveReaderCnt; i++)
                        {
                            if (ActiveReaderNames[i].Contains(strObjReaderName))
                            {
                                CurrentReaderIdx = i;
                                CurrentReaderHandle = ActiveReaderHandles[i];
                                break;
                            }
                        }
                    }
                }
            }

            if (ActiveReaderNames.Length > 0)
            {
                if (DisplayLevel > 0)
                {
                    for (int i = 0; i < ActiveReaderNames.Length; i++)
                    {
                        Log.printLine("PCSC" + i.ToString() + " = " + ActiveReaderNames[i], "red");
                    }
                    Log.printLine("-----------------------------------------------------------", "red");
                }
            }
            else
            {
                if (DisplayLevel > 0)
                    Log.printLine("Find 0 active PCSC Reader on this PC.", "red");
            }

            if (CurrentReaderIdx < 0)
                return "";
            else
                return ActiveReaderNames[CurrentReaderIdx];
        }

        public static string scl(string strAPDU, string ObjIState = "None", string strPause = "None")
        {
            gData = "";
            gState = "";
            string AllResult = "";
            if (CurrentReaderIdx >= 0)
                AllResult = Transmit(strAPDU);
            if (AllResult.Length >= 4)
            {
                gData = AllResult.Substring(0, AllResult.Length - 4);
                gState = AllResult.Substring(AllResult.Length - 4);
            }
            if (DisplayLevel > 0)
            {
                string ShowColor = "Black";
                if (ObjIState == "None")
                {
                    if ((gState != "9000") && (gState.Length == 4) && (gState.Substring(0, 2) != "61"))
                        ShowColor = "blue";
                }
                else
                {
                    if (gState != ObjIState)
                    {
                        ShowColor = "red";
                    }
                    else
                    {
                        ShowColor = "green";
                    }
                }
                if( (gData == "") && (gState == "") )
                {
                    ShowColor = "red";
                }
                Log.printLine("ISend:  " + strAPDU, ShowColor);
                Log.printLine("IData:  " + gData + " : " + gState, ShowColor);
                Log.printLine("Spent Time: " + FdtTime + "us", ShowColor);
                if (ObjIState != "None")
                {
                    Log.printLine("ObjState=" + ObjIState + "  CurState=" + gState, ShowColor);
                    if ((gState != ObjIState) && (strPause != "None"))
                    {
                        Log.printLine("比较失败，点击【继续】按键以继续操作...", ShowColor);
                        Log.pause();
                    }
                }
            }

            return gData;
        }
        /// <summary>
        /// 获取执行时间
        /// </summary>
        public static string GetFdtTime()
        {
            return FdtTime;
        }
        /// <summary>
        /// 插卡，调用SCardConnect向卡发出SELECT命令
        /// 返回卡片应答的ATR串
        /// </summary>
        public static string insert()
        {
            string CardATR = "";
            if ( ActiveReaderNames.Length == 0)
            {
                Connect("");  //如果没有做连接动作则自动执行一次初始化操作
            }
            if (ActiveReaderNames.Length > 0)
            {
                CardATR = ConnectCard(ActiveReaderNames[CurrentReaderIdx]);

                if (DisplayLevel > 0)
                {
                    Log.printLine("Reader = " + ActiveReaderNames[CurrentReaderIdx], "gray");
                    Log.printLine("insert", "Black");
                    Log.printLine("ATR = " + CardATR, "Black");
                    Log.printLine("", "None");
                }
            }
            return CardATR;
        }
        /// <summary>
        /// 拔卡
        /// </summary>
        public static void eject()
        {
            DisConnectCard();
            if (DisplayLevel > 0)
            {
                Log.printLine("", "None");
                Log.printLine("eject", "Black");
            }
        }
        /// <summary>
        /// 设置函数显示级别
        /// </summary>
        /// <param name="dspLevel">0: 不显示任何对话框和提示框
        ///                     2：只显示红色的校对不成功的2级日志
        ///                     5: 显示全部的5级日志信息
        /// </param>
        public static void SetDisplayLevel(int dspLevel)
        {
            DisplayLevel = dspLevel;
        }
        /// <summary>
        /// 获取所有工作的读卡器名
        /// </summary>
        public static string[] GetReaderNames()
        {
            int ReaderCnt = 0;
            for (int i = 0; i < ActiveReaderNames.Length; i ++)
            {
                if (ActiveReaderNames[i] != "")
                    ReaderCnt ++;
            }
            string[] RetReaderNames = new string[ReaderCnt];
            for (int i = 0; i < ReaderCnt; i++)
            {
                RetReaderNames[i] = ActiveReaderNames[i];
            }
            return RetReaderNames;
        }
        /// <summary>
        /// 切换到指定的读卡器
        /// </summary>
        /// <param name="idx">读卡器的序号，从0开始</param>
        public static void SwitchReader(int idx)
        {
            if(ActiveReaderNames.Length > idx)
            {
                CurrentReaderIdx = idx;
                CurrentReaderHandle = ActiveReaderHandles[idx];
                pdwActiveProtocol = ActivepdwActiveProtocol[idx];
            }
            else
            {
                if(DisplayLevel > 0)
                {
                    Log.printLine("Can not switch to PCSC" + idx.ToString() + ".", "red");
                }
            }
        }
        /// <summary>
        /// 发送命令并接收响应
        /// </summary>
        static string Transmit(string strAPDU)
        {
            Byte[] RecvByteArr = new Byte[512];
            int RecvByteArrLen = 512;
            Byte[] SendByteArr = HDStr.HexStr2ByteArrary(strAPDU);
            SCARD_IO_REQUEST pioSendPci;
            pioSendPci.cbPciLength = 8;
            pioSendPci.dwProtocol = pdwActiveProtocol;
            SCARD_IO_REQUEST pioRecvPci;
            pioRecvPci.cbPciLength = 8;
            pioRecvPci.dwProtocol = pdwActiveProtocol;
            DateTime dt0 = DateTime.Now;
            int RetVal = SCardTransmit(CurrentReaderHandle, ref pioSendPci, SendByteArr, SendByteArr.Length, ref pioRecvPci, RecvByteArr, ref RecvByteArrLen);
            DateTime dt2 = DateTime.Now;
            FdtTime = ((int)((dt2 - dt0).TotalMilliseconds*1000)).ToString();
            if (RetVal != 0)
                return "";
            else
            {
                string RetHxStr = HDStr.ByteArrary2HexStr(RecvByteArr, RecvByteArrLen);
                return RetHxStr;
            }
        }
        //----------------------------------------
        /// <summary>
        /// 哪个读卡器有卡就进行连接
        /// </summary>
        /// <param name="strReaderName">读卡器名字</param>
        static string ConnectCard(string strReaderName)
        {
            const int SCARD_SHARE_SHARED = 2;
            const int SCARD_PROTOCOL_T0 = 1;
            const int SCARD_PROTOCOL_T1 = 2;
            const System.UInt32 SCARD_ATTR_ATR_STRING = 0x00090303;
            int RetVal = 0;
            int dwPreferrPcol = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1;
            RetVal = SCardConnect(pcscContext, strReaderName, SCARD_SHARE_SHARED, dwPreferrPcol,
                                    ref CurrentReaderHandle, ref pdwActiveProtocol);
            if (RetVal != 0)
                return "";
            int RecvLen = 255;
            Byte[] pbRecv = new Byte[1024];
            RetVal = SCardGetAttrib(CurrentReaderHandle, SCARD_ATTR_ATR_STRING, pbRecv, ref RecvLen);
            if (RetVal != 0)
                return "";
            string CardATR = HDStr.ByteArrary2HexStr(pbRecv, RecvLen);
            return CardATR;
        }
        /// <summary>
        /// 断开连接
        /// </summary>
        static void DisConnectCard()
        {
            const int SCARD_UNPOWER_CARD = 2;
            SCardDisconnect(CurrentReaderHandle, SCARD_UNPOWER_CARD);
        }
        /// <summary>
        /// 列出所有的读卡器名
        /// </summary>
        static string[] SCardListReaders(int hContext)
        {
            List<string> readerList = new List<string>();
            int pcchReaders = 0;
            int ret = SCardListReaders(hContext, null, null, ref pcchReaders);
            if (ret == 0)
            {
                Byte[] ReadersList = new Byte[pcchReaders];
                ret = SCardListReaders(hContext, null, ReadersList, ref pcchReaders);
                if (ret == 0)
                {
                    System.Text.ASCIIEncoding asc = new System.Text.ASCIIEncoding();
                    string allReadersScrStr = asc.GetString(ReadersList);
                    int findPosition = 0;
                    char terminator = '\0'; // Get multiple string terminator
                    int cchReaders = pcchReaders;
                    while (allReadersScrStr[0] != terminator)
                    {
                        findPosition = allReadersScrStr.IndexOf(terminator);
                        string sthis = allReadersScrStr.Substring(0, findPosition);
                        readerList.Add(sthis);
                        cchReaders -= (sthis.Length + 1);
                        allReadersScrStr = allReadersScrStr.Substring(findPosition + 1, cchReaders);
                    }
                }
            }
            string[] RetList = new string[readerList.Count];
            for (int i = 0; i < readerList.Count; i++)
            {
                RetList[i] = readerList[i];
            }
            return RetList;
        }
        #endregion
    }
}
