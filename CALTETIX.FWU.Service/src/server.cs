using System.Net.Sockets;
using System.Net;
using System;
using System.Timers;
using System.Collections;
using System.Runtime.InteropServices;
using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Service
{
    /// <summary>
    /// Holds one TCP connection to a device agent at a fixed "ipaddress:port" endpoint, counts the
    /// service calls running over it and closes it after ConnectionInactivityTimeOut when no call
    /// is active.
    /// </summary>
    public class Server: IDisposable
    {
		public event MessageReceivedEventHandler messageReceived;
		public event EventHandler connectionFailed;

		/// <summary>
		/// Returns the value that indicates the state of SOCKET (True/False).
		/// </summary>
        public bool IsConnected
        {
            get { return isOpen; }
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="destination">A string in the form "ipaddress:port" that specifies the destination of the connection. </param>
		public Server(string destination)
		{
            connectionSyncRoot = new object();
			isOpen = false;
			bytesRead = 0;
			bytesReceived = new byte[BufferSizeReceivedData];
			buffer = new ArrayList();
            clients = 0;

            // Remote server
            string[] endPointToken = destination.Split(new Char[] {':'}, 2);
            // Only the first ':' splits, so the text after it must be a plain integer port; a
            // missing port or an IPv6 text makes this constructor throw.
            remoteEP = new IPEndPoint(IPAddress.Parse(endPointToken[0]), Convert.ToInt32(endPointToken[1]));

			// Debugger
			diag = Diag.Instance();

			// Delegate for the async call
			eventProcessed = new AsyncCallback(OnEventProcessed);
		}

        /// <summary>
        /// Overrides the base method the provide a nicer presentation of the instance.
        /// </summary>
        /// <returns>Representation of the object as a string</returns>
        public override string ToString()
        {
            // ToString() is the key ServerCollection stores this instance under and the key
            // connectionFailed handlers remove it by, so it must equal the destination string used
            // to look it up.
            if (remoteEP != null)
            {
                return remoteEP.ToString();
            }

            return String.Empty;
        }

		/// <summary>
		/// Opens a connection to the specified remote ip endoint.
		/// </summary>
        public void OpenConnection()
		{
			string tm = "Connection attempt, Address: " + remoteEP.Address + ", Port" + remoteEP.Port;
			diag.Trace(Diag.TraceLevels.Transport, tm);

			try
			{		
				// A previous socket is shut down before a new one is made so that only one receive
				// loop ever owns the buffers of this instance.
				if (socket != null && socket.Connected)
				{
					socket.Shutdown(SocketShutdown.Both);
                    System.Threading.Thread.Sleep(10);
					socket.Close();
					socket = null;
					GC.Collect();
				}

				// Create socket;
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

				// Connect to the remote endpoint.
				socket.Connect(remoteEP);
                // isOpen is set only after Connect succeeds; DataReceived drops any callback that
                // arrives while it is false.
                isOpen = true;
                // A fresh connection starts with no counted service calls, because counts from the
                // previous socket no longer apply.
                clients = 0;

                // The receive loop starts here and then restarts itself from DataReceived after
                // each block of data it processes.
                BeginReceive();

            }
			catch(SocketException e)
			{
				// A failed connect leaves isOpen false, so the caller sees IsConnected == false
				// and reports the message as failed.
				if (!isOpen && socket != null)
				{
					socket.Close();
					socket = null;
				}
				ReportConnectionFailed(e.Message);
			}
		}

		/// <summary>
		/// Closes connection, if open.
		/// </summary>
        public void CloseConnection()
		{
			if (socket != null && socket.RemoteEndPoint != null)
			{
				diag.Trace(Diag.TraceLevels.Transport, "Closing connection to " + socket.RemoteEndPoint.ToString());
			}

            // The lock and the isOpen check together make closing idempotent when the idle timer,
            // a failure report and Dispose race each other.
            lock (connectionSyncRoot)
            {
                if (isOpen)
                {
                    isOpen = false;
                    if (socket != null)
                    {
                        try
                        {
                            socket.Shutdown(SocketShutdown.Both);
                        }
                        catch (SocketException e)
                        {
                            diag.Exception(e);
                        }
                        socket.Close();
                        socket = null;
                        GC.Collect();
                    }
                }
            }
		}

		/// <summary>
		/// Send a message to the remotely connected device.
		/// </summary>
		/// <param name="message"></param>
        public void Send(System.IO.MemoryStream message)
		{
			try
			{
				// Send does not lock; when the reopen fails, socket is still null and the
				// NullReferenceException below is caught and logged only.
				if (socket == null)
				{
					diag.Event("Null socket ... reopening connection");
					this.OpenConnection();
                }

                // With no active service call the idle timer is restarted on every send, so an
                // idle connection closes 15000 ms after the last send.
                if (clients <= 0)
                {
                    InitializeShutDownTimer(ConnectionInactivityTimeOut, true);
                }

				diag.Trace(Diag.TraceLevels.Transport, "Sending message to " + socket.RemoteEndPoint.ToString());

				// Create byte array
                System.IO.MemoryStream messageToSend = AddMessageHeader(message);

                messageToSend.Seek(0, System.IO.SeekOrigin.Begin);

				string tm = "Message to send to " + socket.RemoteEndPoint.ToString() + "\n";
                for (int i = 0; i < messageToSend.Length; i++)
				{
                    tm += String.Format(" {0:X2}", messageToSend.ReadByte());
				}
				diag.Trace(Diag.TraceLevels.FWUProtocol, tm);

                // The send completes asynchronously; a failure surfaces only in SendCallback's
                // log, and the caller has already started its response timer.
                socket.BeginSend(messageToSend.ToArray(), 0, (int)messageToSend.Length, SocketFlags.None, new AsyncCallback(SendCallback), socket);
			}
			catch(Exception e)
			{
				diag.Exception(e);
			}
		}
        /// <summary>
        /// Increments the number of FWU agent clients connected to the server
        /// </summary>
        public void AddClient()
        {
            System.Threading.Interlocked.Increment(ref clients);
            diag.Trace(Diag.TraceLevels.Transport, "FWU Agent@" + ToString() + ", has: " + clients + " active service calls.");
            // An active service call stops the idle timer without restarting it, so the connection
            // stays open while any call is counted.
            InitializeShutDownTimer(ConnectionInactivityTimeOut, false);
        }

        /// <summary>
        /// Decrements the number of FWU agent clients connected to the server
        /// </summary>
        public int RemoveClient()
        {
            // The count is clamped back to 0 below, so extra releases never leave it negative; the
            // clamp itself is not atomic.
            System.Threading.Interlocked.Decrement(ref clients);
            if (clients <= 0)
            {
                // The last release arms the idle timer; the connection closes 15000 ms later
                // unless AddClient stops it first.
                InitializeShutDownTimer(ConnectionInactivityTimeOut, true);
                clients = 0;
            }
            diag.Trace(Diag.TraceLevels.Transport, "FWU Agent@" + ToString() + ", has: " + clients + " active service calls.");
            return clients;
        }

        /// <summary>
        /// Initializes the shut down timer to the configured timeout period for the server connection
        /// </summary>
        /// <param name="timeOut">timeout interval value</param>
        /// <param name="shouldStart">Indicates if the timer should be started, when it is created</param>
        private void InitializeShutDownTimer(int timeOut, bool shouldStart)
        {
            int interval = timeOut;

            // A non-positive timeout falls back to the 15000 ms default.
            if (interval <= 0)
            {
                interval = ConnectionInactivityTimeOut;
            }

            // Timer can be dynamically changed. If it is already created, it is re-initalized.
            if (shutDownTimer != null)
            {
                shutDownTimer.Stop();
                diag.Trace(Diag.TraceLevels.Transport, "Shutdown timer@" + ToString() + ", stopped.");
                shutDownTimer.Interval = interval;
            }
            else
            {
                shutDownTimer = new Timer(interval);
                // A one-shot timer: each Start gives exactly one Elapsed, and the timer is only
                // ever re-armed by the calls above.
                shutDownTimer.AutoReset = false;
                shutDownTimer.Elapsed += new ElapsedEventHandler(OnShutDownTimerElapsed);
            }

            // Check if the timer should be started
            if (shouldStart == true)
            {
                shutDownTimer.Start();
                diag.Trace(Diag.TraceLevels.Transport, "Shutdown timer@" + ToString() + ", started.");
            }

        }

        /// <summary>
        /// Called when message is send to client
        /// </summary>
        /// <param name="ar"></param>
        private void SendCallback(IAsyncResult ar) 
        {
            try
            {
                // Complete sending the data to the remote device.
                Socket sendSocket = (Socket)ar.AsyncState;
                int bytesSent = sendSocket.EndSend(ar);
                diag.Trace(Diag.TraceLevels.Transport, bytesSent + " bytes were sent to " + sendSocket.RemoteEndPoint.ToString());
            }
            catch
            {
                diag.Exception("A message could not be sent to " + remoteEP.ToString());
            }
		}

        /// <summary>
        /// Handles the BeginReceive so that it is locked, otherwise during asynchronous read
        /// it is possible to re-enter this method which leads to a SocketException
        /// </summary>
        private void BeginReceive()
        {
            // Shares the lock with ProcessReceivedData so that a new receive is never posted while
            // the buffer is being parsed.
            lock (this)
            {
                // Reset buffer for reception of data
                bytesReceived = new byte[BufferSizeReceivedData];
                // Start the asynchronous read operation
                socket.BeginReceive(bytesReceived,
                                    0,
                                    BufferSizeReceivedData,
                                    SocketFlags.None,
                                    new AsyncCallback(DataReceived),
                                    null);
            }
        }

        /// <summary>
        /// Called when the asynchronous receipt of data is completed. Delegate, as a generic callback
        /// routine on the BackgroundThread, that is called when receipt of data is detected.
        /// </summary>
        /// <param name="asyncState">Result of the asynchronous operation</param>
		private void DataReceived(IAsyncResult asyncState)
		{
            if (isOpen == false)
            {
                return;
            }

			try
			{
				diag.Trace(Diag.TraceLevels.Transport, "Data received from " + socket.RemoteEndPoint.ToString());
				bytesRead = (int) socket.EndReceive(asyncState);
	
				// A zero-byte read means the peer closed its side; the loop stops without posting
				// another receive, and the connection is closed and reported as failed.
				if (bytesRead <= 0)
				{
					ReportConnectionFailed("Nothing received");
					return;
				}

				// Parsing runs before the next receive is posted, so bytesReceived and bytesRead
				// are not overwritten while they are being copied.
				ProcessReceivedData();

                BeginReceive();
			}
			catch(SocketException sx)
			{
				ReportConnectionFailed(sx.Message);
			}
			catch(Exception e)
			{
				diag.Exception(e);
			}
		}

		/// <summary>
		/// Analyzes bytes received on the connection, checks protocol identifier and length.
		/// If the complete message is available within the internal buffer, it is sent to
		/// the registered delegate. Note that this method must handle multiple messages received
        /// on one connection.
		/// </summary>
		private void ProcessReceivedData()
		{
            lock (this)
            {
                bool deleteExecuted = false;        // Indicates if anything was deleted in the while loop
                // The header is the 3-byte identifier plus 1 length byte, 4 bytes in all; a frame
                // is 4 + N bytes, where N is at most 255.
                int protocolHeaderLength = protocolIdentifier.Length + Marshal.SizeOf(typeof(byte));

			    // Append the new data to the buffer
			    byte[] receivedData = new byte[bytesRead];
			    Array.Copy(bytesReceived, receivedData, bytesRead);
			    buffer.AddRange(receivedData);
			
			    // Execution loop that processes protocol identifier and length of the received data
			    do
			    {
				    deleteExecuted = false;
				    byte dataLength = 0;

				    // While fewer than 4 bytes are buffered, or a frame is incomplete, the loop
				    // ends and the bytes are kept for the next receive.
				    if (buffer.Count >= protocolHeaderLength)
				    {
					    bool validIdentifier = true;
					    for (int i=0; i < protocolIdentifier.Length && validIdentifier != false ; i++)
					    {
						    // Leading bytes are compared one at a time against the identifier; a
						    // mismatch discards one byte, so the parser realigns on the next
						    // identifier.
						    validIdentifier = (byte)buffer[i] == protocolIdentifier[i];
					    }	

					    if (validIdentifier == true)
					    { 
						    // Protocol identifier is OK, continue
						
						    // Protocol length is identifier (3 bytes) + 1 byte for number of bytes that follows
						    dataLength = (byte)buffer[protocolIdentifier.Length];

						    // Check if we have enough data for the complete message
						    if (buffer.Count >= (dataLength + protocolHeaderLength))
						    {
                                // Trace all received data
                                try
                                {
                                    string tm = "Response received from " + socket.RemoteEndPoint.ToString() + "\n";
                                    for (int i = 0; i < (protocolHeaderLength + dataLength); i++)
                                    {
                                        tm += String.Format(" {0:X2}", (byte)buffer[i]);
                                    }
                                    diag.Trace(Diag.TraceLevels.FWUProtocol, tm);
                                }
                                catch (Exception e)
                                {
                                    this.diag.Exception(e);
                                }

							    byte[] newMessage = new byte[(int)dataLength];
							    buffer.CopyTo(protocolHeaderLength, newMessage, 0, (int)dataLength);

							    buffer.RemoveRange(0, protocolHeaderLength + dataLength);

							    // Data contains first received valid message
							    deleteExecuted = true;

							    // Report message received
							    MessageReceivedEventArgs messageInfo = new MessageReceivedEventArgs(new System.IO.MemoryStream(newMessage));
							    // Subscribers run on the thread pool and are not awaited, so two
							    // frames from one connection may be handled out of order; with no
							    // subscriber this line throws.
							    messageReceived.BeginInvoke(this, messageInfo, eventProcessed, messageReceived);
  						    }
					    }
					    else
					    {
						    // Protocol identifier is wrong, delete the offending byte
						    buffer.RemoveRange(0, 1);
						    // Setting the flag keeps the loop going so that several frames in one
						    // read, or junk before a frame, are all consumed.
						    deleteExecuted = true;
					    }
				    }
			
			    } while (deleteExecuted);
            }
		}

		/// <summary>
		/// Called if session is lost or do not exist.
		/// </summary>
		/// <param name="exceptionMessage">Exception message</param>
		private void ReportConnectionFailed(string exceptionMessage)
		{
			diag.Exception(exceptionMessage);

			if (socket != null && socket.RemoteEndPoint != null)
			{
				diag.Trace(Diag.TraceLevels.Transport, "Connection to " + socket.RemoteEndPoint.ToString() + " has failed");
            }
			
			// The connection is closed before subscribers hear of the failure, so a handler that
			// removes this instance sees it already closed.
			CloseConnection();

            connectionFailed(this, null);
		}

        /// <summary>
        /// Adds the header information to transparent data message received and returns the 
        /// complete message as an array of bytes.
        /// </summary>
        /// <param name="message">Transparent data message</param>
        /// <returns>Complete message ready to be sent</returns>
        private System.IO.MemoryStream AddMessageHeader(System.IO.MemoryStream message)
        {
            System.IO.MemoryStream completeMessage = new System.IO.MemoryStream();
            
            completeMessage.Write(protocolIdentifier, 0, protocolIdentifier.Length);
            // The length is cast to one byte, so a payload longer than 255 bytes gets a wrong
            // length value and the receiver misframes it.
            completeMessage.WriteByte((byte)message.Length);
            message.WriteTo(completeMessage);

            return completeMessage;
        }

		/// <summary>
		/// Callback invoked when all events that have subscribed to the event have been 
		/// processed. Better performance is acquired here as we do not have to wait for all subscribers to finish.
		/// </summary>
		/// <param name="state">Result of the asynchronous operation</param>
		private void OnEventProcessed(IAsyncResult state)
		{
			// Retrieve the delegate.
			MessageReceivedEventHandler del = (MessageReceivedEventHandler) state.AsyncState;
			
			// Ends the async call.
			del.EndInvoke(state);
		}

        /// <summary>
        /// Shut down timer event that signals that the specified time has elapsed. If no active service calls 
        /// exists at the point of the time event, the connection is closed.
        /// </summary>
        /// <param name="sender">Sender that generated the event</param>
        /// <param name="e">Event arguments</param>
        private void OnShutDownTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Checking again at expiry keeps the connection open if a service call was added after
            // the timer was started.
            if (clients <= 0)
            {
                diag.Trace(Diag.TraceLevels.Transport, "Shuting down FWU connection@" + ToString() + ", due to no active service calls.");
                this.CloseConnection();
                clients = 0;
            }
        }

		#region IDisposable Members
		/// <summary>
		/// Dispose the connection if the method is called explicitly.
		/// </summary>
        public void Dispose()
		{
			CloseConnection();
		}

		#endregion
		// Member variables
		// =================================================================
        private Timer shutDownTimer;            // Shut down timer
        private volatile bool isOpen;           // Indicates the state of the SOCKET
		private	IPEndPoint remoteEP;			// Ip endpoint
		private	Socket socket;					// Client SOCKET
		private int bytesRead;					// Number of bytes that are read
		private byte[] bytesReceived;			// Bytes received
		private ArrayList buffer;				// Buffer that sums up all messages
		private	Diag diag;						// Debugger
		private AsyncCallback eventProcessed;	// Async event handler
        private readonly int ConnectionInactivityTimeOut = 15000;   // Timeout value in milliseconds. The specified time value (15 seconds) indicates
                                                                    // an acceptable time period for TCP connection to stay open after the last service call.
		private readonly int BufferSizeReceivedData = 1024;			// Number of bytes for receive data buffer
		private readonly byte[] protocolIdentifier = new byte[] {0x46, 0x55, 0x16};		// Protocol identifier for FWU
        private int clients;                    // The number of FWU Windows agents connected to the server

		// Lock object for closing the connection
		private object connectionSyncRoot;
	}
}
