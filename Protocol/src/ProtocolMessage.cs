/*
 * Builds request messages for a remote board by letting native encoder functions write each
 * command into a fixed scratch buffer, keeping the encoded bytes, and handing them to the shared
 * Protocol singleton for an IP endpoint. Every public command method follows the same path. It
 * records a trace description, pins the buffer and any argument arrays, calls the matching native
 * encoder, copies out the produced bytes with StoreMessage, and then calls Send, which arms a
 * one-shot timer. The exchange ends in one of two ways. ResponseReceived stops the timer,
 * unregisters the message and calls the result delegate. OnTimeout resends up to a retry limit and
 * finally reports an empty ResponseData. The invoke ID taken at construction stays the same for
 * every command and resend on an instance, and a second command on the same instance overwrites
 * the stored bytes and description.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Diagnostics;
using System.Timers;


namespace FENVAVEL
{
  /// <summary>
  /// One instance stands for one request/response exchange, identified by its invoke ID; its fields
  /// hold the encoded bytes, the retry count and the outcome.
  /// </summary>
  public class ProtocolMessage
  {
    /// <summary>
    /// Passed as the system type argument to every native encoder call made by this class.
    /// </summary>
    public const byte CONC_DAS_SYSTEM_TYPE=5;
    /// <summary>
    /// OnTimeout reports failure when the incremented retry count reaches this value, so at most
    /// four resends can happen.
    /// </summary>
    protected const int MAX_RETRIES=5;
    /// <summary>
    /// During the first SKIP_RESEND timeouts a resend happens only if Protocol's received buffer is
    /// empty; from the third timeout on it resends regardless.
    /// </summary>
    protected const int SKIP_RESEND=2;
    /// <summary>
    /// Timer interval in milliseconds, so 120 s; with MAX_RETRIES at 5, failure is reported after
    /// five elapsed intervals, about 600 s after Send.
    /// </summary>
    protected const int TIME_OUT=120000;
		/// <summary>
		/// Size of the scratch buffer each command hands to the native encoder; the reported length
		/// is a byte, at most 255, so StoreMessage's copy always stays inside it.
		/// </summary>
		protected const int BUFFER_SIZE=500;

		/// <summary>
		/// Filter status values that StartTermTBCLogging and StopTermTBCLogging pass to
		/// TermTBCSetAll.
		/// </summary>
		protected const byte LOGGING_ON=1;
		protected const byte LOGGING_OFF=0;
		/// <summary>
		/// Number base ChangeSubsRPN uses to parse the RPN text the operator types, so that text is
		/// read as hexadecimal.
		/// </summary>
		private const int RPN_BASE=16;

		/// <summary>
		/// One-shot timer created by each Send; OnTimeout and ReSend restart it, and StopTimer
		/// stops it and clears the reference.
		/// </summary>
		protected System.Timers.Timer m_TimeOut;
    /// <summary>
    /// Encoded request exactly as long as the length the native encoder reported; GetBytes exposes
    /// it.
    /// </summary>
    private byte[] m_Bytes;
    /// <summary>
    /// Callback invoked with this instance when a response arrives or when the retries run out.
    /// </summary>
    Result.ResultDelegate m_ResultDelegate;
  	/// <summary>
  	/// Taken from Protocol at construction and passed to every native encoder call, so it does not
  	/// change across resends.
  	/// </summary>
  	protected ushort m_InvokeID;
    /// <summary>
    /// Counts timeouts for this instance; only OnTimeout increments it, and nothing resets it after
    /// construction.
    /// </summary>
    protected int m_Retries;
    protected IPEndPoint m_IPEndPoint;
		/// <summary>
		/// Null until a response is received; after the final timeout it holds a new, empty
		/// ResponseData.
		/// </summary>
		protected ResponseData m_ResponseData;
		/// <summary>
		/// Caller-supplied string, stored and returned unchanged; this class never reads it.
		/// </summary>
		private string m_Memento;
		protected Diag m_Diag; 
		/// <summary>
		/// Set by each command method and reused in the trace text of OnTimeout and
		/// ResponseReceived.
		/// </summary>
		protected string m_Description;


		/// <summary>
		/// Each native encoder writes the encoded request into message and its size into length,
		/// using the invoke ID and the command's own arguments; every pointer argument must stay
		/// pinned for the call.
		/// </summary>
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RetrieveBoard( byte SystemType, byte *length, byte *message, ushort invoke_id );
		// TSC CDSP Additions
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int ChangeLinePartRpn( byte SystemType, byte *length, byte *message, ushort invoke_id, ushort RfpId, ushort newRfpId );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int MoveSubscription( byte SystemType, byte *length, byte *message, ushort invoke_id, byte *dnr, ushort newRfpId );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int ChangeLinePartNofChannels( byte SystemType, byte *length, byte *message, ushort invoke_id, ushort RfpId, byte NofChannels );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RetrieveLinePart( byte SystemType, byte *length, byte *message, ushort invoke_id, ushort RfpId );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RebootLinePart( byte SystemType, byte *length, byte *message, ushort invoke_id, ushort RfpId );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RebootAll( byte SystemType, byte *length, byte *message, ushort invoke_id );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int ResetFilter( byte SystemType, byte *length, byte *message, ushort invoke_id );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RebootBoard( byte SystemType, byte *length, byte *message, ushort invoke_id );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int SaveVisibility( byte SystemType, byte *length, byte *message, ushort invoke_id );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RemoveLinePart( byte SystemType, byte *length, byte *message, ushort invoke_id, ushort RfpId );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RetrieveSubscription( byte SystemType, byte *length, byte *message, ushort invoke_id, byte *dnr, int address, int circuit );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RetrieveSubscriptionByObjectId( byte SystemType, byte *length, byte *message, ushort invoke_id, ushort  object_id, int address, int circuit );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int AllocateSubscription( byte SystemType, byte *length, byte *message, ushort invoke_id, byte *dnr, byte li, byte *ipui );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int EnableSubscription( byte SystemType, byte *length, byte *message, ushort invoke_id, byte *dnr, int address, int circuit, byte *Ac, byte *park );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int DisableSubscription( byte SystemType, byte *length, byte *message, ushort invoke_id, byte *dnr, int address, int circuit );
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int RemoveSubscription( byte SystemType, byte *length, byte *message, ushort invoke_id, byte *dnr, int address, int circuit );
		[ DllImport("ipdcmip.dll")]
		public unsafe static extern int RestoreSubscription( byte SystemType, byte *length, byte *message, ushort invoke_id, int Addr,
			                                                  int Circ, byte *Dnr, byte DnrLength, byte *Ac, byte Li, byte *Ipui,
			                                                  byte *Uak, byte UakNr, byte *Dck, byte DckNr, byte DckStatus,
			                                                  byte SubscrStatus, byte PpType );
    
		// SPR 9233 [SPID #7739] Copying a Mobile has no effect if subscription has an associated Systems Phone
    [ DllImport("ipdcmip.dll") ]
    public unsafe static extern int CopySubscription( byte SystemType, byte *length, byte *message, ushort invoke_id, byte *Dnr, byte DnrLength,
			                                                  byte *Park, byte *Uak, byte SubscrStatus, byte PpType );    
		[DllImport( "ipdcmip.dll" )]
		public unsafe static extern int ChangeSubscriptionPIN( byte SystemType, byte *length, byte *message, ushort invoke_id, byte *dnr, byte *Ac, byte *park, byte SubscrStatus );
		// end

		[DllImport("ipdcmip.dll")]
		public unsafe static extern int GetDccPmData(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address);
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int GetRfpPmData(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address, int RfpIdx);
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int GetRfpChanOccData(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address, int RfpIdx);
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int TermSetAll(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address, byte FilterStatus);
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int TermTBCSetAll(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address, byte FilterStatus);

		// SCR 15993 Start Handset TBC Log on/off for PC.
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int TBCSetAll(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address, byte FilterStatus);
		// SCR 15993 End. START TBC logging SF used later.
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int GetFirstTermStatData(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address);
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int GetNextTermStatData(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address, ushort object_id);
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int GetSubcriptionTermStatData(byte SystemType, byte *length, byte *message, ushort invoke_id, byte *dnr, int address, int circuit);
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int GetG729ChanOccData(byte SystemType, byte *length, byte *message, ushort invoke_id, int Address);

		[DllImport("ipdcmip.dll")]
		public unsafe static extern int RetrieveCnfSysData(byte SystemType, byte *length, byte *message, ushort invoke_id);
		/// <summary>
		/// ParamList is marshalled In and Out, so changes made by the native side can be copied
		/// back into the object the caller passed.
		/// </summary>
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int StoreParameterDeviationList(byte SystemType, byte *length, byte *message, ushort invoke_id, [MarshalAs(UnmanagedType.LPStruct), In, Out] ResponseData.ParamDevList ParList);

		//SCR 19437 START
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int ChOccSetAll( byte SystemType, byte* length, byte* message, ushort invoke_id, int Address, byte FilterStatus );
		//SCR 19437 END START CHAN OCC SF used later.
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int GetUsedBODAPs( byte SystemType, byte* length, byte* message, ushort invoke_id, int Address );
		//SCR 17941
		[DllImport("ipdcmip.dll")]
		public unsafe static extern int ImportRPNs( byte SystemType, byte* length, byte* message, ushort invoke_id, int Address );
    

    /// <summary>
    /// Takes an invoke ID from the Protocol singleton, so every later command and resend on this
    /// instance carries that ID; the delegate and endpoint are used by Send and by the two
    /// completion paths.
    /// </summary>
    public ProtocolMessage(Result.ResultDelegate resultDelegate, IPEndPoint ipEndPoint)
    {
      m_ResultDelegate=resultDelegate;
      m_IPEndPoint=ipEndPoint;
      m_Retries=0;
      m_InvokeID=Protocol.Instance().GetInvokeID();
			m_Diag=Protocol.GetDiag();
    }

    /// <summary>
    /// Leaves the result delegate and endpoint null; only the invoke ID, retry count and
    /// diagnostics are set.
    /// </summary>
    public ProtocolMessage()
    {
      m_Retries=0;
      m_InvokeID=Protocol.Instance().GetInvokeID();
			m_Diag=Protocol.GetDiag();
    }


    /// <summary>
    /// Allocates an array of exactly lengthMessage bytes and copies the start of the scratch buffer
    /// into it. For example, a reported length of 37 from the 500-byte buffer stores 37 bytes, and
    /// a length of 0 gives an empty array.
    /// </summary>
    private void StoreMessage(byte lengthMessage, byte[] message)
    {
      m_Bytes=new byte[lengthMessage];
      Array.Copy( message, m_Bytes, lengthMessage); 
    }

    public byte[] GetBytes()
    {
      return m_Bytes;
    }

    public void SetMemento(String memento)
    {
      m_Memento=memento;
    }

    public String GetMemento()
    {
      return m_Memento;
    }

    public ushort InvokeID()
    {
      return m_InvokeID;
    }

    public string GetDescription()
    {
      return m_Description;
    }

    /// <summary>
    /// Runs when the one-shot interval elapses, on a thread-pool thread unless the timer has a
    /// synchronizing object. With MAX_RETRIES at 5 and SKIP_RESEND at 2, timeouts 1 and 2 resend
    /// only when Protocol's received buffer is empty; otherwise the timer is restarted and the
    /// count still advances. Timeouts 3 and 4 always resend, and timeout 5 reports failure.
    /// </summary>
    virtual protected void OnTimeout(object sender, ElapsedEventArgs eventArgs)
    {
       m_Retries++;
			 String description="ProtocolMessage.OnTimeout, Retry attempt:"+m_Retries+", "+m_Description;
       if (m_Retries < MAX_RETRIES)
       {//resend the message
         // While received data is still waiting, a resend could bring a second answer for the same
         // invoke ID; after SKIP_RESEND timeouts the resend goes ahead anyway.
         if ((Protocol.Instance().IsReceivedBufferEmpty) || (m_Retries > SKIP_RESEND) )
				 {
					 	m_Diag.Trace(Diag.TC_PROTOCOL,description);
           	ReSend();
         }
         else
         {//there is still something to process, do not resend, risk of ghosting.
           	m_Diag.Event( "ProtocolMessage.OnTimeout, InvokeID:" + InvokeID() + ", Retry attempt:" + m_Retries+", No Resend, Buffer not empty!" ); 
            // Restarting the timer here keeps the retry cycle running even though nothing was
            // sent.
            m_TimeOut.Start();
         }
         
       }  
       else
       {//MAX_RETRIES reached, return failure
         // Failure is signalled by an empty ResponseData; here the delegate runs before the
         // message is removed from Protocol, the reverse of the order used in ResponseReceived.
         m_Diag.Exception( description );
         m_ResponseData= new ResponseData();
         m_ResultDelegate(this);
         Protocol.Instance().Remove(this);
       }
    }
    /// <summary>
    /// Stops the timer first so the retry logic ends, then stores the response and unregisters the
    /// message before notifying the caller, so the delegate sees a finished exchange.
    /// </summary>
    virtual public void ResponseReceived(ResponseData responseData)
    {
			String description="ProtocolMessage.ResponseReceived, "+m_Description;
			m_Diag.Trace(Diag.TC_PROTOCOL,description);
      StopTimer();
      m_ResponseData=responseData;
      Protocol.Instance().Remove(this);
      m_ResultDelegate(this);
    }

    /// <summary>
    /// Creates a new timer on every call, with AutoReset off so it fires once per Start; OnTimeout
    /// and ReSend call Start again to arm the next interval.
    /// </summary>
    private void StartTimer()
    {
      m_TimeOut = new System.Timers.Timer();
      m_TimeOut.Elapsed += new ElapsedEventHandler(OnTimeout);
      m_TimeOut.Interval=TIME_OUT;
      m_TimeOut.AutoReset=false;
      m_TimeOut.Start();
    }
    /// <summary>
    /// Clearing the reference after Stop makes later calls do nothing; Remove and ResponseReceived
    /// both go through here.
    /// </summary>
    protected void StopTimer()
    {
      if (m_TimeOut!=null)
      {
        m_TimeOut.Stop();
        m_TimeOut=null;
      }
    }
    /// <summary>
    /// Arms the timer before handing the message to Protocol.Send and returns Protocol's result;
    /// the timer is armed even when that result is false.
    /// </summary>
    protected bool Send()
    {
      m_Diag.ExceptionIf( m_Bytes!=null,"ProtocolMessage.Send, No bytes, can only send them when allocated" );
      StartTimer();
      return(Protocol.Instance().Send(this, m_IPEndPoint));
    }
    /// <summary>
    /// Resends only while Protocol still holds this message. If the message was removed, it returns
    /// false without restarting the timer, so no further timeouts follow.
    /// </summary>
    protected bool ReSend()
    {
			bool sendStatus = false;
      m_Diag.ExceptionIf( m_Bytes!=null,"ProtocolMessage.ReSend, No bytes, can only send them when allocated" );
			if ( Protocol.Instance().Has( this ) )
			{
				m_TimeOut.Start();
				sendStatus = Protocol.Instance().Send(this, m_IPEndPoint);
			}
			return( sendStatus );
    }
    /// <summary>
    /// Null until ResponseReceived or the final timeout sets it.
    /// </summary>
    public ResponseData GetResponseData()
    {
      return(m_ResponseData);
    }
		/// <summary>
		/// Reads the stored response, so it can only be called after m_ResponseData has been set by
		/// a response or a final timeout.
		/// </summary>
		public int GetMessageType()
		{
			return(m_ResponseData.GetMessageType());
		}



    /// <summary>
    /// Typical command: it encodes into a 500-byte buffer, keeps only the bytes the encoder
    /// reported, then sends. StoreMessage runs after the fixed block because the buffer only needs
    /// to stay pinned during the native call.
    /// </summary>
    public bool GetBoard()
    {
			m_Description="ProtocolMessage.GetBoard, InvokeID:"+InvokeID();
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

      byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length;
        // fixed pins the buffer so the garbage collector cannot move it while native code writes
        // through the pointer.
        fixed (byte* message=buffer)
        { 
          RetrieveBoard( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID() );
        }
        StoreMessage(length,buffer);
      } 

      return(Send());
    }
    // TSC CDSP Additions
    public bool ChangeRPN(int oldRPN, int newRPN)
    {
			// Both RPNs are cast to ushort in the default unchecked context, so only 0 to 65535
			// pass unchanged; 65541, for example, becomes 5.
			m_Description="ProtocolMessage.ChangeRPN, InvokeID:"+InvokeID()+", oldRPN:"+oldRPN+", newRPN:"+newRPN;
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

      byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length;
        fixed (byte* message=buffer)
        { 
					ChangeLinePartRpn( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), (ushort)oldRPN, (ushort)newRPN);
        }
        StoreMessage(length,buffer); 
      } 

			// The send result is traced before it is returned, so a failed send shows up in the
			// log.
			bool retVal = Send();

			m_Diag.Trace(Diag.TC_DCMESSAGE,"ProtocolMessage.ChangeRPN, InvokeID:"+InvokeID()+", oldRPN:"+oldRPN+", newRPN:"+newRPN+" returning "+retVal.ToString());
      return(retVal);
    }

    public bool ChangeNofChannels(int RPN, int newNofChannels)
    {
			// The channel count is cast to byte, so only 0 to 255 pass unchanged and 256 wraps to
			// 0; the RPN is cast to ushort as in ChangeRPN.
			m_Description="ProtocolMessage.ChangeNofChannels, InvokeID:"+InvokeID()+", newNofChannels:"+newNofChannels;
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

      byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length;
        fixed (byte* message=buffer)
        { 
					ChangeLinePartNofChannels( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), (ushort)RPN, (byte)newNofChannels);
        }
        StoreMessage(length,buffer);
      } 

      return(Send());
    }

    public bool GetRadio(int RfpId)
    {
			// RfpId is logged in hex with at least two digits, so 26 appears as 1A, the same base
			// ChangeSubsRPN uses to parse RPN text.
			m_Description="ProtocolMessage.GetRadio, InvokeID:"+InvokeID()+", RPN:" + RfpId.ToString("X2");
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

			byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length;
				fixed( byte* message=buffer )
				{
					// The radio ID is cast to ushort, the same way as in ChangeRPN.
					RetrieveLinePart( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), (ushort)RfpId );
				}
				StoreMessage(length, buffer );
			}
			return(Send());
		}

    public bool RebootRadio(int RfpId)
    {
			m_Description="ProtocolMessage.RebootRadio, InvokeID:"+InvokeID()+", RPN:"+ RfpId.ToString("X2");
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

			byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length; 
   			fixed( byte *message=buffer )
				{
          RebootLinePart( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), (ushort)RfpId );
					m_Bytes=new byte[length];
				}
        StoreMessage(length, buffer );
      } 

			return(Send());
		}

    public bool RebootAllRadios()
    {
			m_Description="ProtocolMessage.RebootAllRadios, InvokeID:" + InvokeID();
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

			byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length; 
        fixed( byte *message=buffer )
				{
					// Only the system type and invoke ID go to the encoder; no radio is selected.
					RebootAll(CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID() );
        }
        StoreMessage(length, buffer );
			}
      
      return(Send());
		}

    public bool ResetFilter()
    {
			m_Description="ProtocolMessage.ResetFilter, InvokeID:" + InvokeID();
			m_Diag.Trace(4,m_Description);

      byte[] buffer = new byte[ BUFFER_SIZE];
      unsafe
      {
        byte length;
        fixed( byte *message=buffer )
        {
          // The four arguments resolve this to the native ResetFilter overload, not to a recursive
          // call of this method; RebootBoard, SaveVisibility and several later commands rely on
          // the same overload split.
          ResetFilter( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID() );
        }
        StoreMessage(length, buffer );
      }
      
      return(Send());
    }

    public bool RebootBoard()
		{
			m_Description="ProtocolMessage.RebootBoard, InvokeID:" + InvokeID();
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

			byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length;
        fixed( byte *message=buffer )
				{
					RebootBoard( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID() );
        }
        StoreMessage(length, buffer );
			}

			return(Send());
		}

		public bool SaveVisibility()
		{
			m_Description="ProtocolMessage.SaveVisibility, InvokeID:"+InvokeID();
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

			byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length;
        fixed( byte *message=buffer )
				{
					SaveVisibility( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID() );
        }
        StoreMessage(length, buffer );
			}
      
			return(Send());
		}


		public bool RemoveRadio( int RfpId )
		{
			m_Description="ProtocolMessage.RemoveRadio, InvokeID:"+InvokeID()+", RPN:" + RfpId.ToString("X2");
			m_Diag.Trace(Diag.TC_DCMESSAGE,m_Description);

			byte[] buffer=new byte[BUFFER_SIZE];
      unsafe
      {
        byte length;
        fixed( byte *message=buffer )
				{
					// The radio ID is cast to ushort before encoding, the same way as in GetRadio.
					RemoveLinePart( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), (ushort)RfpId );
        }
        StoreMessage(length, buffer );
			}

			return(Send());
		}

    public bool GetSubscription( string number)
    {
			m_Description="ProtocolMessage.GetSubscription, InvokeID:"+InvokeID()+", Number:"+number;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

      byte[] buffer = new byte[ BUFFER_SIZE];

      ASCIIEncoding asciiEncoding;
      asciiEncoding = new ASCIIEncoding();
      // ASCIIEncoding replaces any non-ASCII character with '?', so the number reaches the encoder
      // as exactly one byte per character.
      byte[] numberCodes = asciiEncoding.GetBytes(number);

      unsafe
      {
        // The value StoreMessage uses is whatever the encoder leaves in length after the call.
        byte length = 100; 
				// One fixed statement can pin several arrays; for an empty number the dnr pointer
				// is null, because fixed yields null for a zero-length array.
				fixed( byte *message=buffer, dnr = numberCodes )
				{
					// Address and circuit are passed as 0, so the subscription is selected by its
					// number alone.
					RetrieveSubscription( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, 0, 0 );
        }
        StoreMessage(length, buffer );
			}

			return(Send());
		}

		
		public bool GetSubcriptionTermStatData(string number)
		{
			m_Description="ProtocolMessage.GetSubcriptionTermStatData, InvokeID:"+InvokeID()+", Number:"+number;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);

			unsafe
			{
				byte length = 100; 
			fixed( byte *message=buffer, dnr=numberCodes )
				{
					// Calls the native overload of the same name, picked by its seven arguments.
					GetSubcriptionTermStatData( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, 0, 0 );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}


    public bool GetSubscriptionByObjectId( ushort objectId)
    {
			m_Description="ProtocolMessage.GetSubscriptionByObjectId, InvokeID:"+InvokeID()+", ObjectID:"+objectId.ToString();
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

      byte[] buffer = new byte[ BUFFER_SIZE];

      unsafe
      {
        byte length = 100;
        fixed( byte *message=buffer )
        {
          // The subscription is selected by object ID rather than by number, so no string encoding
          // or extra pinning is needed.
          RetrieveSubscriptionByObjectId( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), objectId, 0, 0 );
        }
        StoreMessage(length, buffer );
      }

      return(Send());
    }

    public bool AllocateSubscription( string number, byte li, byte[] ipui )
    {
			m_Description="ProtocolMessage.AllocateSubscription, InvokeID:"+InvokeID()+", Number:"+number;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

      byte[] buffer=new byte[BUFFER_SIZE];

      ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);

      unsafe
      {
        byte length = 100;
        // The ipui array is pinned as given; when it is null or empty, the encoder receives a null
        // pointer.
        fixed( byte *message=buffer, dnr=numberCodes, ipuiCodes=ipui )
				{
					AllocateSubscription( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, li, ipuiCodes );
        }
        StoreMessage(length, buffer );
			}

      return(Send());
    }

    public bool EnableSubscription( string number, string pincode, byte[] park )
    {
      // The PIN is masked in the description so it never reaches the trace text, while the real
      // digits are encoded below.
      m_Description="ProtocolMessage.EnableSubscription, InvokeID:"+InvokeID()+", Number:"+number+" Pincode:****";
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

      byte[] buffer= new byte[ BUFFER_SIZE];

      ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);
			byte[] pinCodes = asciiEncoding.GetBytes(pincode);
   
			unsafe
      {
        byte length = 100;
        // The park array is pinned as given next to the number and PIN bytes; a null or empty
        // array gives a null pointer.
        fixed( byte *message=buffer, dnr=numberCodes, pinCode=pinCodes, p=park )
				{
					EnableSubscription( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, 0, 0, pinCode, p );
        }
        StoreMessage(length, buffer );
			}

      return(Send());
    }

    public bool DisableSubscription( string number )
    {
      m_Description="ProtocolMessage.DisableSubscription, InvokeID:"+InvokeID()+", Number:"+number;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

      byte[] buffer = new byte[ BUFFER_SIZE];

      ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);
   
      unsafe
      {
        byte length = 100;
        fixed( byte *message=buffer, dnr=numberCodes )
        {
          // Address and circuit are 0, as in GetSubscription; only the number selects the
          // subscription.
          DisableSubscription( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, 0, 0 );
        }
        StoreMessage(length, buffer );
      }

      return(Send());
    }

    public bool RemoveSubscription( string number )
    {
      m_Description="ProtocolMessage.RemoveSubscription, InvokeID:"+InvokeID()+", Number:"+number;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

      byte[] buffer = new byte[ BUFFER_SIZE];

      ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);
   
      unsafe
      {
        byte length = 100;
        fixed( byte *message=buffer, dnr=numberCodes )
				{
					// Same selection as DisableSubscription: the number alone, with address and
					// circuit 0.
					RemoveSubscription( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, 0, 0 );
        }
        StoreMessage(length, buffer );
			}

      return(Send());
    }

    public bool UpdateSubscription( string number, string pinCode, string ipui, string uak, byte uakNr, string dck, byte dckNr, byte dckStatus, string pType, string status )
    {
      m_Description="ProtocolMessage.UpdateSubscription, InvokeID:"+InvokeID()+", Number:"+number;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);
			// SCR 11050 Note that any PIN change can be sent out at the same time
			// as the other sub data
			byte[] buffer = new byte[BUFFER_SIZE];

      ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);
			byte[] PinCodes = asciiEncoding.GetBytes(pinCode);
			// The encoder gets the number's length explicitly; with ASCII this equals the
			// character count.
			byte DnrLength = (byte)numberCodes.Length;
			byte[] Uak = GeneralFunctions.HexStringToBytes( uak );
			// The ipui string is split by position. The part from index 0 with length 2 yields Li
			// from its first byte, and the part from index 2 to the end yields the Ipui bytes; for
			// a 10-character ipui, characters 0–1 give Li and characters 2–9 give Ipui.
			byte[] IpuiTemp = GeneralFunctions.HexStringToBytes( ipui, 0, 2 );
			byte Li = IpuiTemp[0];
			byte[] Ipui = GeneralFunctions.HexStringToBytes( ipui, 2, ipui.Length-2 );
			byte[] Dck = GeneralFunctions.HexStringToBytes( dck );

			// Convert.ToByte on text parses decimal and throws FormatException or
			// OverflowException for non-numeric text or values above 255, before anything is
			// encoded or sent.
			byte SubscrStatus = System.Convert.ToByte( status );
			byte PpType = System.Convert.ToByte( pType );

			unsafe
			{
				byte length = 100;
				fixed( byte *message=buffer, dnr=numberCodes, p=PinCodes, pUak=Uak, pIpui=Ipui, pDck=Dck )
				{
					// The PIN bytes fill the Ac parameter of the native signature, placed between
					// the number and Li.
					RestoreSubscription( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0, 0,       // AC:CS (not used)
						                   dnr, DnrLength,               // Dnr
															 p, Li,  
															 pIpui,  
															 pUak, uakNr,
															 pDck, dckNr,
															 dckStatus, SubscrStatus, PpType );
				}
				StoreMessage(length, buffer );
			}
      
      return(Send());
    }

    public bool CopySubscription( string number, byte[] park, string uak, int pPType, int status )
    {
      m_Description="ProtocolMessage.CopySubscription, InvokeID:"+InvokeID()+", Number:"+number;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

      byte[] buffer=new byte[BUFFER_SIZE];

      ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);
			byte DnrLength = (byte)numberCodes.Length;
  
			byte[] Uak = GeneralFunctions.HexStringToBytes( uak );
			// Convert.ToByte on an int throws OverflowException for values below 0 or above 255,
			// rather than wrapping.
			byte PpType = System.Convert.ToByte( pPType );
			byte SubscrStatus = System.Convert.ToByte( status );
			
			unsafe
      {
        byte length = 100;
        fixed( byte *message=buffer, dnr=numberCodes, p=park, pUak=Uak )
				{
					// The number's bytes and length, park, UAK, status and type all go out in one
					// request.
					CopySubscription( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, DnrLength, p, pUak, SubscrStatus, PpType );
        }
        StoreMessage(length, buffer );
			}

      return(Send());
    }


/**************************** PM *****************************/
		public bool GetBoardStatistics()
		{
			m_Description="ProtocolMessage.GetBoardStatistics, InvokeID:"+InvokeID();
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{
					// Only address 0 is given; no radio or subscription is selected.
					GetDccPmData( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0 );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}

		// SCR 17941
		public bool ImportRPNs()
		{
			m_Description="ProtocolMessage.ImportRPNs, InvokeID:"+InvokeID();
			m_Diag.Trace(3,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{
					// Calls the native ImportRPNs overload with address 0; the public method of
					// the same name takes no arguments.
					ImportRPNs( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0 );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}
		
		public bool RetrieveCnfSysData()
		{
			m_Description="ProtocolMessage.RetrieveCnfSysData, InvokeID:"+InvokeID();
			m_Diag.Trace(3,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{		
					// Calls the native overload, which takes only the system type and invoke ID.
					RetrieveCnfSysData( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID() );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}

		public bool StoreParameterDeviationList( ResponseData.ParamDevList paramList )
		{
			m_Description = "ProtocolMessage.StoreParameterDeviationList, InvokeID:"+InvokeID();
			m_Diag.Trace(3,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{		
					// Because the list is marshalled both ways, the native encoder can read it and
					// write back into the same object during this call.
					StoreParameterDeviationList( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), paramList );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}

		public bool GetRadioStatistics()
		{
			m_Description="ProtocolMessage.GetRadioStatistics, InvokeID:"+InvokeID();
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{
					// Address and radio index are both passed as 0.
					GetRfpPmData( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0, 0 );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}

		public bool GetRadioChannelOccupation()
		{
			m_Description="ProtocolMessage.GetRadioChannelOccupation, InvokeID:"+InvokeID();
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);
			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{
					// Address and radio index are both 0, as in GetRadioStatistics.
					GetRfpChanOccData( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0, 0 );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}


		public bool GetFirstTermStatData()
		{
			m_Description="ProtocolMessage.GetFirstTermStatData, InvokeID:"+InvokeID();
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{
					// Only address 0 is passed; GetNextTermStatData sends the same kind of request
					// with an object ID added.
					GetFirstTermStatData( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0 );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}

		public bool GetNextTermStatData( ushort objectId )
		{
			m_Description="ProtocolMessage.GetNextTermStatData, InvokeID:"+InvokeID()+", ObjectID:"+objectId;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{
					// The caller's objectId is passed together with address 0.
					GetNextTermStatData( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0, objectId );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}


		public bool StartTermTBCLogging()
		{
			m_Description="ProtocolMessage.StartTermTBCLogging, InvokeID:"+InvokeID();
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{
					// Sends LOGGING_ON as the filter status; StopTermTBCLogging sends the same
					// request with LOGGING_OFF.
					TermTBCSetAll( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0, LOGGING_ON );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}

		public bool StopTermTBCLogging()
		{
			m_Description="ProtocolMessage.StopTermTBCLogging, InvokeID:"+InvokeID();
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();

			unsafe
			{
				byte length = 100; 
				fixed( byte *message=buffer )
				{
					TermTBCSetAll( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), 0, LOGGING_OFF );
				}
				StoreMessage(length, buffer );
			}

			return(Send());
		}

		/// <summary>
		/// Cancels the exchange without calling the result delegate. It stops the timer and
		/// unregisters the message, so later ReSend calls find nothing to send.
		/// </summary>
		public void Remove()
		{
			m_Description="ProtocolMessage.Remove, InvokeID:"+InvokeID();
			StopTimer();
			Protocol.Instance().Remove(this);
		}

		// Oslo SSF 500 [SCR 10639] [SPID #7490] 
		// Added Implementation of new dialog to be able to use the MOVE SUBS DCM command.
		public bool ChangeSubsRPN(string number, string newRPN)
		{
			m_Description=" ProtocolMessage.ChangeSubsRPN, InvokeID:"+InvokeID()+"Number: "+number+", newRPN:"+newRPN;
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[ BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);
			// SCR 17846 NewRpn gets a new value from the operato so therefore I have to convert to 
			// human readable format
			int NewRpnHex = Convert.ToInt32(newRPN, RPN_BASE);

			unsafe
			{
				// length gets its value only from the encoder call through the pointer.
				byte length; 
				fixed( byte *message=buffer, dnr=numberCodes )
				{
					MoveSubscription( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, (ushort)NewRpnHex );
				}
				StoreMessage(length, buffer );
			}

			bool retVal = Send();

			m_Diag.Trace(Diag.TC_CALLMESSAGE," ProtocolMessage.ChangeSubsRPN, InvokeID:"+InvokeID()+"newRPN:"+newRPN+" returning "+retVal.ToString());
			return(retVal);
		}
		// end
		public bool ChangePIN(string number, string newPIN, byte[] park, int status)
		{
			// The new PIN is masked in the description so its digits are not traced.
			m_Description=" ProtocolMessage.ChangePIN, InvokeID:"+InvokeID()+"Number: "+number+", newPIN:****";
			m_Diag.Trace(Diag.TC_CALLMESSAGE,m_Description);

			byte[] buffer = new byte[BUFFER_SIZE];

			ASCIIEncoding asciiEncoding;
			asciiEncoding = new ASCIIEncoding();
			byte[] numberCodes = asciiEncoding.GetBytes(number);
			byte[] newPinCodes = asciiEncoding.GetBytes(newPIN);
			// Convert.ToByte throws OverflowException for a status below 0 or above 255.
			byte SubscrStatus = System.Convert.ToByte( status );

			unsafe
			{
				byte length; 
				fixed( byte *message=buffer, dnr=numberCodes, nPin=newPinCodes, p=park )
				{
					// The new PIN goes out together with the number, park and status in a single
					// request.
					ChangeSubscriptionPIN( CONC_DAS_SYSTEM_TYPE, &length, message, InvokeID(), dnr, nPin, p, SubscrStatus );
				}
				StoreMessage(length, buffer );
			}

			bool retVal = Send();

			// The trace repeats the mask, so the new PIN does not appear in the log.
			m_Diag.Trace(Diag.TC_CALLMESSAGE," ProtocolMessage.ChangePIN, InvokeID:"+InvokeID()+"newPIN:****"+" returning "+retVal.ToString());
			return(retVal);
		}
	}
}
