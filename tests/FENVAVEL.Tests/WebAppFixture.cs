using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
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
        private readonly string settings;
        private Process dds;

        public WebAppFixture()
        {
            string dataDir = Path.Combine(Root, "SYS1");
            Directory.CreateDirectory(dataDir);
            Directory.CreateDirectory(Path.Combine(Root, "ini"));
            Directory.CreateDirectory(Path.Combine(Root, "diag", "DAP Controller"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Zentevik\DAP Controller"))
            {
                key.SetValue("DataDir", dataDir);
                key.SetValue("IniFilesDir", Path.Combine(Root, "ini"));
                key.SetValue("Version", "1.0");
                key.SetValue("System Type", "Single System");
                key.SetValue("SystemFolder", Root);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zentevik\Common\Diag@Net"))
            {
                key.SetValue("DiagDir", Path.Combine(Root, "diag"));
            }

            int first = FreePortBlock();
            int radios = first + 10;
            File.WriteAllLines(Path.Combine(dataDir, "dapcfg.txt"), new[] {
                "[DAP-IMAGEFILE]", "DAP.dwl",
                "[DS]", "127.0.0.1 " + first + "-" + (first + 9),
                "[DAP]", "127.0.0.1 " + radios + "-" + (radios + 9) + " 1",
                "[DAPPRF]", "127.0.0.1 " + radios });
            settings = Path.Combine(Root, "dds.conf");
            File.WriteAllLines(settings, new[] {
                "ddsport " + (first + 4), "dapport " + radios, "pari " + Pari.ToString("X8"), "sari FFFFFFFF",
                "param 50 32", "param 51 2", "param 56 0", "param 57 100",
                "radio 1 127.0.0.11 02:00:00:00:00:01 4900B1A5 4 up 1 0",
                "radio 2 127.0.0.12 02:00:00:00:00:02 4900B1A5 4 up 1 46",
                "radio 3 127.0.0.13 02:00:00:00:00:03 4900B1A5 4 up 3 0",
                "radio 4 127.0.0.14 02:00:00:00:00:04 4900B1A5 4 down 1 40",
                "radio 7 127.0.0.17 02:00:00:00:00:07 4900B1A5 4 down 1 40",
                "radio 1a 127.0.0.26 02:00:00:00:00:1a 4900B1A5 4 new 1a 0",
                "subscription 2001 4 3012001F2C3A40 0123456789ABCDEF0123456789ABCDEF 1 1 415240 106 Alice*office",
                "subscription 2002 4 3012002F2C3A40 FEDCBA9876543210FEDCBA9876543210 1 1 415241 106 Bob",
                "subscription 2003 4 3012003F2C3A40 00112233445566778899AABBCCDDEEFF 1 2 415246 104 Carol",
                "subscription 2004 4 3012004F2C3A40 0F1E2D3C4B5A69788796A5B4C3D2E1F0 1 2 415240 106 Dave" });
            StartDds();

            typeof(Global).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new Global(), new object[] { null, EventArgs.Empty });
            Assert.Equal(Global.FenvavelErrorCodes.NoError, Global.ErrorCode);

            // The last step of Session_Start: PARI, SARI and then the PBX type of the DDS.
            var dm = new DectManagement(false);
            dm.CheckSystemType();
            Until(() => dm.GetPBXType(), type => type == 2);
        }

        /// <summary>Starts the DDS stand-in on the ports of dapcfg.txt, with the radios and subscriptions of its settings.</summary>
        public void StartDds()
        {
            dds = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dds-standin"),
                "\"" + settings + "\" \"" + Path.Combine(Root, "SYS1") + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            dds.StandardOutput.ReadLine();
        }

        public void StopDds()
        {
            dds.Kill();
            dds.WaitForExit();
        }

        /// <summary>
        /// The status text a management object set, translated as its GetTranslatedStatusText shows it while the
        /// app's own status (Data's, Protocol's) is empty. A save of the data beside another thread's change leaves
        /// its error in Data's status for the rest of the run (the threads share the data set unguarded).
        /// </summary>
        public static string Status(object management, ResourceManager texts)
        {
            bool radios = management is RadioManagement;
            Func<string, object> field = name => management.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(management);
            lock (management)
            {
                return Translation.Translate(texts, (string)field(radios ? "m_statusText" : "statusText"), (object[])field(radios ? "m_statusParameters" : "statusParameters"));
            }
        }

        /// <summary>Reads a value until it is what the test waits for, or the seconds have passed.</summary>
        public static T Until<T>(Func<T> read, Func<T, bool> done, int seconds = 10)
        {
            T value = read();
            for (int i = 0; i < seconds * 10 && !done(value); i++)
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
            StopDds();
        }
    }

    [CollectionDefinition("web app")]
    public class WebAppCollection : ICollectionFixture<WebAppFixture>
    {
    }
}
