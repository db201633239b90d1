using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace ValriZo.Tests
{
    public class LogTests : IDisposable
    {
        readonly Viewer viewer = new Viewer();

        public void Dispose() => viewer.Dispose();

        [Fact]
        public void LogFrameStartFindsTheViewerAndShowsTheButton()
        {
            Assert.Equal("button=;", viewer.Shown());
            Assert.Equal("OK", Log.LogFrame_Start());
            Assert.Contains(";button=暂停;", viewer.State());
        }

        [Fact]
        public void LogFrameStartLeavesExitForANewViewer()
        {
            viewer.Dispose();
            Assert.Equal("EXIT", Log.LogForm_GetState());
            // As at the program's start, before any viewer: a print waits about two seconds for one.
            typeof(Log).GetField("strLogFrameState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "INI");
            Task<string> early = Task.Run(() => Log.print("early"));
            Assert.True(early.Wait(5000));
            Assert.Equal("EXIT", early.Result);
            using (var again = new Viewer(readState: false))
            {
                Assert.Equal("OK", Log.LogFrame_Start());
                Assert.Equal("OK", Log.print("back", "green"));
                Assert.Equal("button=暂停;[04]back", again.Shown());
            }
        }

        [Fact]
        public void PrintInColoursClearAndFontSize()
        {
            Assert.Equal("OK", Log.print("gone"));
            Assert.Equal("OK", Log.LogFrame_Start());
            Assert.Equal("OK", Log.clear());
            Log.print("a", "red");
            Log.print("b");
            Log.printLine("c", "Blue");
            Log.print("d", "pink");
            Log.printLine("e", "gray");
            Log.printLine();
            Assert.Equal("OK", Log.print(""));
            Assert.Equal("OK", Log.SetFontSize(20));
            Assert.Equal("font=20;button=暂停;[01]a[01]b[06]c\r\\n[00]d[08]e\r\\n[08]\r\\n", viewer.State());
        }

        [Fact]
        public void WriteFileAppendsToTheNamedFile()
        {
            string path = Path.GetTempFileName();
            Assert.Equal("OK", Log.WriteFileLine(path, "first"));
            Assert.Equal("OK", Log.WriteFile(path, "second"));
            Assert.Equal("OK", Log.WriteFile(path, ""));
            Assert.Equal("first\r\nsecond", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void PauseHoldsPrintsUntilTheButtonIsPressed()
        {
            Log.clear();
            Assert.Equal("OK", Log.LogFrame_Start());
            Assert.Equal("OK", Log.pause());
            Assert.Equal("PAUSE", Log.LogForm_GetState());
            Assert.Equal("PAUSE", Log.clear());
            Task<string> held = Task.Run(() => Log.print("after", "green"));
            Assert.False(held.Wait(700));
            Assert.DoesNotContain("after", viewer.State());
            viewer.PressButton();
            Assert.True(held.Wait(10000));
            Assert.Equal("OK", held.Result);
            Assert.Contains("button=暂停;[04]after", viewer.State());
            viewer.Dispose();
            Assert.Equal("EXIT", Log.LogForm_GetState());
            Task<string> closed = Task.Run(() => Log.printLine("nobody"));
            Assert.True(closed.Wait(2000));
            Assert.Equal("EXIT", closed.Result);
        }
    }
}
