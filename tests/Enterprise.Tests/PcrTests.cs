/*
 * Starts PcrService through a subclass that exposes its protected OnStart and OnStop. A listener
 * on loopback port 80 receives what the start sends, and the test checks the first HTTP request
 * line.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Pcr;
using Xunit;

namespace Enterprise.Tests
{
    public class PcrTests
    {
        private class StartablePcr : PcrService
        {
            public void Begin()
            {
                OnStart(new string[0]);
            }

            public void End()
            {
                OnStop();
            }
        }

        [Fact]
        public void StartRequestsTheFlushOfThePerformanceData()
        {
            var listener = new TcpListener(IPAddress.Loopback, 80);
            listener.Start();
            var service = new StartablePcr();
            try
            {
                service.Begin();
                using (TcpClient client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    string requestLine = new StreamReader(stream, Encoding.ASCII).ReadLine();
                    // The empty 200 reply is written before the assertion, so the service's
                    // request is answered even when the line is wrong.
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n");
                    stream.Write(reply, 0, reply.Length);
                    Assert.Equal("GET /FENVAVEL/PerfFormManager.aspx?FlushData=1 HTTP/1.1", requestLine);
                }
            }
            finally
            {
                // The service is stopped and disposed, and the listener closed, even when
                // accepting or the assertion fails.
                service.End();
                service.Dispose();
                listener.Stop();
            }
        }
    }
}
