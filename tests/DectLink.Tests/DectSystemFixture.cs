using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FENVAVEL;

namespace DectLink.Tests
{
    /// <summary>
    /// Runs the DDS stand-in on free loopback ports with the system data below, and opens the web
    /// app's protocol layer on another free port, as Global.Application_Start does.
    /// </summary>
    public sealed class DectSystemFixture : IDisposable
    {
        public const uint Pari = 0x1F2C3A40;
        private readonly Process m_Dds;

        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "dectlink-" + Guid.NewGuid().ToString("N"));
        public IPEndPoint Dds { get; }

        public DectSystemFixture()
        {
            Directory.CreateDirectory(DataDir);
            Dds = new IPEndPoint(IPAddress.Loopback, FreePort());
            string settings = Path.Combine(DataDir, "dds.conf");
            File.WriteAllLines(settings, new[] {
                "ddsport " + Dds.Port, "dapport " + FreePort(), "pari " + Pari.ToString("X8"), "sari FFFFFFFF",
                "param 50 32", "param 51 2", "param 56 0", "param 57 100" });
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dds-standin");
            m_Dds = Process.Start(new ProcessStartInfo(program, "\"" + settings + "\" \"" + DataDir + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            m_Dds.StandardOutput.ReadLine();   // ready once it has said where it listens
            Protocol.Instance().Open(FreePort(), 1);
        }

        private static int FreePort()
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }

        /// <summary>Sends one request to the DDS and waits for its reply.</summary>
        public ResponseData Ask(Func<ProtocolMessage, bool> request)
        {
            var replied = new ManualResetEventSlim();
            var message = new ProtocolMessage(m => replied.Set(), Dds);
            request(message);
            if (!replied.Wait(5000))
            {
                message.Remove();
                throw new TimeoutException("no reply from the DDS stand-in");
            }
            return message.GetResponseData();
        }

        public void Dispose()
        {
            m_Dds.Kill();
            m_Dds.WaitForExit();
            Directory.Delete(DataDir, true);
        }
    }
}
