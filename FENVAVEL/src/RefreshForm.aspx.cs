/*
 * Tells the rendered page, through two hidden fields, whether it should reload, based on whether
 * any of five change events is signalled. Page_Load first reads the refresh interval and the
 * management objects from the session under a lock on typeof(Data), then polls all five events
 * without waiting. Each signalled event is matched against the session's PageType to decide
 * whether that change matters to the page. A mismatch between the data history state and the
 * session's HistoryAttention flag can also mark DAP and SUB pages as changed.
 */
using System;
using System.Reflection;
using System.Web;
using System.Threading;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
namespace FENVAVEL
{
    public class RefreshForm : System.Web.UI.Page
	{
        /// <summary>
        /// Radio, subscription and DECT managers come from the session in Page_Load and stay null
        /// if the session lacks them.
        /// </summary>
        protected SubscriptionManagement m_SubscriptionManagement;

        protected RadioManagement m_RadioManagement;

        protected Diag m_Diag;
        protected DectManagement m_DectManagement;

        /// <summary>
        /// Unlike the session-held managers, this one is read from a static member of Global.
        /// </summary>
        protected FwuManager m_FwuManagment;

        /// <summary>
        /// Filled from Data.Instance() in Page_Load.
        /// </summary>
        protected Data m_Data;
        /// <summary>
        /// These constants are slot indexes in the wait-handle array, so an index returned by
        /// WaitAny maps straight to the source of the change.
        /// </summary>
        private const int RadioRefresh = 0;

        private const int SubsRefresh = 1;

        private const int DectRefresh = 2;

        private const int FwuRefresh = 3;

        private const int DataRefresh = 4;

		/// <summary>
		/// Carries the session's refresh interval into the rendered page.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden m_txtHiddenRefreshInterval;
        /// <summary>
        /// Set to "1" when a relevant change was found, otherwise left at "0".
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden m_txtHiddenAnyChanges;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.m_Diag = Global.GetDiag();
            // Session["RefreshInterval"] must hold a boxed int; this unboxing runs before any try
            // block, so a missing value throws out of Page_Load.
            string s = "RefreshForm.Page_Load, Interval:" + (int)Session["RefreshInterval"];
            this.m_Diag.Trace((int)Diag.TraceLevel.Normal,s);

            WaitHandle[] objWaitHandle;	
            int indexHandle;
            bool refresh;
            try
            {
                // Other pages, such as SelectNofChannels, lock the same type object, so session
                // and data reads here do not interleave with theirs.
                lock(typeof(Data))
                {
                    m_Diag.Trace((int)Diag.TraceLevel.Normal, "RefreshForm.Page_Load(): Locked... ThreadID:" + Thread.CurrentThread.ManagedThreadId);
                    this.m_txtHiddenRefreshInterval.Value = ((int)Session["RefreshInterval"]).ToString();
                    // Reset to "0" first, so every path that finds no relevant change renders "0".
                    this.m_txtHiddenAnyChanges.Value = "0";	

                    #region Get Management classes
                    this.m_SubscriptionManagement = (SubscriptionManagement)Session["SubscriptionManagement"];
                    this.m_RadioManagement = (RadioManagement)Session["RadioManagement"];
                    this.m_DectManagement = (DectManagement)Session["DectManagement"];
                    this.m_FwuManagment = Global.FwuManager;                    
                    this.m_Data = Data.Instance();
                    #endregion
                }
                m_Diag.Trace((int)Diag.TraceLevel.Normal, "RefreshForm.Page_Load(): End Locked... ThreadID:" + Thread.CurrentThread.ManagedThreadId);
            }
            catch(Exception E)
            {
                // If the block above fails partway, the remaining managers stay null; the null
                // checks below log them and fill their slots.
                m_Diag.Exception(E);
            }           
            
            // Redirect if we have no refresh Session
            switch ((int)Session["RefreshInterval"])
            {
                // Int32.MinValue means no refresh session, so the request ends with a redirect.
                case System.Int32.MinValue:
                    Response.Redirect("Default.aspx",true);
                    return;
                // Int32.MaxValue skips polling, and the hidden fields keep the values set in the
                // lock block.
                case System.Int32.MaxValue:
                    return;
                default:
                    // Array slots follow the index constants above; a slot is null while its manager
                    // is missing and gets a never-signalled event before WaitAny below.
                    objWaitHandle = new System.Threading.WaitHandle[5];
                    if (m_RadioManagement != null)
                    {
                        objWaitHandle[RadioRefresh] = m_RadioManagement.GetChangesEvent();
                    }
                    else
                    {
                        // The slot stays null here and is filled later, so a missing manager is
                        // logged but never signals.
                        m_Diag.Exception(string.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", GetType(), MethodBase.GetCurrentMethod().Name, "m_RadioManagement == null"));
                    }
                    if (m_SubscriptionManagement != null)
                    {
                        objWaitHandle[SubsRefresh] = m_SubscriptionManagement.GetChangesEvent;
                    }
                    else
                    {
                        m_Diag.Exception(string.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", GetType(), MethodBase.GetCurrentMethod().Name, "m_SubscriptionManagement == null"));
                    }
                    if (m_DectManagement != null)
                    {
                        objWaitHandle[DectRefresh] = m_DectManagement.GetChangesEvent();
                    }
                    else
                    {
                        m_Diag.Exception(string.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", GetType(), MethodBase.GetCurrentMethod().Name, "m_DectManagement == null"));
                    }
                    if (m_FwuManagment != null)
                    {
                        objWaitHandle[FwuRefresh] = m_FwuManagment.GetChangesEvent();
                    }
                    else
                    {
                        m_Diag.Exception(string.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", GetType(), MethodBase.GetCurrentMethod().Name, "m_FwuManagment == null"));
                    }
                    if (m_Data != null)
                    {
                        objWaitHandle[DataRefresh] = m_Data.GetChangesEvent();
                    }
                    else
                    {
                        m_Diag.Exception(string.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", GetType(), MethodBase.GetCurrentMethod().Name, "m_Data == null"));
                    }
                    try
                    {
                        // Missing managers get a never-signalled event so indexes stay aligned.
                        for (int i = 0; i < objWaitHandle.Length; i++)
                        {
                            if (objWaitHandle[i] == null)
                            {
                                objWaitHandle[i] = new ManualResetEvent(false);
                            }
                        }
                        // A zero timeout only polls the events and never blocks the request. The
                        // return value WaitHandle.WaitTimeout means none was signalled.
                        indexHandle = WaitHandle.WaitAny(objWaitHandle,0,false);

                        // The loop repeats the poll while the returned index is irrelevant to this
                        // page. For example, on a SUB page, WaitAny might return 3 (firmware
                        // update), which does not match; the page polls again, and if that poll
                        // returns 1 (subscriptions), refresh becomes true.
                        refresh = false;

                        while(refresh == false && indexHandle != WaitHandle.WaitTimeout)
                        {
                            // DECT changes refresh every page type, including types not listed
                            // below.
                            if(indexHandle == DectRefresh)
                            {
                                refresh = true;	
                            }
                            else
                            {
                                // The page type is uppercased with the invariant culture, so "sub"
                                // matches "SUB"; a null PageType throws here and is caught below.
                                switch(Session["PageType"].ToString().ToUpper(CultureInfo.InvariantCulture))
                                {
                                    case "DAP":
                                        if( (indexHandle == RadioRefresh) || (indexHandle == DataRefresh) )
                                        {
                                            refresh = true;
                                        }
                                        break;
                                    case "SUB":
                                        if( (indexHandle == SubsRefresh) || (indexHandle == RadioRefresh) )
                                        {
                                            refresh = true;
                                        }
                                        break;
                                    case "FWU":
                                        if( (indexHandle == FwuRefresh) || (indexHandle == SubsRefresh) )
                                        {
                                            refresh = true;
                                        }
                                        break;
                                    case "PERF":
                                        if(indexHandle == DataRefresh)
                                        {
                                            refresh = true;
                                        }
                                        break;
                                    // Unknown page types react only to DECT changes, which are
                                    // handled above.
                                    default:
                                        break;
                                }
                            }                  
                            // Logged on every pass, including passes that do not lead to a
                            // refresh.
                            m_Diag.Trace((int)Diag.TraceLevel.Normal,string.Format(CultureInfo.InvariantCulture, "RefreshForm.Page_Load, changes for index = {0} page = {1} refresh = {2}", indexHandle, Session["PageType"], refresh));
                            if(refresh == true)
                            {
                                this.m_txtHiddenAnyChanges.Value = "1";
                                // The session flag is only set to true here; nothing on this page
                                // clears it.
                                Session["AnyChanges"] = true;
                            }
                            else
                            {
                                // Polls again without blocking; WaitTimeout ends the loop with
                                // refresh still false.
                                indexHandle = WaitHandle.WaitAny(objWaitHandle,0,false);
                            }
                        }
                        // Compares the history state with the flag stored in the session. Only DAP
                        // and SUB pages react, and the flag is set to the current history state so
                        // the same mismatch is not reported again.
                        if(Data.Instance().IsHistoryChanged() != (bool)Session["HistoryAttention"]) 
                        {
                            // The page type is compared case-insensitively, matching the uppercase
                            // check above.
                            if(Session["PageType"].ToString().Equals("DAP", StringComparison.InvariantCultureIgnoreCase) ||
                               Session["PageType"].ToString().Equals("SUB", StringComparison.InvariantCultureIgnoreCase) )
                            {
                                this.m_txtHiddenAnyChanges.Value = "1";	
                                // The stored flag is re-read from Data rather than negated, so it
                                // equals the state that was just compared.
                                Session["HistoryAttention"] = Data.Instance().IsHistoryChanged();
                            }
                        }                          
                    }
                    catch(Exception E)
                    {
                        // Any failure in polling or in the session casts is only logged, and the
                        // hidden change flag keeps whatever value it had reached.
                        m_Diag.Exception(E);
                    }	
					break;
            }
        }

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so designer setup is done before the base
        /// page raises its Init event.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
	}
}
