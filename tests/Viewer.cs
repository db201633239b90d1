using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ValriZo.Tests
{
    /// <summary>
    /// Starts the stand-in viewer (stubs/viewer, built beside the tests) and ends it on Dispose.
    /// </summary>
    sealed class Viewer : IDisposable
    {
        readonly Process process;

        /// <param name="readState">Wait through Log.LogForm_GetState, which also resets Log's state;
        /// otherwise wait for the viewer's registration only.</param>
        public Viewer(bool readState = true)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DisplayLog.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false });
            for (int i = 0; i < 200 && (readState ? Log.LogForm_GetState() == "EXIT" : !(File.Exists(Registration) && File.ReadAllText(Registration) != "")); i++)
                Thread.Sleep(100);
        }

        string Registration => Path.Combine(Path.GetTempPath(), "user32-standin", process.Id.ToString());

        /// <summary>What the window shows: font size, button caption (empty while hidden), coloured text.</summary>
        public string State()
        {
            using (var client = new TcpClient("127.0.0.1", int.Parse(File.ReadAllText(Registration))))
            using (var stream = client.GetStream())
            {
                stream.Write(Encoding.UTF8.GetBytes("S\n"), 0, 2);
                return new StreamReader(stream, Encoding.UTF8).ReadToEnd().TrimEnd('\n');
            }
        }

        /// <summary>The state without the font size.</summary>
        public string Shown() => State().Substring(State().IndexOf(";button=") + 1);

        /// <summary>Clicks the pause button through the window, as a user would.</summary>
        public void PressButton()
        {
            string before = Shown();
            Run("xdotool", "search --sync --onlyvisible --pid " + process.Id + " --name DisplayLogOfSmartCard mousemove --window %1 40 15 click 1");
            for (int i = 0; i < 100 && Shown() == before; i++)
                Thread.Sleep(50);
        }

        static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }
}
