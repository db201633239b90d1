using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace ValriZo.Tests
{
    /// <summary>
    /// PCSC against pcscd, vsmartcard's virtual reader and vicc's ISO 7816 card, logging to the
    /// stand-in viewer. The tests run in the order of their names: the first finds PCSC unconnected.
    /// </summary>
    [TestCaseOrderer("ValriZo.Tests.ByName", "ValriZo.Tests")]
    public class PcscTests : IDisposable
    {
        const string Reader = "Virtual PCD 00 00";
        readonly Viewer viewer = new Viewer();

        public PcscTests() => Log.LogFrame_Start();

        public void Dispose() => viewer.Dispose();

        [Fact]
        public void A_InsertConnectsByItself()
        {
            Assert.Empty(PCSC.GetReaderNames());
            PCSC.SwitchReader(0);
            string atr = PCSC.insert();
            Assert.Matches("^3B[0-9A-F]{6,}$", atr);
            Assert.Equal(new[] { Reader }, PCSC.GetReaderNames());
            Assert.Equal("button=暂停;[01]Can not switch to PCSC0.\r\\n[01]PCSC0 = " + Reader + "\r\\n[01]" + new string('-', 59)
                + "\r\\n[08]Reader = " + Reader + "\r\\n[00]insert\r\\n[00]ATR = " + atr + "\r\\n[00]\r\\n", viewer.Shown());
        }

        [Fact]
        public void B_ConnectKeepsTheReadersThatHoldACard()
        {
            Assert.Equal(Reader, PCSC.Connect());
            Assert.Equal(Reader, PCSC.Connect("00 00"));
            Assert.Equal("", PCSC.Connect("00 01"));
            Assert.Equal(new[] { Reader }, PCSC.GetReaderNames());
            PCSC.SwitchReader(0);
            PCSC.SwitchReader(1);
            Assert.EndsWith("[01]Can not switch to PCSC1.\r\\n", viewer.State());
        }

        [Fact]
        public void C_CardCommands()
        {
            PCSC.Connect();
            Assert.StartsWith("3B", PCSC.insert());
            string challenge = PCSC.scl("0084000008");
            Assert.Matches("^[0-9A-F]{16}$", challenge);
            Assert.Equal(challenge, PCSC.gData);
            Assert.Equal("9000", PCSC.gState);
            Assert.True(int.Parse(PCSC.GetFdtTime()) >= 0);
            Assert.NotEqual(challenge, PCSC.scl("00 84 00 00 08", "9000"));
            Assert.Contains("[04]ObjState=9000  CurState=9000", viewer.State());

            Log.clear();
            Assert.Equal("", PCSC.scl("00A4040005F000000001", "9000", "pause"));
            Assert.Equal("6A82", PCSC.gState);
            Assert.Contains("[01]IData:   : 6A82\r\\n", viewer.State());
            Assert.Contains("[01]ObjState=9000  CurState=6A82", viewer.State());
            Assert.Equal("PAUSE", Log.LogForm_GetState());
            viewer.PressButton();
            Assert.Equal("OK", Log.LogForm_GetState());
            PCSC.scl("00A4040005F000000001");
            Assert.Contains("[06]IData:   : 6A82", viewer.State());

            PCSC.eject();
            Assert.Equal("", PCSC.scl("0084000008"));
            Assert.Equal("", PCSC.gState);
            Assert.Contains("[00]eject\r\\n[01]ISend:  0084000008", viewer.State());
        }

        [Fact]
        public void D_DisplayLevelZeroLeavesTheViewerOut()
        {
            PCSC.SetDisplayLevel(0);
            try
            {
                Assert.Equal(Reader, PCSC.Connect());
                PCSC.insert();
                PCSC.scl("0084000008", "6A82", "pause");
                PCSC.SwitchReader(5);
                PCSC.eject();
            }
            finally { PCSC.SetDisplayLevel(2); }
            Assert.Equal("button=暂停;", viewer.Shown());
        }
    }

    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
            => testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
