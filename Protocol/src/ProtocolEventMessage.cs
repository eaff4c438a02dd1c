/*
 * A protocol message that hands its outcome to a caller-supplied delegate: a received response
 * stops the timer, is stored and passed on. Each timer expiry counts a retry, and after five
 * timeouts an empty ResponseData goes to the same delegate.
 */
using System;
using System.Threading;

namespace FENVAVEL
{
   public class ProtocolEventMessage : ProtocolMessage
   {
      private Result.ResultResponseDataDelegate m_ResultResponseDataDelegate;
      public ProtocolEventMessage(Result.ResultResponseDataDelegate resultDelegate, System.Net.IPEndPoint ipEndPoint)
                               : base(null, ipEndPoint)
      {
         m_ResultResponseDataDelegate = resultDelegate;
      }

      public override void ResponseReceived(ResponseData responseData)
      {
         string traceStr = "ProtocolEventMessage.ResponseReceived, InvokeID:" + InvokeID()
                           + ", ThreadID:" + Thread.CurrentThread.ManagedThreadId
                           + ", Memento:" + GetMemento();
         m_Diag.Trace(2, traceStr);
         // The timer stops before the response is stored and delivered.
         StopTimer();
         m_ResponseData = responseData;
         m_ResultResponseDataDelegate(responseData);
      }

      protected override void OnTimeout(Object sender, System.Timers.ElapsedEventArgs eventArgs)
      {
         m_Retries++;
         string errorMsg = "ProtocolEventMessage.OnTimeout, InvokeID:" + InvokeID()
                           + ", Retry attempt:" + m_Retries
                           + ", ThreadID:" + Thread.CurrentThread.ManagedThreadId
                           + ", Memento:" + GetMemento();

         if (m_Retries < 5)
         {
            // For retries 1 and 2, a non-empty receive buffer only restarts the timer, giving
            // pending data time to arrive; retries 3 and 4 always resend.
            if (Protocol.Instance().IsReceivedBufferEmpty || m_Retries > 2)
            {
               m_Diag.Trace(2, errorMsg);
               ReSend();
            }
            else
            {
               m_Diag.Trace(2, "ProtocolEventMessage.OnTimeout, InvokeID:" + InvokeID()
                           + ", Retry attempt:" + m_Retries + ", Buffer not empty!");
               m_TimeOut.Start();
            }
            return;
         }

         m_Diag.Exception(errorMsg);

         // The fifth timeout gives up, so the delegate receives a fresh ResponseData on failure as
         // well as on success.
         m_ResponseData = new ResponseData();
         m_ResultResponseDataDelegate(m_ResponseData);
      }
   }
}
