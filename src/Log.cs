/*
 * Sends log text and control commands to a separate viewer process, found by its window title, as
 * WM_COPYDATA messages whose text begins with a two-character command code. Each public method
 * builds such a string and passes it to SendMsg2LogForm, which finds the window, works out a state
 * from it and returns that state string. The state and the current text colour sit in static
 * fields shared by all calls. Once the state is EXIT, every send returns at once until
 * LogFrame_Start resets it or LogForm_GetState finds the window again.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace ValriZo
{
    public class Log
    {
        const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Layout passed as WM_COPYDATA's lParam; lpData is marshalled as a null-terminated ANSI
        /// string.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string lpData;
        }

        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);

        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        private static extern int FindWindowEx(int hwndParent, int hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Two-digit colour code reused by print calls that pass no colour, so a colour stays in
        /// effect until another is given.
        /// </summary>
        static string strLogColor = "00";
        /// <summary>
        /// Set only by SendMsg2LogForm, LogFrame_Start and LogForm_GetState, and returned by most
        /// public methods.
        /// </summary>
        static string strLogFrameState = "INI";//"INI","OK","PAUSE","EXIT"

        public static string clear()
        {
            string strState= SendMsg2LogForm("10");
            return strState;
        }

        public static string SetFontSize(int size)
        {
            // Size goes as two hex digits, so 12 gives "500C".
            string strState = SendMsg2LogForm("50"+size.ToString("X2"));
            return strState;
        }

        public static string WriteFile(string FileName, string strLog)
        {
            string strState = "OK";
            if (strLog.Length > 0)
            {
                // The two-hex-digit name length lets the receiver split name from text: "a.txt"
                // with "hi" gives "2005a.txthi". An empty text sends nothing and returns "OK".
                strLog = "20" + FileName.Length.ToString("X2") + FileName + strLog;
                strState = SendMsg2LogForm(strLog);
            }
            return strState ;
        }

        public static string WriteFileLine(string FileName, string strLog)
        {
            string strState = WriteFile(FileName, strLog + "\r\n");
            return strState;
        }

        public static string print(string strLog,string TextColor="None")
        {
            string strState = "OK";
            if (strLog.Length > 0)
            {
                // A recognised name sets the colour; any other name resets it to "00". "None"
                // keeps the previous colour.
                if (TextColor != "None")
                {
                    strLogColor = "00";
                    TextColor = TextColor.ToUpper();
                    if (TextColor == "RED")
                        strLogColor = "01";
                    if (TextColor == "ORANGE")
                        strLogColor = "02";
                    if (TextColor == "YELLOW")
                        strLogColor = "03";
                    if (TextColor == "GREEN")
                        strLogColor = "04";
                    if (TextColor == "CYAN")
                        strLogColor = "05";
                    if (TextColor == "BLUE")
                        strLogColor = "06";
                    if (TextColor == "PURPLE")
                        strLogColor = "07";
                    if (TextColor == "GRAY")
                        strLogColor = "08";
                }
                // For example, print("x", "red") sends "0001x", and a later print("y") sends
                // "0001y".
                strLog = "00" + strLogColor + strLog;
                strState = SendMsg2LogForm(strLog);
            }
            return strState;
        }

        public static string printLine(string strLog="", string TextColor = "None")
        {
            string strState = print(strLog + "\r\n", TextColor);
            return strState;
        }

        public static string pause()
        {
            string strState = SendMsg2LogForm("30");
            return strState;
        }

        public static string LogFrame_Start()
        {
            int hwnd = FindWindow(null, "DisplayLogOfSmartCard");
            if (hwnd == 0)
            {
                Process.Start(Application.StartupPath + @"\Driver\DisplayLog.exe");

                // Polls every 100 ms for at most about two seconds; if the window never appears
                // the "40" send below still runs, waits on it as long again, and gives EXIT.
                for (int i = 0; i < 20; i++)//最长等待2秒,窗口出现时，返回
                {
                    hwnd = FindWindow(null, "DisplayLogOfSmartCard");
                    if (hwnd == 0)
                        Thread.Sleep(100);
                    else
                        break;
                }
            }
            // Reset from a possible EXIT so the send below waits for the window instead of
            // returning at once.
            strLogFrameState = "INI";
            strLogFrameState = SendMsg2LogForm("40");
            return strLogFrameState;
        }

        static string SendMsg2LogForm(string strLog)
        {
            bool flagSent = false;
            int waitCount = 0;
            // Loops until the message is sent or the state becomes EXIT. A paused print or file
            // write keeps looping here in 100 ms steps until the viewer resumes or closes.
            while (!flagSent && strLogFrameState != "EXIT")
            {
                int hwnd = FindWindow(null, "DisplayLogOfSmartCard");
                if (hwnd == 0)
                {
                    // While still INI a missing window is looked for again every 100 ms for at
                    // most about two seconds, so a send before the viewer first appears waits for
                    // it; after that the state is EXIT.
                    if (strLogFrameState == "OK" || strLogFrameState == "PAUSE" || ++waitCount > 20)
                        strLogFrameState = "EXIT";
                    else
                        Thread.Sleep(100);
                }
                else
                {
                    // A child window captioned "暂停" means the viewer is running (OK); without it
                    // the state is PAUSE.
                    int hwndPause = FindWindowEx(hwnd, 0, null, "暂停");
                    if (hwndPause == 0)
                        strLogFrameState = "PAUSE";
                    else
                        strLogFrameState = "OK";
                }

                if (strLogFrameState == "OK" || strLogFrameState == "PAUSE")
                {
                    // The first two characters choose the handling: "00" and "20" wait out a
                    // pause, while "10", "30", "40" and "50" go through even when paused.
                    string strCode = strLog.Substring(0, 2);
                    COPYDATASTRUCT copydatastruct;

                    if (strCode == "00" || strCode == "20")//print
                    {
                        if (strLogFrameState == "PAUSE")
                            Thread.Sleep(100);
                        else
                        {
                            copydatastruct.dwData = (IntPtr)100;
                            copydatastruct.lpData = strLog;
                            // Byte count in the system ANSI code page plus one for the terminating
                            // null that the LPStr marshalling appends.
                            copydatastruct.cbData = Encoding.Default.GetBytes(strLog).Length + 1;
                            SendMessage(hwnd, WM_COPYDATA, 0, ref copydatastruct);
                            flagSent = true;
                        }
                    }
                    if (strCode == "10" || strCode == "30" || strCode == "40" || strCode == "50")//clear,暂停,showBotton,SetFontSize
                    {
                        copydatastruct.dwData = (IntPtr)100;
                        copydatastruct.lpData = strLog;
                        copydatastruct.cbData = Encoding.Default.GetBytes(strLog).Length + 1;
                        SendMessage(hwnd, WM_COPYDATA, 0, ref copydatastruct);
                        flagSent = true;
                    }
                }
            }

            return strLogFrameState; 
        }

        /// <summary>
        /// Refreshes the shared state from the window without sending anything. Finding the window
        /// here lifts an EXIT, so later sends try again.
        /// </summary>
        public static string LogForm_GetState()
        {
            int hwnd = FindWindow(null, "DisplayLogOfSmartCard");
            if (hwnd == 0)
                strLogFrameState = "EXIT";
            else
            {
                int hwndPause = FindWindowEx(hwnd, 0, null, "暂停");
                if (hwndPause == 0)
                    strLogFrameState = "PAUSE";
                else
                    strLogFrameState = "OK";
            }

            return strLogFrameState;
        }

    }
}
