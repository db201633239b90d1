using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace ValriZo.Tests
{
    /// <summary>
    /// The drivers against the stand-in instruments that stubs/standins puts on pty pairs; the
    /// stand-in load draws one ampere per volt, held to the output's current limit.
    /// </summary>
    public class SerialTests
    {
        static string Port(string name) => Environment.GetEnvironmentVariable(name + "_PORT");

        /// <summary>A culture that writes numbers with a decimal comma, as many test benches' PCs do.</summary>
        static readonly CultureInfo DecimalComma = new CultureInfo("de-DE");

        [Fact]
        public void E3631APowerSupply()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = DecimalComma;
            Assert.Equal(Port("E3631A"), AgilentE3631A.Connect(Port("E3631A")));
            try
            {
                Task<string> unanswered = Task.Run(() => AgilentE3631A.RecvSCPIData());
                Assert.Equal(new[] { "Agilent E3631A" }, Boxes.During(() => Assert.True(unanswered.Wait(5000))));
                Assert.Equal("", unanswered.Result);
                Assert.True(AgilentE3631A.P6V_SetValue(3300, 7000));
                Assert.True(AgilentE3631A.P25V_SetValue(25000, 3000));
                Assert.True(AgilentE3631A.N25V_SetValue(-500));
                Assert.True(AgilentE3631A.P6V_SetOutPut(true));
                Assert.Equal("+3.30000000E+00", AgilentE3631A.P6V_Voltage_GetValue());
                Assert.Equal("+3.30000000E+00", AgilentE3631A.P6V_Current_GetValue());
                Assert.Equal("+2.50000000E+01", AgilentE3631A.P25V_Voltage_GetValue());
                Assert.Equal("+1.00000000E+00", AgilentE3631A.P25V_Current_GetValue());
                Assert.Equal("-5.00000000E-01", AgilentE3631A.N25V_Voltage_GetValue());
                Assert.Equal("-5.00000000E-01", AgilentE3631A.N25V_Current_GetValue());
                Assert.True(AgilentE3631A.P6V_SetValue(6000));
                Assert.Equal("+5.00000000E+00", AgilentE3631A.P6V_Current_GetValue());
                Assert.True(AgilentE3631A.N25V_SetOutPut(false));
                Assert.Equal("+0.00000000E+00", AgilentE3631A.P6V_Voltage_GetValue());
                Assert.True(AgilentE3631A.SendSCPICmd0("OUTP ON"));
                Assert.Equal("+2.50000000E+01", AgilentE3631A.P25V_Voltage_GetValue());
                Assert.True(AgilentE3631A.P25V_SetOutPut(false));
                Assert.Equal("+0.00000000E+00", AgilentE3631A.N25V_Current_GetValue());
            }
            finally { AgilentE3631A.DisConnect(); CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void E3631AWithoutAPort()
        {
            Assert.Equal(new[] { "Agilent E3631A" }, Boxes.During(() => Assert.Equal("", AgilentE3631A.Connect(""))));
            Assert.Equal(new[] { "Agilent E3631A" }, Boxes.During(() => Assert.Equal("", AgilentE3631A.P6V_Voltage_GetValue())));
            Assert.Equal(new[] { "Agilent E3631A" }, Boxes.During(() => Assert.False(AgilentE3631A.SendSCPICmd0("OUTP ON"))));
        }

        [Fact]
        public void E3646APowerSupply()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = DecimalComma;
            Assert.Equal("", AgilentE3646A.Connect(Port("E3646A")));
            try
            {
                Task<string> unanswered = Task.Run(() => AgilentE3646A.RecvSCPIData());
                Assert.Equal(new[] { "Agilent E3646A" }, Boxes.During(() => Assert.True(unanswered.Wait(5000))));
                Assert.Equal("", unanswered.Result);
                Assert.True(AgilentE3646A.P8V_SetValue(5000, 7000));
                Assert.True(AgilentE3646A.P20V_SetValue(15000, 3000));
                Assert.True(AgilentE3646A.P8V_SetOutPut(true));
                Assert.True(AgilentE3646A.SendSCPICmd("MEAS:CURR?"));
                Assert.Equal("+1.00000000E+00", AgilentE3646A.RecvSCPIData());
                Assert.True(AgilentE3646A.SendSCPICmd("INST OUT1"));
                Assert.True(AgilentE3646A.SendSCPICmd("MEAS?"));
                Assert.Equal("+5.00000000E+00", AgilentE3646A.RecvSCPIData());
                Assert.True(AgilentE3646A.SendSCPICmd("MEAS:CURR?"));
                Assert.Equal("+5.00000000E+00", AgilentE3646A.RecvSCPIData());
                Assert.True(AgilentE3646A.P20V_SetValue(500));
                Assert.True(AgilentE3646A.SendSCPICmd("MEAS:CURR?"));
                Assert.Equal("+5.00000000E-01", AgilentE3646A.RecvSCPIData());
                Assert.True(AgilentE3646A.P20V_SetOutPut(false));
                Assert.True(AgilentE3646A.SendSCPICmd0("MEAS?"));
                Assert.Equal("+0.00000000E+00", AgilentE3646A.RecvSCPIData());
            }
            finally { AgilentE3646A.DisConnect(); CultureInfo.CurrentCulture = culture; }
            Assert.Equal(new[] { "Agilent E3646A" }, Boxes.During(() => Assert.False(AgilentE3646A.SendSCPICmd("MEAS?"))));
        }

        [Fact]
        public void IT8510ElectronicLoad()
        {
            string Ok = "AA001280" + new string('0', 42) + "3C";
            Assert.True(IT8510.Connect(Port("IT8510")));
            try
            {
                IT8510.Load_WorkMode_Fixed();
                IT8510.LoadCurrent_Set(1.5);
                IT8510.MaxCurrent_Set(2);
                IT8510.Stran_Set(1, 2, 3, 4);
                IT8510.Load_WorkMode_Short();
                IT8510.Load_WorkMode_Transition();
                IT8510.Load_On();
                IT8510.Load_Off();
                Assert.Equal(Ok, IT8510.SendAndRecive("21", "01"));
                Assert.Equal("AA0012B0" + new string('0', 42) + "6C", IT8510.SendAndRecive("99"));
            }
            finally { IT8510.Disconnect(); }
            Assert.Equal(new[] { "MySerial", "MySerial", "MySerial" },
                Boxes.During(() => Assert.False(IT8510.Connect("/nonexistent/tty"))));
        }

        [Fact]
        public void TP04310TemperatureController()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = DecimalComma;
            Assert.Equal("", TP04310.Connect(Port("TP04310")));
            try
            {
                Assert.Equal(25.0f, TP04310.ReadTemperture());
                TP04310.SetTemperture(-12.5f);
                Assert.Equal(-12.5f, TP04310.ReadTemperture());
                Assert.True(TP04310.SendSCPICmd("setn 3"));
                Assert.True(TP04310.SendSCPICmd("setp 80"));
                Assert.Equal(80.0f, TP04310.ReadTemperture());
                Assert.True(TP04310.SendSCPICmd("SETN 10"));
                Assert.Equal(-12.5f, TP04310.ReadTemperture());
            }
            finally { TP04310.DisConnect(); CultureInfo.CurrentCulture = culture; }
            Assert.Equal(new[] { "Temptronic TP04310" }, Boxes.During(() => Assert.Equal("", TP04310.Connect(""))));
        }

        [Fact]
        public void GenericSerialFrames()
        {
            string Frame = "AA 00 21 01" + new string('0', 42) + "CC";
            Assert.True(HDSerialPort.Connect(Port("HDSERIAL"), 9600, 8, "even", 2));
            try
            {
                Assert.True(HDSerialPort.SendHexString(Frame));
                Assert.Equal("AA001280" + new string('0', 42) + "3C", HDSerialPort.RecvHexString(26, 1000));
                HDSerialPort.ConfigBaud(38400);
                Assert.True(HDSerialPort.SendHexString(Frame.Replace("CC", "CD")));
                Assert.Equal("AA001290" + new string('0', 42) + "4C", HDSerialPort.RecvHexString(26, 1000));
                Assert.True(HDSerialPort.SendHexString(Frame));
                Assert.Equal(new[] { "MySerial" }, Boxes.During(() => Assert.Equal("", HDSerialPort.RecvHexString(27, 300))));
            }
            finally { Assert.True(HDSerialPort.DisConnect()); }
            Assert.Equal(new[] { "MySerial" }, Boxes.During(() => Assert.False(HDSerialPort.SendHexString(Frame))));
        }
    }
}
