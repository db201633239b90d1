using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ValriZo.Tests
{
    public class TcpTests
    {
        static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("MCU_PORT") ?? "50123");

        [Fact]
        public void ExchangesWithTheMcu()
        {
            Assert.Equal("0011AABB", TCPIP.EncPc_ExHexData("127.0.0.1", Port, "00 11,AA\tBB"));
            Assert.Equal("Hello, MCU\tone", TCPIP.EncPc_ExAsciiData("127.0.0.1", Port, "Hello, MCU\tone"));
            Assert.Equal("0001C3", TCPIP.Tcp_SencAndRecvMsg("127.0.0.1", Port, "0001C3"));
        }

        [Fact]
        public void ConnectionFailureGivesTheMessage()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string expected = Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", closedPort)).Message;
            Assert.Equal(expected, TCPIP.Tcp_SencAndRecvMsg("127.0.0.1", closedPort, "00020102"));
            Assert.Equal(expected, TCPIP.EncPc_ExHexData("127.0.0.1", closedPort, "0102"));
            Assert.Equal(expected, TCPIP.EncPc_ExAsciiData("127.0.0.1", closedPort, "Hi"));
        }
    }
}
