using System;
using System.Collections;
using System.IO;
using System.Reflection;

using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Serializes requests that are sent to the handsets and deserializes 
	/// the received responses, which are then passed on to the event handlers 
	/// registered for the different services.
	/// </summary>
	public class Serializer
	{
		/// <summary>
		/// The server management object to send messages from. The server management
		/// maintains the sockets and send messages hidden from the serializer.
		/// </summary>
		ServerManagement serverManagement;

		/// <summary>
		/// A map containing the event handlers for the different services.
		/// </summary>
		Hashtable responseHandlers;

		/// <summary>
		/// The serializer attribute for deserialization of a generic messages.
		/// </summary>
		SerializerAttribute genericMessageSerializer;

		/// <summary>
		/// The serializer attribute for deserialization of a generic responses.
		/// </summary>
		SerializerAttribute genericResponseSerializer;

		/// <summary>
		/// One callback serves every handler call; the handler travels in AsyncState so EndInvoke
		/// is called on the delegate that began it.
		/// </summary>
		AsyncCallback responseHandledCallback;

		/// <summary>
		/// The type of the serializer attribute used for the messages.
		/// </summary>
		readonly Type serializerType = typeof(TagLengthValueBinarySerializableAttribute);

		/// <summary>
		/// Delegate used for the sending of a message asynchronously.
		/// </summary>
		private delegate void AsyncSendMessage(string dnr, string address, int port, MemoryStream message);

		/// <summary>
		/// Delegate used for the sending of a message asynchronously.
		/// </summary>
		private delegate void AsyncSendMessageWithTimeout(string dnr, string address, int port, MemoryStream message, int timeout);

		Diag diag;

		/// <summary>
		/// Constructor for the Serializer. Instantiates all required objects.
		/// </summary>
		public Serializer()
		{
			serverManagement = new ServerManagement();
			// Received messages are deserialized on whatever thread raises messageReceived.
			serverManagement.messageReceived += new MessageReceivedEventHandler(OnMessageReceived);
			serverManagement.timeoutOccured += new MessageFailedEventHandler(OnTimeoutOccured);
			responseHandlers = new Hashtable();
			// Looked up by TagLengthValueBinarySerializableAttribute; if the type lacks it the
			// field is null, and Deserialize then does nothing while composing fails.
			genericMessageSerializer = Attribute.GetCustomAttribute(typeof(GenericMessage), serializerType) as SerializerAttribute;
			genericResponseSerializer = Attribute.GetCustomAttribute(typeof(GenericRequest), serializerType) as SerializerAttribute;
			responseHandledCallback = new AsyncCallback(ResponseHandled);
			diag = Diag.Instance();
			diag.Trace(Diag.TraceLevels.Transport, "Serializer instantiated");
		}

			#region Events

		/// <summary>
		/// Event definition for the event that is triggered when a sending fails and all attempts to resend 
		/// it have timed out.
		/// </summary>
		public event MessageFailedEventHandler messageFailed;

			#endregion

			#region Public methods

		/// <summary>
		/// Make it possible to specify a separate event handler for each service.
		/// </summary>
		/// <param name="operationID">The response for which the event handler should be triggered.</param>
		/// <param name="eventHandler">The event handler.</param>
		public void AddResponseHandler(FWUServiceResponse operationID, ResponseEventHandler eventHandler)
		{
			// The indexer replaces any handler already set, so each operation has at most one
			// handler.
			responseHandlers[operationID] = eventHandler;
		}

		/// <summary>
		/// Serializes the message and sends it to a handset using the specified IP endpoint.
		/// </summary>
		/// <param name="requestType">The opcode for the request type that is to be sent.</param>
		/// <param name="dnr">The DNR of the handset.</param>
		/// <param name="board">The board.</param>
		/// <param name="data">The data that is to be sent.</param>
		/// <param name="address">The IP-address on which the message shall be transmitted.</param>
		/// <param name="port">The port on which the message shall be transmitted.</param>
		public bool Serialize(FWUServiceRequest requestType, string dnr, byte board, Object data, string address, int port)
		{
			MemoryStream stream = new MemoryStream();

			// The whole message is built before anything is sent; on failure nothing goes out and
			// messageFailed has already been raised.
			if (ComposeMessageStream(requestType, dnr, board, data, stream))
			{
				// Send data
				AsyncSendMessage d = new AsyncSendMessage(serverManagement.SendMessage);
				// BeginInvoke returns at once and the send runs on the thread pool, so true only
				// means the message was composed. The delegate is passed as state so MessageSent
				// can call EndInvoke on it.
				d.BeginInvoke(dnr, address, port, stream, new AsyncCallback(MessageSent), d);
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Serializes the message and sends it to a handset using the specified IP endpoint.
		/// </summary>
		/// <param name="requestType">The opcode for the request type that is to be sent.</param>
		/// <param name="dnr">The DNR of the handset.</param>
		/// <param name="board">The board.</param>
		/// <param name="data">The data that is to be sent.</param>
		/// <param name="address">The IP-address on which the message shall be transmitted.</param>
		/// <param name="port">The port on which the message shall be transmitted.</param>
		/// <param name="timeout">How often after a time out the request shall be resent.</param>
		public bool Serialize(FWUServiceRequest requestType, string dnr, byte board, Object data, string address, int port, int timeout)
		{
			MemoryStream stream = new MemoryStream();

			if (ComposeMessageStream(requestType, dnr, board, data, stream))
			{
				// Send data
				AsyncSendMessageWithTimeout d = new AsyncSendMessageWithTimeout(serverManagement.SendMessage);
				// Same as the other overload, with timeout handed on to SendMessage.
				d.BeginInvoke(dnr, address, port, stream, timeout, new AsyncCallback(MessageSent), d);
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Deserializes a received message.
		/// </summary>
		/// <param name="messageStream">The stream containing the received message.</param>
		public void Deserialize(MemoryStream messageStream)
		{
			GenericMessage message = new GenericMessage();
			GenericResponse serviceResponse;

			diag.Trace(Diag.TraceLevels.Transport, "Start deserializing a message");
			message.data = null;

			if (genericMessageSerializer != null)
			{
				try
				{
					// Reads the envelope and leaves the stream right behind it, where the response
					// header starts.
					message =  (GenericMessage)genericMessageSerializer.Deserialize(messageStream, typeof(GenericMessage));

					// Only responses are handled; any other message type is logged and dropped.
					switch (message.messageType)
					{
						case MessageType.Response :
							if (genericResponseSerializer != null)
							{
								// The header's operationID decides which body type is read next
								// from the same stream.
								serviceResponse = (GenericResponse)genericResponseSerializer.Deserialize(messageStream, typeof(GenericResponse));

								switch (serviceResponse.operationID)
								{
									case FWUServiceResponse.FWUServiceCallSetupConfirm :
										// A setup confirmation has no body, so its handler gets
										// null response parameters.
										ProcessResponse(messageStream, serviceResponse, null);
										break;

									case FWUServiceResponse.FWUServiceCallReleaseIndication :
										ProcessResponse(messageStream, serviceResponse, typeof(ServiceCallReleaseConfirmation));
										break;

									case FWUServiceResponse.FWUServiceDataIndication :
										ProcessResponse(messageStream, serviceResponse, typeof(GenericTransparentDataMessage));
										break;
						
									default :
										diag.Trace(Diag.TraceLevels.Transport, "Invalid response ID: " + serviceResponse.operationID);
										break;
								}
							}
							else
							{
								diag.Exception("No generic response serializer");
							}
							break;

						default:
							diag.Exception("Not a response message, Message type: " + message.messageType);
							break;
					}
				}
				catch (Exception e)
				{
					// Parse errors are logged here and never reach the caller, so one malformed
					// message does not stop the receive path.
					diag.Exception(e);
				}
			}
		}

		/// <summary>
		/// Pauses the serializer and removes all messages that are still waiting for a response.
		/// </summary>
		public void Pause()
		{
			diag.Trace(Diag.TraceLevels.Transport, GetType().Name + ": Removing all FWU outstanding messages");
			serverManagement.RemoveAllOutstandingMessages();
		}

		/// <summary>
		/// Stops the communication by closing resources.
		/// </summary>
		public void Stop()
		{
			diag.Event(GetType().Name + ": Stopping all FWU Servers");
			serverManagement.StopServers();
		}

			#endregion

			#region Eventhandlers

		/// <summary>
		/// Callback for serialized operation handling completed.
		/// </summary>
		/// <param name="result">The async result containing the result of the completed event handler.</param>
		private void ResponseHandled(IAsyncResult result)
		{
			ResponseEventHandler eventHandler = (ResponseEventHandler)result.AsyncState;
			// Each BeginInvoke needs a matching EndInvoke; it also rethrows here, on the thread
			// pool, any exception the handler threw.
			eventHandler.EndInvoke(result);
		}

		/// <summary>
		/// Callback for serialization message has been sent.
		/// </summary>
		/// <param name="result">The async result containing the result of the invoke.</param>
		private static void MessageSent(IAsyncResult result)
		{
			// AsyncState holds either AsyncSendMessage or AsyncSendMessageWithTimeout; calling
			// EndInvoke by reflection lets one callback serve both delegate types.
			result.AsyncState.GetType().InvokeMember("EndInvoke", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, result.AsyncState, new object[]{result});
		}

		/// <summary>
		/// Callback for message failed event.
		/// </summary>
		/// <param name="result">The async result containing the result of the completed event handler.</param>
		private static void OnMessageFailed(IAsyncResult result)
		{
			MessageFailedEventHandler eventHandler = (MessageFailedEventHandler)result.AsyncState;
			// Completes the BeginInvoke on messageFailed; exceptions from its handler resurface
			// here.
			eventHandler.EndInvoke(result);
		}

			#endregion

		/// <summary>
		/// Deserializes a response for a specific service.
		/// </summary>
		/// <param name="messageStream">The message to deserialize.</param>
		/// <param name="response">The response object.</param>
		/// <param name="responseType">Serializable interface for the specific service.</param>
		private void ProcessResponse(MemoryStream messageStream, GenericResponse response, Type responseType)
		{
			// Message received
			serverManagement.MessageReceived(response.dnr, response.operationID);
 
			if (responseType != null)
			{
				// The attribute found on the body type does the reading; if the type has none this
				// is null and the calls below throw, which Deserialize catches and logs.
				SerializerAttribute responseSerializer = Attribute.GetCustomAttribute(responseType, serializerType) as SerializerAttribute;

				if (responseType.Equals(typeof(GenericTransparentDataMessage))) 
				{
					// Reads the transparent data wrapper; its operationId picks the payload type.
					GenericTransparentDataMessage transparentData = (GenericTransparentDataMessage)responseSerializer.Deserialize(messageStream, responseType);
					Type type = null;

					// An operation not listed leaves type null, so GetCustomAttribute throws, the
					// error is logged in Deserialize and no handler is called.
					switch (transparentData.transparentData.operationId)
					{
						case TransparentDataOperations.FWUDeviceVersionConfirm :
							type = typeof(DeviceVersionResponse);
							break; 

						case TransparentDataOperations.FWUDeviceInfoConfirm :
							type = typeof(DeviceInfoResponse);
							break; 

						case TransparentDataOperations.FWURangeEraseConfirm :
							type = typeof(EraseRangeResponse);
							break; 

						case TransparentDataOperations.FWUBlockWriteConfirm :
							type = typeof(WriteBlockResponse);
							break; 

						case TransparentDataOperations.FWUBlockCrcConfirm :
							type = typeof(GetBlockCRCResponse);
							break; 

						case TransparentDataOperations.FWUModeConfirm :
							type = typeof(SetModeResponse);
							break; 
					}

					responseSerializer = Attribute.GetCustomAttribute(type, serializerType) as SerializerAttribute;
					// The payload is read from the same stream, straight after the wrapper.
					object val = responseSerializer.Deserialize(messageStream, type);
					Convert.ChangeType(val, type);
					transparentData.transparentData.data = val;
					// The wrapper, now holding the payload, is what the handler receives.
					response.responseParameters = transparentData;
				}

				// A separate test rather than else, since at most one of the two types can match.
				if (responseType.Equals(typeof(ServiceCallReleaseConfirmation))) 
				{
					ServiceCallReleaseConfirmation callResponse = (ServiceCallReleaseConfirmation)responseSerializer.Deserialize(messageStream, responseType);
					response.responseParameters = callResponse;
				}
			}
			else
			{
				response.responseParameters = null;
			}

			// Trigger the event handler
			ResponseEventHandler eventHandler = (ResponseEventHandler)responseHandlers[response.operationID];

			// Without a registered handler the response is only logged; serverManagement has
			// already been told it arrived.
			if (eventHandler != null)
			{
				ResponseEventArgs args = new ResponseEventArgs(response, messageStream);
				// The handler runs on the thread pool with the same stream, positioned after the
				// parsed parts, so trailing data such as DeviceInfoResponse names can still be
				// read from it.
				eventHandler.BeginInvoke(this, args, responseHandledCallback, eventHandler);
			}
			else
			{
				diag.Event("No event handler for this operation: " + response.operationID);
			}
		}

		/// <summary>
		/// The event handler action performed when a remote sends a message to the serializer.
		/// </summary>
		private void OnMessageReceived(object sender, MessageReceivedEventArgs eventInfo)
		{
			// Runs on the thread that raised messageReceived.
			Deserialize(eventInfo.Message);
		}

		/// <summary>
		/// Method that is called when a message fails to be sent after having been resent a number of times.
		/// </summary>
		private void OnTimeoutOccured(object sender, MessageFailedEventArgs args)
		{
			// Forward the message to the application using the component
			MessageFailedEventArgs failedEventArgs = new MessageFailedEventArgs(args.Dnr);
			// BeginInvoke on a delegate needs exactly one target, so messageFailed must have a
			// single subscriber.
			messageFailed.BeginInvoke(this, failedEventArgs, new AsyncCallback(OnMessageFailed), messageFailed);
		}

		/// <summary>
		/// Composes a message to be transmitted.
		/// </summary>
		/// <param name="requestType">The opcode for the request type that is to be sent.</param>
		/// <param name="dnr">The DNR of the handset.</param>
		/// <param name="board">The board.</param>
		/// <param name="data">The data that is to be sent.</param>
		/// <remarks>This method takes requires that any exceptions are caught outside of this method.</remarks>
		private bool ComposeMessageStream(FWUServiceRequest requestType, string dnr, byte board, Object data, MemoryStream stream)
		{
			diag.Trace(Diag.TraceLevels.Transport, "Start serializing message for DNR: " + dnr);

			GenericMessage message = new GenericMessage();
			message.messageType = MessageType.Request;

			GenericRequest serviceRequest = new GenericRequest();
			serviceRequest.operationID = requestType;
			serviceRequest.dnr = dnr;

			// 255 marks "no board": the field is left null, and a null value writes no bytes.
			if (board != 255)
			{
				serviceRequest.board = board;
			}
			else
			{
				serviceRequest.board = null;
			}

			// Only TransparentData is wrapped; any other data, null included, is used as it is.
			if (data != null && data is TransparentData)
			{
				GenericTransparentDataMessage transparentDataMessage = new GenericTransparentDataMessage();
				transparentDataMessage.transparentData = (TransparentData)data;
				serviceRequest.requestParameters = transparentDataMessage;
			}
			else
			{
				serviceRequest.requestParameters = data;
			}

			message.data = serviceRequest;

			if (genericMessageSerializer != null)
			{
				genericMessageSerializer.Serialize(message, stream);
				// Rewinds so the sender reads from the first byte instead of the end.
				stream.Seek(0, SeekOrigin.Begin);
			}
			else
			{
				diag.Exception("No generic message serializer");

				// Forward the message to the application using the component
				MessageFailedEventArgs failedEventArgs = new MessageFailedEventArgs(dnr);
				// Same single-subscriber rule as in OnTimeoutOccured.
				messageFailed.BeginInvoke(this, failedEventArgs, new AsyncCallback(OnMessageFailed), messageFailed);
				return false;
			}

			return true;
		}
	}
}
