using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using FENVAVEL;
using Microsoft.Win32;
using Xunit;

namespace FENVAVEL.Tests
{
    /// <summary>
    /// The web app started as the site starts it (Global.Application_Start) against the DDS stand-in:
    /// the registry values and the data dir with dapcfg.txt that Data reads, the stand-in on the
    /// ports that dapcfg.txt names.
    /// </summary>
    public sealed class WebAppFixture : IDisposable
    {
        public const uint Pari = 0x1F2C3A40;
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fenvavel-" + Guid.NewGuid().ToString("N"));
        private readonly Process dds;

        public WebAppFixture()
        {
            string dataDir = Path.Combine(Root, "SYS1");
            Directory.CreateDirectory(dataDir);
            Directory.CreateDirectory(Path.Combine(Root, "ini"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Zentevik\DAP Controller"))
            {
                key.SetValue("DataDir", dataDir);
                key.SetValue("IniFilesDir", Path.Combine(Root, "ini"));
                key.SetValue("Version", "1.0");
                key.SetValue("System Type", "Single System");
                key.SetValue("SystemFolder", Root);
            }

            int first = FreePortBlock();
            int radios = first + 10;
            File.WriteAllLines(Path.Combine(dataDir, "dapcfg.txt"), new[] {
                "[DAP-IMAGEFILE]", "DAP.dwl",
                "[DS]", "127.0.0.1 " + first + "-" + (first + 9),
                "[DAP]", "127.0.0.1 " + radios + "-" + (radios + 9) + " 1",
                "[DAPPRF]", "127.0.0.1 " + radios });
            string settings = Path.Combine(Root, "dds.conf");
            File.WriteAllLines(settings, new[] {
                "ddsport " + (first + 4), "dapport " + radios, "pari " + Pari.ToString("X8"), "sari FFFFFFFF",
                "param 50 32", "param 51 2", "param 56 0", "param 57 100",
                "radio 1 127.0.0.11 02:00:00:00:00:01 4900B1A5 4 up 1 0",
                "radio 2 127.0.0.12 02:00:00:00:00:02 4900B1A5 4 up 1 46",
                "subscription 2001 4 3012001F2C3A40 0123456789ABCDEF0123456789ABCDEF 1 1 415240 106 Alice*office",
                "subscription 2002 2 3012002F2C3A40 - 0 - 0 0" });
            dds = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dds-standin"),
                "\"" + settings + "\" \"" + dataDir + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            dds.StandardOutput.ReadLine();

            typeof(Global).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new Global(), new object[] { null, EventArgs.Empty });
            Assert.Equal(Global.FenvavelErrorCodes.NoError, Global.ErrorCode);
        }

        /// <summary>Reads a value until it is what the test waits for, or 10 s have passed.</summary>
        public static T Until<T>(Func<T> read, Func<T, bool> done)
        {
            T value = read();
            for (int i = 0; i < 100 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = read();
            }
            return value;
        }

        private static int FreePortBlock()
        {
            var random = new Random();
            while (true)
            {
                int first = random.Next(20000, 60000);
                try
                {
                    for (int port = first; port < first + 20; port++)
                    {
                        using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                        {
                            socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
                        }
                    }
                    return first;
                }
                catch (SocketException)
                {
                }
            }
        }

        public void Dispose()
        {
            dds.Kill();
            dds.WaitForExit();
        }
    }

    [CollectionDefinition("web app")]
    public class WebAppCollection : ICollectionFixture<WebAppFixture>
    {
    }
}
