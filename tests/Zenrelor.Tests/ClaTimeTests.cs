/*
 * Each test gets its own Boards listener on a loopback port the system picks (port 0), so the real
 * port is read back after Start to build the endpoint. Dispose stops the listener. Boards stores
 * what it received before it writes the ack, so its dictionaries are already set when a ClaTime
 * call returns true.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Board;
using Xunit;

namespace Zenrelor.Tests
{
    public class ClaTimeTests : IDisposable
    {
        Boards boards = new Boards(IPAddress.Loopback, 0, new[] { 1 });
        ClaTime ChkTime = new ClaTime();
        IPEndPoint ep;

        public ClaTimeTests()
        {
            boards.Start();
            ep = new IPEndPoint(IPAddress.Loopback, boards.Port);
        }

        public void Dispose()
        {
            boards.Stop();
        }

        [Fact]
        public void WriteTimeSendsTimeAndDayOfWeek()
        {
            DateTime dt = new DateTime(2026, 12, 13, 8, 15, 6); //星期日
            Assert.True(ChkTime.WriteTime(ep, 1, dt));
            Assert.Equal(dt, boards.Time[1]);
            Assert.Equal(0, boards.Week[1]);
        }

        [Fact]
        public void WriteStatusSwitchesBetweenClockAndBanner()
        {
            Assert.True(ChkTime.WriteStatus(ep, 1, false));
            Assert.False(boards.Clock[1]);
            Assert.True(ChkTime.WriteStatus(ep, 1, true));
            Assert.True(boards.Clock[1]);
        }

        [Fact]
        public void SendTitleSendsChineseBanner()
        {
            Assert.True(ChkTime.SendTitle(ep, 1, "欢迎光临 2026"));
            Assert.Equal("欢迎光临 2026", boards.Title[1]);
        }

        [Fact]
        public void UnansweredAddressOrNoListenerGivesFalse()
        {
            // Boards serves only address 1, so this frame gets no ack and Send gives false after
            // its two-second read timeout.
            Assert.False(ChkTime.WriteStatus(ep, 2, true));
            // Binding port 0 and stopping again leaves a port with no listener, so the connect is
            // refused.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            IPEndPoint closed = (IPEndPoint)free.LocalEndpoint;
            free.Stop();
            Assert.False(ChkTime.WriteTime(closed, 1, DateTime.Now));
        }
    }
}
