/*
 * Runs the FWU service as a child process for one test. The process gets its own temp folder,
 * holding a copy of the settings with the listening port replaced by a free one. Start launches
 * the script and waits until the port accepts connections. Stop sends SIGTERM and waits for the
 * process to exit. Dispose kills any process left running and deletes the folder. Until is the
 * shared polling helper that the tests use for changes the service makes after a call returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALTETIX.FWU.Common;
using Xunit;

namespace FWU.Tests
{
    /// <summary>
    /// The FWU service started as the README starts it (fwu-service.sh under mono-service), with its
    /// data, settings and registry in a folder of its own, and its API reached over .NET Remoting as
    /// the web application reaches it.
    /// </summary>
    public sealed class ServiceRun : IDisposable
    {
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "fwu-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = FreePort();
        private Process process;

        public ServiceRun()
        {
            Directory.CreateDirectory(DataDir);
            string settings = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FWUSettings.config"));
            // Only the exact quoted text "28010" is replaced, so each run's service listens on its
            // own free port.
            File.WriteAllText(Path.Combine(DataDir, "FWUSettings.config"), settings.Replace("\"28010\"", "\"" + Port + "\""));
            Start();
        }

        public FWUAPICalls Api
        {
            // GetObject only builds a proxy; nothing connects until a method on it is called.
            get { return (FWUAPICalls)Activator.GetObject(typeof(FWUAPICalls), "tcp://127.0.0.1:" + Port + "/FWUService"); }
        }

        /// <summary>
        /// Binds to port 0 so the system picks a free port, reads the port back, then releases it.
        /// Another process could still take the port before it is used.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static T Until<T>(Func<T> read, Func<T, bool> done)
        {
            T value = read();
            // Reads up to 61 times, 500 ms apart, which is about 30 seconds. It returns the last
            // value even when done never held, so callers must assert on that value.
            for (int i = 0; i < 60 && !done(value); i++)
            {
                Thread.Sleep(500);
                value = read();
            }
            return value;
        }

        public void Start()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var info = new ProcessStartInfo("bash", "fwu-service.sh \"" + DataDir + "\" --debug") { UseShellExecute = false, WorkingDirectory = dir };
            // These variables send the registry, the logs and the executable path to the run's own
            // folder and build output.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(DataDir, "registry");
            info.EnvironmentVariables["DIAGNET_LOG_DIR"] = DataDir;
            info.EnvironmentVariables["FWU_SERVICE_EXE"] = Path.Combine(dir, "FWU.Service.exe");
            process = Process.Start(info);
            // Waiting also stops when the process exits, so a service that fails to start fails
            // the test at once instead of after the full wait.
            Assert.True(Until(Listening, up => up || process.HasExited), "the service does not listen on port " + Port);
        }

        /// <summary>Stops the service as the system would (SIGTERM, which runs OnStop).</summary>
        public void Stop()
        {
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            // Allows 30 seconds for OnStop to finish before failing.
            Assert.True(process.WaitForExit(30000), "the service does not stop");
        }

        public void Dispose()
        {
            // After a Stop the process has already exited, and killing it again would throw.
            if (!process.HasExited)
            {
                process.Kill();
            }
            Directory.Delete(DataDir, true);
        }

        private bool Listening()
        {
            try
            {
                // A completed connection counts as listening, and the client is closed right away.
                using (new TcpClient("127.0.0.1", Port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
