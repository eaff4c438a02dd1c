using System;
using System.IO;
using System.Collections;
using CALTETIX.FWU.Common;


namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Class <B>ServerManagement</B> handles communication and session establishment
	/// between the FWU Service and the FWU agents.
	/// </summary>
	public class ServerManagement
    {
        /// <summary>
        /// Raised asynchronously when a message cannot be sent or gets no response in time; it
        /// carries only the DNR.
        /// </summary>
        public event MessageFailedEventHandler timeoutOccured;
		public event MessageReceivedEventHandler messageReceived;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerManagement()
        {
			serverCollection	= new ServerCollection();
			// At most one outstanding message is kept per DNR; a newer send to the same DNR
			// replaces the older one.
			protocolMessages	= Hashtable.Synchronized(new Hashtable());
			diag				= Diag.Instance();
            confirmedServiceCalls = ArrayList.Synchronized(new ArrayList());

            // Delegate for the async's call
            timeoutEventProcessed = new AsyncCallback(OnTimeoutEventProcessed);
            diag.Trace(Diag.TraceLevels.Transport, "New ServerManagement instance created");
        }

		/// <summary>
        /// Send a message to the FWU Agent.
        /// </summary>
        /// <param name="dnr">DNR that identifies the client</param>
        /// <param name="address">Virtual IP address to send the message to</param>
        /// <param name="port">port number</param>
        /// <param name="message">Transparent data message</param>
        public void SendMessage(string dnr, string address, int port, System.IO.MemoryStream message)
        {
            this.SendMessage(dnr, address, port, message, this.defaultTimeoutPeriod, this.defaultMaxRetries);
        }

        /// <summary>
        /// Overload to send a message to the FWU agent with signaling of the timeout period
        /// </summary>
        /// <param name="dnr">DNR that identifies the client</param>
        /// <param name="address">Virtual IP address to send the message to</param>
        /// <param name="port">port number</param>
        /// <param name="message">Transparent data message</param>
        /// <param name="timeout">timeout interval value</param>
        public void SendMessage(string dnr, string address, int port, System.IO.MemoryStream message, int timeout)
        {
            this.SendMessage(dnr, address, port, message, timeout, this.defaultMaxRetries);
        }

        /// <summary>
        /// Overload to send a message to the FWU agent with signaling of the timeout period and number of max retries
        /// </summary>
        /// <param name="dnr">DNR that identifies the client</param>
        /// <param name="address">Virtual IP address to send the message to</param>
        /// <param name="port">port number</param>
        /// <param name="message">Transparent data message</param>
        /// <param name="timeout">timeout interval value</param>
        /// <param name="maxRetries">Maximum number of retries if the timer expires</param>
        public void SendMessage(string dnr, string address, int port, System.IO.MemoryStream message, int timeout, int maxRetries)
        {

            string tm;
            tm = "Sending message to " + dnr + " on " + address + ":" + port;
            this.diag.Trace(Diag.TraceLevels.Transport, tm);

            // Store the sent message in hash table
            string destination = address + ":" + port;
            ProtocolMessage pm = new ProtocolMessage(dnr, message, destination, timeout, maxRetries);
            // The timeout event fires once the message's own timer expires, under whatever retry
            // rules ProtocolMessage applies.
            pm.timeoutOccured += new EventHandler(OnTimeoutOccured);

            // If there already exists a message to same server that is sent, but no response has been received yet
            // then remove and stop the timer of the previous.
            ProtocolMessage oldMessage = (ProtocolMessage) protocolMessages[dnr];
            // The old timer is stopped before removal so that it cannot raise a timeout for a
            // request that has been superseded.
            if (oldMessage != null)
            {
                oldMessage.StopTimer();
                protocolMessages.Remove(dnr);
            }

            protocolMessages.Add(dnr, pm);

            Send(pm, true);
        }

        /// <summary>
        /// Called when a message has been received and the protocol management
        /// must remove the previously sent message from its internal list.
        /// </summary>
        /// <param name="dnr">DNR (EUI-64) that identifies the server instance</param>
        /// <param name="serviceCall">Service call response</param>
        public void MessageReceived(string dnr, CALTETIX.FWU.Service.FWUServiceResponse serviceCall)
        {
			diag.Trace(Diag.TraceLevels.Transport, "Response received for DNR: " + dnr);

			ProtocolMessage pm = (ProtocolMessage) protocolMessages[dnr];
			// A response with no outstanding message, such as one arriving late after a timeout,
			// is ignored without touching the counts.
			if (pm != null)
			{
				pm.StopTimer();

				// Remove the message from the list
				protocolMessages.Remove(dnr);

                if (serviceCall == FWUServiceResponse.FWUServiceCallReleaseIndication ||
                    serviceCall == FWUServiceResponse.FWUServiceCallSetupConfirm)
                {
                    Server server = serverCollection.Find(pm.Destination);
                    if (server != null)
                    {
                        lock (server)
                        {
                            switch (serviceCall)
                            {
                                case FWUServiceResponse.FWUServiceCallReleaseIndication:
                                    // Client reference is removed when service call is released
                                    // Verify first, that the initial setup has been confirmed, otherwise do not remove client reference
                                    if (confirmedServiceCalls.Contains(pm.Dnr) == true)
                                    {
                                        server.RemoveClient();
                                        if (confirmedServiceCalls.Contains(pm.Dnr))
                                            confirmedServiceCalls.Remove(pm.Dnr);
                                        break;
                                    }
                                    break;

                                case FWUServiceResponse.FWUServiceCallSetupConfirm:
                                    // Client reference is added only once
                                    if (confirmedServiceCalls.Contains(pm.Dnr) == false)
                                    {
                                        confirmedServiceCalls.Add(pm.Dnr);
                                        server.AddClient();
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
			}
        }
        /// <summary>
        /// Removes all outstanding messages when they have not received a confirmation
        /// </summary>
        public void RemoveAllOutstandingMessages()
        {
            // Enumerating the synchronized Hashtable is not itself locked: its SyncRoot keeps a
            // timeout from removing an entry meanwhile.
            lock (protocolMessages.SyncRoot)
            {
                foreach (DictionaryEntry d in protocolMessages)
                {
                    ProtocolMessage pm = (ProtocolMessage)d.Value;
                    pm.StopTimer();
                }

                protocolMessages.Clear();
            }
        }


        /// <summary>
        /// Stop and teardown connections to clients.
        /// </summary>
        public void StopServers()
        {
            diag.Event(this.GetType().Name + ": Stopping servers");
            serverCollection.RemoveAll();
        }

        /// <summary>
        /// Executes a send operation. Looking up if there already exists a connection allocated for
        /// the endpoint of the connection. If no connection exists, then one is created of
        /// class Server.
        /// </summary>
        /// <param name="protocolMessage"></param>
        /// <param name="newMessage"></param>
		private void Send(ProtocolMessage protocolMessage, bool newMessage)
        {
            Server server = null;
            // The find and the add share one lock so that two concurrent sends to a new endpoint
            // do not create two connections.
            lock (serverCollection)
            {
                // Find client connection
                server = serverCollection.Find(protocolMessage.Destination);
                if (server == null)
				{
					server = new Server(protocolMessage.Destination);

					// Listen for connection failure or message received events
					server.connectionFailed	+= new EventHandler(OnConnectionFailed);					
                    server.messageReceived		+= new MessageReceivedEventHandler(OnMessageReceived);

                    serverCollection.Add(server);
                }
            }

            // Locking the server serializes the connect check with the client count changes made
            // under the same lock.
            lock (server)
            {
                // Check if client is already connected
                if (server.IsConnected == false)
                {
                    server.OpenConnection();
                }
            }

            // Note that we do not have to store reference to the client connection
            // since our hash table contains this reference.
            if (server.IsConnected == true)
            {
                // The response timer starts only once the connection is open, and before the send,
                // so that a response arriving at once finds it running and stops it.
                protocolMessage.StartTimer();
                server.Send(protocolMessage.Message);
                return;
            }

            // At this point the sending failed
            protocolMessages.Remove(protocolMessage.Dnr);
			MessageFailedEventArgs timeoutEvent = new MessageFailedEventArgs(protocolMessage.Dnr);
			timeoutOccured.BeginInvoke(this, timeoutEvent, timeoutEventProcessed, timeoutOccured);
        }
	
		/// <summary>
		/// Called when timeout time has been reached. Then the message is immediately removed from the hash table.
		/// </summary>
		/// <param name="sender">Object reference</param>
		/// <param name="e">Event arguments</param>
		private void OnTimeoutOccured(object sender, EventArgs e)
        {
            ProtocolMessage protocolMessage = (ProtocolMessage) sender;

			string td = "Message timeout reached for DNR: " + protocolMessage.Dnr;
			diag.Event(td);

			protocolMessage.StopTimer();
            protocolMessages.Remove(protocolMessage.Dnr);

            // Decrease number of client connections to server
            Server server = serverCollection.Find(protocolMessage.Destination);
            if (server != null)
            {
                lock (server)
                {
                    // A timed-out call that was confirmed releases its client count, so the idle
                    // timer can close the connection.
                    if (confirmedServiceCalls.Contains(protocolMessage.Dnr))
                    {
                        confirmedServiceCalls.Remove(protocolMessage.Dnr);
                        server.RemoveClient();
                    }
                }
            }

			MessageFailedEventArgs timeoutEvent = new MessageFailedEventArgs(protocolMessage.Dnr);
			timeoutOccured.BeginInvoke(this, timeoutEvent, timeoutEventProcessed, timeoutOccured);
        }

        /// <summary>
        /// Client connection failure. Remove references to the connection.
        /// </summary>
        /// <param name="sender">Sender </param>
        /// <param name="e">Unused</param>
        private void OnConnectionFailed(Object sender, EventArgs e)
        {
			// Relies on Server.ToString() producing the same endpoint string it was added under;
			// an unmatched key removes nothing.
			serverCollection.Remove(sender.ToString());
        }
		
		/// <summary>
		/// Called when a connection has received a message.
		/// </summary>
		/// <param name="sender">Object reference</param>
		/// <param name="eventInfo">Event arguments containing the received message</param>
		private void OnMessageReceived(object sender, MessageReceivedEventArgs eventInfo)
		{
			// Runs on the thread pool thread that Server's BeginInvoke uses; with no subscriber
			// this throws inside that async call.
			messageReceived(this, eventInfo);
		}

		/// <summary>
		/// Callback called when event handling has terminated.
		/// </summary> 
		/// <param name="state">Result of the async operation.</param>
		private void OnTimeoutEventProcessed(IAsyncResult state)
		{
			// Retrieve the delegate.
			MessageFailedEventHandler del = (MessageFailedEventHandler) state.AsyncState;

            // Ends the async call.
            del.EndInvoke(state);
		}

		/// <summary>
		/// Member variables.
		/// </summary>
		private readonly int defaultTimeoutPeriod = 130;
		private readonly int defaultMaxRetries = 5;
        private ArrayList confirmedServiceCalls;    // List of service calls that have been confirmed successful, to indicate that client has been added
        private	ServerCollection		serverCollection;
		private Hashtable				protocolMessages;
		private	Diag					diag;
		private AsyncCallback			timeoutEventProcessed;	// Async event handler
    }
}
