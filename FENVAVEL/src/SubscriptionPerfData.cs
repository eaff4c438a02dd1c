/*
 * Walks a DECT system's terminal statistics one record at a time and stores each record's counters
 * on the matching subscription. Request starts the walk with a first-record query. Each statistics
 * reply triggers a subscription lookup by the reply's object id, and each successful lookup
 * requests the record after that id, so the chain of callbacks drives itself until a reply is not
 * SUCCESS or an exception is caught. Counters and object id are kept in fields between the two
 * replies of each step, and m_isFinished is the only signal that the walk has ended.
 */
using System;
using System.Net;

namespace FENVAVEL
{
   public class SubscriptionPerfData
   {
      #region fields

      protected Diag m_Diag;

      IPEndPoint m_dectSystemEndPoint;
      /// <summary>
      /// Set only when a reply is not SUCCESS or an exception is caught, and cleared by Request.
      /// </summary>
      bool       m_isFinished;
      /// <summary>
      /// Counters from the latest statistics reply, held until the following subscription reply
      /// saves them.
      /// </summary>
      uint[]     m_counters;
      /// <summary>
      /// Object id of the latest statistics record; the next-record request starts after it.
      /// </summary>
      UInt16     m_objectID;

      #endregion

      #region constructors


      public SubscriptionPerfData()
      {
         m_Diag = Global.GetDiag();
      }

      #endregion

      /// <summary>
      /// Polls once a second for i from 0 to 30, so the wait gives up after about 31 seconds. The
      /// result says whether the walk ended, not whether any data was saved, since a failed first
      /// reply also ends it.
      /// </summary>
      public bool Retrieve( IPEndPoint dectSystemEndPoint )
      {
         string s = "SubscriptionPerfData.Retrieve";
         m_Diag.Trace( 4, s );
         // The lock is on the type object, so Retrieve calls on every instance run one after
         // another, even for different end points.
         System.Threading.Monitor.Enter( typeof( SubscriptionPerfData ) );
         try
         {
            Request( dectSystemEndPoint );
            for ( int i = 0; i <= 30 ; i++ )
            {
               System.Threading.Thread.Sleep( 1000 );
               if ( IsDataComplete() )
               {
                  break;
               }
            }
         }
         finally
         {
            System.Threading.Monitor.Exit( typeof( SubscriptionPerfData ) );
         }
         return IsDataComplete();
      }

      public void Request( IPEndPoint dectSystemEndPoint )
      {
         m_dectSystemEndPoint = dectSystemEndPoint;
         // Must be cleared before the first request is sent, or a flag left from an earlier walk
         // would make the polling loop stop at once.
         m_isFinished = false;
         GetFirstTermStatistics();
      }

      public bool IsDataComplete()
      {
         return m_isFinished ;
      }

      private void GetFirstTermStatistics()
      {
         m_Diag.Trace( 4, "SubscriptionPerfData.GetFirstTermStatistics" );
         DectManagement oDect = new DectManagement( false );
         UInt32 zeroPari = oDect.GetPari( 1 );
         string zeroHzIDStr = zeroPari.ToString( "X" );


         Result.ResultDelegate resultDelegate = new Result.ResultDelegate( OnGetTermStatistics );
         ProtocolMessage       protocolMessage = new ProtocolMessage( resultDelegate, m_dectSystemEndPoint );
         protocolMessage.GetFirstTermStatData();
      }

      public void OnGetTermStatistics( ProtocolMessage protocolMessage )
      {
         string s = "SubscriptionPerfData.OnGetTermStatistics, result:" + protocolMessage.GetResponseData().GetResult();
         m_Diag.Trace( 4, s );
         try
         {
            if ( protocolMessage.GetResponseData().GetResult() == Result.Values.SUCCESS )
            {
               byte blockCount = 0;
               // The block count is read but not used here.
               m_counters = protocolMessage.GetResponseData().GetTermStatCounters( out blockCount );
               m_objectID = protocolMessage.GetResponseData().GetTermStatObjectId();

               GetSubscriptionByObjectId( m_objectID );
            }
            else
            {
               m_isFinished = true;
            }
         }
         catch ( Exception ex )
         {
            m_Diag.Exception( ex );
            m_isFinished = true;
         }
      }

      private void GetSubscriptionByObjectId( UInt16 objectId )
      {
         Result.ResultDelegate resultDelegate = new Result.ResultDelegate( OnGetSubscriptionByObjectId );
         ProtocolMessage       protocolMessage = new ProtocolMessage( resultDelegate, m_dectSystemEndPoint );

         protocolMessage.GetSubscriptionByObjectId( objectId );
      }

      public void OnGetSubscriptionByObjectId( ProtocolMessage protocolMessage )
      {
         string s = "SubscriptionPerfData.OnGetSubscriptionByObjectId, result:" + protocolMessage.GetResponseData().GetResult();
         m_Diag.Trace( 4, s );
         try
         {
            if ( protocolMessage.GetResponseData().GetResult() == Result.Values.SUCCESS )
            {
               string devname     = protocolMessage.GetResponseData().GetSubscriptionDnr();
               // A record with an empty device name saves nothing but still advances the walk.
               if ( devname.Length > 0 )
               {
                  string pp_name     = protocolMessage.GetResponseData().GetSubscriptionPpName();

                  Subscription pSubscription = SubscriptionCollection.Instance().GetSubscription( devname );
                  // If the subscription is missing but already prepared, pSubscription stays null
                  // and no data is stored for this record; the walk goes on.
                  if ( pSubscription == null && SubscriptionCollection.Instance().IsSubscriptionPrepared( devname )==false)
                  {
                     //create new subscription
                     SubscriptionCollection.Instance().CreateSubscription( devname, LoggingType.LOGGING_NOT_EXIST);
                     pSubscription = SubscriptionCollection.Instance().GetSubscription( devname );
                     pSubscription.Refresh();
                  }

                  if ( pSubscription != null )
                  {
                     pSubscription.SavePerfData( m_counters, pp_name );
                  }
               }

               // Uses the stored field rather than a value from this reply, so the next request
               // follows the record whose counters were just saved.
               GetNextTermStatistics( m_objectID );
            }
            else
            {
               // A failed lookup ends the whole walk, not only this record.
               m_isFinished = true;
            }
         }
         catch ( Exception ex )
         {
            m_Diag.Exception( ex );
            m_isFinished = true;
         }
      }

      /*
       * sending request for next termination statistics
       */
      private void GetNextTermStatistics( UInt16 objectId )
      {
         string s = "SubscriptionPerfData.GetNextTermStatistics";
         m_Diag.Trace( 4, s );
         Result.ResultDelegate resultDelegate = new Result.ResultDelegate( OnGetTermStatistics );
         ProtocolMessage       protocolMessage = new ProtocolMessage( resultDelegate, m_dectSystemEndPoint );
         protocolMessage.GetNextTermStatData( objectId );
      }
   }

   /// <summary>
   /// The DECT system a subscription is created in when a performance walk finds one not yet known.
   /// </summary>
   public static class LoggingType
   {
      /// <summary>
      /// Because the field is const, TargetDectSystemId must be a compile-time constant, and its
      /// value is copied into calling code when that code is compiled.
      /// </summary>
      public const int LOGGING_NOT_EXIST = DectSystemCollection.TargetDectSystemId;
   }
}
