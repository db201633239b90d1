// Stand-in for the log viewer program Driver\DisplayLog.exe that Log.cs drives: a window titled
// DisplayLogOfSmartCard with a read-only rich text box and a pause button (暂停; 继续 while
// paused; a click switches it back). It registers with the User32 stand-in (stubs/user32) as
// $TMPDIR/user32-standin/<process id>, holding the loopback port on which it takes that
// library's requests, and carries out each WM_COPYDATA message: 00 text in colour 00 to 08,
// 10 clear, 20 append to the named file, 30 pause, 40 show the button, 50 font size.
// A request "S" answers what the window shows, for the tests.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ValriZo.Stubs
{
    public class DisplayLog : Form
    {
        const string Running = "暂停", Paused = "继续";
        static readonly Color[] Colors =
        {
            Color.Black, Color.Red, Color.Orange, Color.Yellow, Color.Green,
            Color.Cyan, Color.Blue, Color.Purple, Color.Gray
        };

        readonly RichTextBox box = new RichTextBox { ReadOnly = true, Dock = DockStyle.Fill };
        readonly Button button = new Button { Text = Running, Dock = DockStyle.Top, Height = 30, Visible = false };
        readonly List<KeyValuePair<int, string>> pieces = new List<KeyValuePair<int, string>>();
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly string registration;

        [STAThread]
        public static void Main()
        {
            Application.Run(new DisplayLog());
        }

        public DisplayLog()
        {
            Text = "DisplayLogOfSmartCard";
            Size = new Size(640, 480);
            Controls.Add(box);
            Controls.Add(button);
            button.Click += (s, e) => button.Text = button.Text == Running ? Paused : Running;
            string dir = Path.Combine(Path.GetTempPath(), "user32-standin");
            Directory.CreateDirectory(dir);
            registration = Path.Combine(dir, System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            listener.Start();
            Shown += (s, e) =>
            {
                new Thread(Serve) { IsBackground = true }.Start();
                File.WriteAllText(registration, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            };
            FormClosed += (s, e) => { File.Delete(registration); listener.Stop(); };
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    string head = ReadLine(stream);
                    string reply = "";
                    if (head == "T")
                        reply = (string)Invoke(new Func<string>(() => Text));
                    else if (head.StartsWith("C "))
                        reply = (string)Invoke(new Func<string>(() => button.Text == head.Substring(2) ? "1" : "0"));
                    else if (head == "S")
                        reply = (string)Invoke(new Func<string>(State));
                    else if (head.StartsWith("D "))
                    {
                        byte[] data = new byte[int.Parse(head.Substring(2))];
                        for (int got = 0, n; got < data.Length; got += n)
                            if ((n = stream.Read(data, got, data.Length - got)) <= 0)
                                break;
                        string message = Encoding.UTF8.GetString(data).TrimEnd('\0');
                        Invoke(new Action(() => Carry(message)));
                        reply = "K";
                    }
                    byte[] answer = Encoding.UTF8.GetBytes(reply.Replace("\n", "\\n") + "\n");
                    stream.Write(answer, 0, answer.Length);
                }
            }
        }

        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                bytes.Add((byte)b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        void Carry(string message)
        {
            if (message.Length < 2)
                return;
            switch (message.Substring(0, 2))
            {
                case "00":
                    int colour;
                    if (!int.TryParse(message.Substring(2, 2), out colour) || colour >= Colors.Length)
                        colour = 0;
                    string text = message.Substring(4);
                    Append(colour, text);
                    pieces.Add(new KeyValuePair<int, string>(colour, text));
                    break;
                case "10":
                    box.Clear();
                    pieces.Clear();
                    break;
                case "20":
                    int length = Convert.ToInt32(message.Substring(2, 2), 16);
                    File.AppendAllText(message.Substring(4, length), message.Substring(4 + length));
                    break;
                case "30":
                    button.Text = Paused;
                    break;
                case "40":
                    button.Visible = true;
                    break;
                case "50":
                    // Mono gives all text the ForeColor when the Font is set: write the pieces again.
                    box.Font = new Font(box.Font.FontFamily, Convert.ToInt32(message.Substring(2, 2), 16));
                    box.Clear();
                    foreach (var piece in pieces)
                        Append(piece.Key, piece.Value);
                    break;
            }
        }

        void Append(int colour, string text)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionColor = Colors[colour];
            box.AppendText(text);
        }

        string State()
        {
            return "font=" + box.Font.Size + ";button=" + (button.Visible ? button.Text : "") + ";"
                + string.Concat(pieces.Select(piece => "[" + piece.Key.ToString("D2") + "]" + piece.Value));
        }
    }
}
