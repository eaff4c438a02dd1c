using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FENVAVEL;

namespace DectLink.Tests
{
    /// <summary>
    /// Runs the DDS stand-in on free loopback ports with the radios and subscriptions below, and
    /// opens the web app's protocol layer on another free port, as Global.Application_Start does.
    /// </summary>
    public sealed class DectSystemFixture : IDisposable
    {
        public const uint Pari = 0x1F2C3A40;
        private readonly Process m_Dds;

        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "dectlink-" + Guid.NewGuid().ToString("N"));
        public IPEndPoint Dds { get; }
        public IPEndPoint Radios { get; }

        public DectSystemFixture()
        {
            Directory.CreateDirectory(DataDir);
            Dds = new IPEndPoint(IPAddress.Loopback, FreePort());
            Radios = new IPEndPoint(IPAddress.Loopback, FreePort());
            string settings = Path.Combine(DataDir, "dds.conf");
            File.WriteAllLines(settings, new[] {
                "ddsport " + Dds.Port, "dapport " + Radios.Port, "pari " + Pari.ToString("X8"), "sari FFFFFFFF",
                "param 50 32", "param 51 2", "param 56 0", "param 57 100",
                "radio 1 127.0.0.11 02:00:00:00:00:01 4900B1A5 4 up 1 0",
                "radio 2 127.0.0.12 02:00:00:00:00:02 4900B1A5 4 up 1 46",
                "radio 3 127.0.0.13 02:00:00:00:00:03 4900B1A5 4 down 2 38",
                "radio 7 127.0.0.17 02:00:00:00:00:07 4900B1A5 4 down 1 40",
                "subscription 2001 4 3012001F2C3A40 0123456789ABCDEF0123456789ABCDEF 1 1 415240 106 Alice*office",
                "subscription 2002 4 3012002F2C3A40 FEDCBA9876543210FEDCBA9876543210 1 2 415241 106 Bob",
            });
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

        /// <summary>Sends one request as ProtocolEventMessage and collects what comes back for a second.</summary>
        public List<ResponseData> Collect(IPEndPoint target, Func<ProtocolEventMessage, bool> request)
        {
            var replies = new List<ResponseData>();
            var message = new ProtocolEventMessage(r => { lock (replies) replies.Add(r); }, target);
            request(message);
            Thread.Sleep(1000);
            message.Remove();
            lock (replies) return new List<ResponseData>(replies);
        }

        public void Dispose()
        {
            m_Dds.Kill();
            m_Dds.WaitForExit();
            Directory.Delete(DataDir, true);
        }
    }
}
