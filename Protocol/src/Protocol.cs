/*
 * A process-wide singleton that owns one UDP socket and matches replies to requests by a 16-bit
 * invoke ID. A caller takes an ID from GetInvokeID; Send stores the message in a 65536-slot table
 * at that ID and transmits it. An asynchronous receive loop parses each datagram with
 * ResponseData, finds the slot and calls ResponseReceived. A slot stays taken until Remove clears
 * it. A one-shot one-minute timer, started by Send and stopped by any receive, marks the DDS as
 * not running if nothing arrives. Socket errors close the socket, and the next Send reopens it
 * with the stored port and TTL.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Timers;

using System.Diagnostics;
using System.ServiceProcess;

//
// DECT Protocol class
// ===================
// This class handles messages receive/send. It is running in a separate thread.
//
// Incoming data is passed to the ProtocolMessage object, identified by 
// the invoke ID. Every message object has implemented ResponseReceived() or
// the Line object.
//

namespace FENVAVEL
{
    public class Protocol
    {
        /// <summary>
        /// Size of each receive buffer. A datagram longer than this does not fit in one receive.
        /// </summary>
        private const int BUFFER_SIZE_RECEIVED_DATA = 100000;
        /// <summary>
        /// In milliseconds: the silence allowed after a send before the DDS counts as not running.
        /// </summary>
        protected const int TIMEOUT_DDS_RUNNIG = 60000; // 1 minute
        
        /// <summary>
        /// Created lazily by Instance() and never replaced afterwards.
        /// </summary>
        protected static Protocol m_Protocol;

        private bool m_IsOpen;
        private ushort m_InvokeID;
        private string m_StatusText;
        private Socket m_Socket;
        private byte[] m_bytesReceived;
        /// <summary>
        /// Indexed by invoke ID; 65536 entries cover every ushort value. Slot 0 is never handed out
        /// by GetInvokeID.
        /// </summary>
        private ProtocolMessage[] m_ProtocolMessages;
        private int m_receivePort;
        /// <summary>
        /// Static, but assigned in the constructor, so GetDiag returns null until Instance() has
        /// been called once.
        /// </summary>
        private static Diag m_Diag;
        private int m_ipTimeToLive;
        /// <summary>
        /// Starts true. Only the timeout handler and the service check in Receive set it false.
        /// </summary>
        private bool m_DdsRunning = true;
        private System.Timers.Timer m_TimeOutDDSRunning;

        //-----------------------–-----–-----–-----–-----–-----–-----–--
        private Protocol()
        {
            m_IsOpen = false;
            m_InvokeID = 0;
            m_StatusText = string.Empty;
            m_ipTimeToLive = 1;

            // Max port number is 65535
            m_ProtocolMessages = new ProtocolMessage[65536];

            m_TimeOutDDSRunning = new System.Timers.Timer();
            m_TimeOutDDSRunning.Elapsed += new ElapsedEventHandler(OnTimeOutDDSRunning);
            m_TimeOutDDSRunning.Interval = TIMEOUT_DDS_RUNNIG;
            // One-shot: it fires once per Start, and Send restarts it.
            m_TimeOutDDSRunning.AutoReset = false;
            m_TimeOutDDSRunning.Enabled = false;


            m_Diag = new Diag();
            m_Diag.Start(@"Protocol.dll", @"DAP Controller", @"DECT Manager", @"DECT Manager");
                
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        // Tells you if the DDS is working properly
        public bool DDSIsRunning
        {
            get
            {
                return m_DdsRunning;
            }
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        // Tells you if buffer is empty -> returns true
        public bool IsReceivedBufferEmpty
        {
            get
            {
                int i;

                try
                {
                    // Throws on a closed socket, and throws NullReferenceException before the
                    // first Open. In both cases the exception is logged and the getter answers
                    // false.
                    i = m_Socket.Available;
                }
                catch (Exception exc)
                {
                    m_Diag.Exception("Protocol.IsReceivedBufferEmpty EXCEPTION:" + exc);
                    return false;   
                }

                return (i == 0);
            }
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        public static Protocol Instance()
        {
            // The lock makes sure threads calling at the same time share one instance.
            lock (typeof(Protocol))
            {
                if (m_Protocol == null)
                {
                    m_Protocol = new Protocol();
                }
            }
            return m_Protocol;
        }
        /// <summary>
        /// ipTimeToLive sets how far the multicast messages are spread. Ref MSDN Winsock description.
        /// Sets the IP_MULTICAST_TTL socket option to limit the number of routers a packet can pass. 
        /// Valid instance of values: 
        ///     0 = limit to local host, 
        ///     1 = limit to local subnet, 
        ///     255 = unrestricted
    	/// </summary>
        /// <param name="receivePort"></param>
        /// <param name="ipTimeToLive"></param>
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        public void Open(int receivePort, int ipTimeToLive)
        {
            
            string methodName = @"Protocol.Open, Receive Port: " + receivePort;
            m_Diag.Event(methodName);

            lock (this)
            {
                // The port and TTL are stored even when the socket is already open, so a later
                // ReOpen uses the newest values.
                m_receivePort = receivePort; // used for ReOpen, if needed (because of connectionReset).
                m_ipTimeToLive = ipTimeToLive;

                // When already open, the call only updates the stored values; the live socket
                // keeps its options.
                if (!m_IsOpen)
                {
                    m_Socket = new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
                    IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, receivePort);
                    // Binds to every local address. The same socket both receives and sends, so
                    // replies come back to receivePort.
                    m_Socket.Bind(ipEndPoint);

                    m_Socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.MulticastTimeToLive, m_ipTimeToLive);

                    m_Socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveBuffer, 80000);

                    // The first receive is posted before m_IsOpen is set, and both happen inside
                    // the lock.
                    BeginReceive();
                    m_IsOpen = true;
                }
           }
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        private void ReOpen()
        {
            string methodName = @"Protocol.ReOpen, Receive Port: " + m_receivePort;
            m_Diag.Event(methodName);

            Open(m_receivePort,m_ipTimeToLive);
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        private void BeginReceive()
        {
            // Each receive gets a fresh buffer. Receive copies the bytes read out of it before
            // posting the next one.
            m_bytesReceived = new byte[BUFFER_SIZE_RECEIVED_DATA];
            // The callback is static, so the instance travels as the async state and DataReceived
            // casts it back.
            m_Socket.BeginReceive(m_bytesReceived, 0, BUFFER_SIZE_RECEIVED_DATA, SocketFlags.None, new AsyncCallback(DataReceived), this);
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        public void Close()
        {
            lock (this)
            {
                // Closing ends the pending receive. Its callback then runs, and any exception from
                // EndReceive lands in Receive's catch blocks. The timer is not stopped.
                m_Socket.Close();
                m_IsOpen = false;

                m_Diag.Event("Protocol.Close, Close socket to DDS");
            }
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        public string GetStatusText()
        {
            return m_StatusText;
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        // Sends message to dds
        public bool Send(ProtocolMessage message, IPEndPoint ipEndPoint)
        {
            string msg;

            try
            {
                // This reopen is what brings the socket back after an error closed it.
                if (!m_IsOpen)
                {
                    ReOpen();
                }

                lock (this)
                {
                    // An empty slot or the same object is accepted; the same object means a
                    // resend. A different message with this ID throws a plain Exception, which
                    // these catch blocks do not handle, so it reaches the caller.
                    if (m_ProtocolMessages[message.InvokeID()] == null) // Not in use
                    {
                    }
                    else if (m_ProtocolMessages[message.InvokeID()] == message) // Already added, going to be sent again
                    {
                    }
                    else
                    {
                        throw new Exception("InvokeID:" + message.InvokeID() + " already is use !!");
                    }
                }               
                lock (this)
                {
                    m_Diag.Trace(Diag.TrlProtocol, " Protocol.Send: Locked...ThreadID:" + System.Threading.Thread.CurrentThread.ManagedThreadId);

                    msg = "Protocol.Send, To:" + ipEndPoint.Address + ":" + ipEndPoint.Port + ", " + message.GetDescription();
                    m_Diag.Trace(Diag.TrlProtocol, msg);
                    
                    // The message is registered before SendTo, so a reply that arrives at once
                    // finds its slot.
                    m_ProtocolMessages[message.InvokeID()] = message;
                    m_Socket.SendTo(message.GetBytes(), ipEndPoint);

                    // The timer starts only if it is idle and the DDS is still considered running.
                    // Once the DDS is marked down, sends do not restart it until a receive sets
                    // the flag true again.
                    if (!m_TimeOutDDSRunning.Enabled && m_DdsRunning == true)
                    {
                        m_TimeOutDDSRunning.Start();
                    }
                }
                m_Diag.Trace(Diag.TrlProtocol, " Protocol.Send(): End Locked...ThreadID:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
              
            }
            catch (SocketException exc)
            {
                msg = "Protocol.Send, EXCEPTION: " + exc;
                m_Diag.Exception(msg);
                m_StatusText = exc.Message;
                Close();
                return false;
            }
            catch (System.ObjectDisposedException exc2)
            {
                msg = "Protocol.Send, EXCEPTION: " + exc2;
                m_Diag.Exception(msg);
                m_StatusText = exc2.Message;
                Close();
                return false;
            }

            
            return true;
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        public bool Has(ProtocolMessage message)
        {
            lock (this)
            {
                if (m_ProtocolMessages[message.InvokeID()] != null && m_ProtocolMessages[message.InvokeID()] == message)
                {
                    return true;
                }
            }
            return false;
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        // Called when a message is received
        private static void DataReceived(IAsyncResult ar)
        {
            Protocol protocol;
            // Holds one shared lock around the cast and Receive, so receive callbacks run one at a
            // time.
            lock (typeof (int))
            {
                m_Diag.Trace(Diag.TrlProtocol, " Protocol.DataReceived(): Locked...ThreadID:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
                protocol = (Protocol)ar.AsyncState;
                protocol.Receive(ar);
            }
            m_Diag.Trace(Diag.TrlProtocol, " Protocol.DataReceived(): End Locked...ThreadID:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        private void Receive(IAsyncResult ar)
        {
            try
            {
                ProtocolMessage protocolMessage = null;
                ResponseData responseData = new ResponseData();

                lock (this)
                {
                    m_Diag.Trace(Diag.TrlProtocol, " Protocol.Received(): Locked...ThreadID:" + System.Threading.Thread.CurrentThread.ManagedThreadId);

                    // Any arriving data, even a zero-length or unmatched datagram, cancels the
                    // pending timeout.
                    if(m_TimeOutDDSRunning.Enabled)
                    {
                        m_TimeOutDDSRunning.Stop();
                    }

                    int bytesRead = m_Socket.EndReceive(ar);
                    byte[] bytes = new byte[bytesRead];
                    Array.Copy(m_bytesReceived, bytes, bytesRead);
                    // The next receive is posted before the datagram is checked, so the loop goes
                    // on even when the method returns early for zero bytes.
                    BeginReceive();
                    if (bytesRead == 0)
                    {
                        String tmpDataMsg = "Protocol.Receive, EndReceive returned Zero";
                        m_Diag.Exception(tmpDataMsg);
                        return;
                    }
                    UInt16 invokeID = 0;
                    // Analyze fills invokeID. When it returns false the datagram is only traced
                    // and no handler runs.
                    if (responseData.Analyze(bytes, bytesRead, ref invokeID))
                    {
                        if (m_ProtocolMessages[invokeID] != null)
                            protocolMessage = m_ProtocolMessages[invokeID];
                        else
                        {
                            string tmp = "Protocol.Receive, ERROR:ProtocolMessage " + invokeID + " was not found !";
                            m_Diag.Exception(tmp);
                        }
                    }
                    else
                    {
                        m_Diag.Trace(Diag.TrlProtocol, String.Format("Protocol.Received(): msg with invokeID {0} skipped", invokeID));
                    }
                }
                m_Diag.Trace(Diag.TrlProtocol, " Protocol.Receive(): End Locked...ThreadID:" + System.Threading.Thread.CurrentThread.ManagedThreadId);

                // The handler runs after lock(this) is released, so other threads can Send or
                // Remove while it runs. The outer receive lock is still held.
                if (protocolMessage != null)
                    protocolMessage.ResponseReceived(responseData);

                m_StatusText = string.Empty;
                // Any datagram that got this far marks the DDS as running, even after a timeout
                // had cleared the flag.
                m_DdsRunning = true; // DDS is running
            }
            catch (SocketException exc)
            {
                string msg = "Protocol.Receive, SOCKET EXCEPTION:" + exc;
                m_Diag.Exception(msg);

                /* check if dds running - if it is already running => a socket closure has actually happened, 
                 * we can not stop the running anyway...
                 */

                ServiceController svc = new ServiceController("DAP Controller (DDS)");
                try
                {
                    // A stopped service means the socket error came from the DDS being down. A
                    // running service leaves the flag true and shows the socket error.
                    if (!svc.Status.Equals(ServiceControllerStatus.Running))
                    {
                        m_StatusText = "DDS service is not running";
                        m_DdsRunning = false; // DDS is not running
                    }
                    else
                    {
                        m_StatusText = exc.Message;             
                        m_DdsRunning = true; // DDS running
                    }
                }
                catch (Exception svcExc)
                {
                    m_Diag.Exception("Protocol.Receive, EXCEPTION: " + svcExc);
                    // If the service cannot be queried, only the status text changes, and
                    // m_DdsRunning keeps its value.
                    m_StatusText = exc.Message;
                }
                finally
                {
                    svc.Dispose();
                }

                // No receive is posted after this. Receiving resumes only when the next Send
                // reopens the socket.
                Close();
            }
            catch (Exception exc)
            {
                string msg = "Protocol.Receive, EXCEPTION: " + exc;
                m_Diag.Exception(msg);
                m_StatusText = exc.Message;

                Close();
            }
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        private void OnTimeOutDDSRunning(Object sender, ElapsedEventArgs eventArgs)
        {
            lock (this)
            {
                m_TimeOutDDSRunning.Stop();
                m_Diag.Event("Protocol.OnTimeOutDDSRunning: DDS is not running properly. No message was received in the last (1) minute.");
                // The flag stays false until a later receive resets it, and while it is false Send
                // does not restart the timer.
                m_DdsRunning = false; // DDS is not running
            }
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        public void Remove(ProtocolMessage message)
        {
            // Takes no lock. Clearing the slot lets GetInvokeID hand this ID out again.
            m_ProtocolMessages[message.InvokeID()] = null; // remove the ProtocolMessage again

        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        public ushort GetInvokeID()
        {
            // Moves to the next free nonzero ID and wraps from 65535 past 0 to 1. For example, if
            // 5 is current and 6 is taken, it returns 7. The ID is not reserved until Send stores
            // a message there. If all 65535 nonzero slots are taken, the loop does not end.
            lock (this)
            {
                // Wrapping
                do
                {
                    m_InvokeID++;
                    if (m_InvokeID == 0)
                    {
                        m_InvokeID++;
                    }
                }
                while (m_ProtocolMessages[m_InvokeID] != null);
                
                return m_InvokeID;
            }
        }
        //-----------------------–-----–-----–-----–-----–-----–-----–--
        public static Diag GetDiag()
        {
            // Gives other classes the logger created by the singleton's constructor.
            return m_Diag;
        }
    }
}
