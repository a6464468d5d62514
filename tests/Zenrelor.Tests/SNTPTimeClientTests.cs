/*
 * Tests SNTPTimeClient against a local chronyd that ChronyFixture starts once for the whole test
 * class. xUnit hands that one fixture to the class's tests and disposes it after the last one,
 * killing the process and deleting its temp folder. The port is taken from a short-lived UDP bind,
 * and a second test uses another such port with no server behind it, expecting Connect to throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Zenrelor.Tests
{
    //在回环地址上启动chronyd（-x 不改系统时钟），测试结束时停止
    public class ChronyFixture : IDisposable
    {
        public int Port = FreeUdpPort();
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Process chronyd;

        public ChronyFixture()
        {
            Directory.CreateDirectory(dir);
            string conf = Path.Combine(dir, "chrony.conf");
            // "local stratum 8" lets chronyd answer from its own clock without any upstream
            // source, "cmdport 0" turns off its command socket, and the pid file stays inside the
            // temp folder.
            File.WriteAllLines(conf, new[] { "port " + Port, "bindaddress 127.0.0.1", "allow 127.0.0.1", "local stratum 8", "cmdport 0", "pidfile " + Path.Combine(dir, "chronyd.pid") });
            // -d keeps chronyd in the foreground writing to stderr, which is redirected and
            // drained by BeginErrorReadLine.
            ProcessStartInfo psi = new ProcessStartInfo("chronyd", "-d -x -u root -f " + conf);
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            chronyd = Process.Start(psi);
            chronyd.BeginErrorReadLine();
            // Sends a real query up to 50 times, 200 ms apart (about ten seconds), until chronyd
            // answers; only a SocketException counts as not ready yet.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    new SNTPTimeClient("127.0.0.1", Port.ToString()).Connect();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public static int FreeUdpPort()
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            }
        }

        public void Dispose()
        {
            chronyd.Kill();
            chronyd.WaitForExit();
            Directory.Delete(dir, true);
        }
    }

    public class SNTPTimeClientTests : IClassFixture<ChronyFixture>
    {
        ChronyFixture chrony;

        public SNTPTimeClientTests(ChronyFixture chrony)
        {
            this.chrony = chrony;
        }

        [Fact]
        public void ReceiveTimestampIsNearLocalNow()
        {
            SNTPTimeClient client = new SNTPTimeClient("127.0.0.1", chrony.Port.ToString());
            client.Connect();
            Assert.InRange((client.ReceiveTimestamp - DateTime.Now).TotalSeconds, -3, 3);
        }

        [Fact]
        public void ConnectWithoutServerThrows()
        {
            SNTPTimeClient client = new SNTPTimeClient("127.0.0.1", ChronyFixture.FreeUdpPort().ToString());
            Assert.ThrowsAny<Exception>(() => client.Connect());
        }
    }
}
