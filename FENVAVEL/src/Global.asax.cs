using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Resources;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Xml;
using CALTETIX.FileSplitter;

namespace FENVAVEL
{
   public class Global : HttpApplication
   {
      public Global()
      {
         this.InitializeComponent();
      }

      private enum AlarmAction
      {
         NoAction                = 0,
         SendEmail               = 1,
         WriteEventLog           = 2,
         SendEmailAndWriteEventLog = 3,
         Unknown                 = -1
      }

      public enum FenvavelErrorCodes
      {
         NoError = 0,
         NotConfigured,
         DataDirMissing,
         DapcfgMissing,
         UnhandledException,
         RepeatedException,
         SocketException,
         FenvavelDataFileCorrupted,
         SecurityException,
         PageNotExists
      }

      public enum Frequencies
      {
         Europe = 0,
         Usa = 3,
         DualMode = 4,
         NotDefined = -1
      }

      public enum AlarmEventIds
      {
         DdsFailure = 0,
         DapFailure = 1,
         ChannelOccupation = 2,
         PingFailure = 3,
         GpsAbsent = 4
      }

      public const string ANY_CHANGES          = "AnyChanges";
      public const string PREP_MULTISITE_SUB   = "PrepMultiSiteSub";
      public const string ARCHIVE_SEND_TO      = "ArchiveSendTo";
      public const int C124_MODELID            = 415312;
      public const string CLIENT_RESOLUTION = "ClientResolution";
      public const int CONVERSION_RATE         = 1048576;    // 1 MByte
      public const string DATAGRID_PAGESIZE = "DataGrid_PageSize";
      public const string DECT_MANAGEMENT    = "DectManagement";
      public const string DEFAULT_BO_ALLTEXT   = "All";
      public const int DEFAULT_DATAGRID_PAGESIZE = 100;
      public const string DIAG = "Diag";

      public const string DefaultApFilter                 = "Presence status filter";
      public const int    DefaultApFilterIndex             = 4;
      public const string DefaultDnrFilter                = "DNR filter";
      public const int    DefaultDnrFilterIndex            = 1;
      public const string DefaultFilterNoneText = "None";
      public const string DefaultPpFilter                 = "Handset type filter";
      public const int    DefaultPpFilterIndex             = 6;
      public const string DefaultRegistrationStatusFilter = "Registration status filter";
      public const int    DefaultRegistrationStatusFilterIndex = 5;
      public const string DefaultRpnFilter                = "RPN filter";
      public const int    DefaultRpnFilterIndex            = 2;
      public const string DefaultStatusFilter             = "Subscription status filter";
      public const int    DefaultStatusFilterIndex         = 3;
      
      public const string EXPORT_ANY_SUBS_SELECTED   = "ExportAnySubscriptionSelected";
      public const string EXPORT_ANY_SUBS_SELECTION  = "ExportAnySubscriptionSelection";
      public const string EXPORT_SELECTED            = "ExportSelected";
      public const string EXPORT_SELECTION           = "ExportSelection";
      public const string FWU_FIRST_RUN              = "FWU First run";
      public const int    FWU_REFRESH_INTERVAL_TIME  = 30000; // 30.000 ms
      public const int    FWU_AUTOMATIC_UPDATE_INTERVAL_TIME = 900000; // 15 minutes
      public const string FWU_SORT_HANDSETS          = "FWU sort expresion";
      public const string FirstSelectedHandsetIndex      = "Fwu first selected handset";
      public const int    G355_MODELID               = 415240;
      public const int    G955_MODELID               = 415241;
      public const string HISTORY_ATTENTION          = "HistoryAttention";
      public const int    I755_MODELID               = 415246;
      public const int    M155_MODELID               = 415245;
      public const int    MaxRpn                     = 1023;
      public const int    MinRpn                     = 0;
      public const string PERFORMANCE_MANAGER        = "PerformanceManager";
      /* Productive registration result - ETSI 301-712 0208-3P1, Chapter 10 Procedures */
      public const int PRF_PP_AP_STATUS           = 23;
      public const int PRF_PP_MODELID             = 27;
      public const int PRF_PP_REG_RESULT          = 26;
      public const int PRF_PP_SW_VER              = 29;
      public const int PRF_PP_REG_RPN             = 25;      
      public const int PRF_REG_RESULT_MASK        = 0x00FFFFFF;      
      public const string PageType = "PageType";
      public const string RADIO_MANAGEMENT   = "RadioManagement";
      public const string REFRESH_INTERVAL  = "RefreshInterval";
      public const int    REFRESH_INTERVAL_TIME  = 15000;// 15.000 ms      
      public const string RESOURCE_MANAGER   = "ResourceManager";
      // This is the key were the web configuration file is set
      public const string RegKey            = @"Software\Zentevik\DAP Controller";
      public const string SELECTED_BO     = "SelectedBranchOffice";
      public const string SELECTED_DNR_FILTER_OPTION = "SelectedDnrFilterOption";
      public const string SELECTED_DNR_FROM = "SelectedDnrFrom";
      public const string SELECTED_DNR_TO = "SelectedDnrTo";
      public const string SELECTED_FIRST_PREP_SUB = "SelectedFirstPrepSub";
      public const string SELECTED_FIRST_RADIO  = "SelectedFirstRadio";
      public const string SELECTED_FIRST_SUB    = "SelectedFirstSub";

      public const string SELECTED_PREP_SUB     = "SelectedPrepSub";
      public const string SELECTED_RADIO        = "SelectedRadio";      
      public const string SELECTED_RPN          = "SelectedRPN";
      public const string SELECTED_SUB          = "SelectedSub";
      public const string SELECTED_SUBSCRIPTIONS = "SelectedSubscriptions";
      public const string SORT_PREP_SUBS        = "SortPrepSubs";
      public const string SORT_RADIOS           = "SortRadios";
      public const string SORT_SUBS             = "SortSubs";
      public const string SUBSCRIPTION_MANAGEMENT = "SubscriptionManagement";
      public const string SelectedFilter = "SelectedFilter";
      public const string SelectedSubFilter = "SelectedSubFilter";
      public const string SubscriptionRowFilter = "SubscriptionRowFilter";
      public const string SelectedPage = "SelectedPage";
      public const int    WAIT_FOR_CHANGES_TIME = 5000;   //  5.000 ms               

      private const string FenvavelUrl = "http://localhost/FENVAVEL/Default.aspx";
      private const string EmailBody = "\r\n\r\nPlease note: this e-mail was sent from a notification-only address that cannot accept incoming e-mail. Please do not reply to this message.";

      // ddsStartTime is the system time when the last successful
      // communication with the DDS was done.
      private static DateTime ddsStartTime;

      // ErrorCode is the last encountered error for FENVAVEL
      private static FenvavelErrorCodes errorCode = FenvavelErrorCodes.NoError;

      // AlarmAction is whether or not to use an alarm indication (Email or Event log)    
      private static AlarmAction alarmAction = AlarmAction.Unknown;

      private static EventLog fenvavelEventLog;
      private static string fenvavelEventLogName = string.Empty;

      // Let FWU check DDS and DAP immediately after each FENVAVEL restart
      private static FwuManager fwuManager;      
      private static FenvavelErrorCodes prevErrorCode = FenvavelErrorCodes.NoError;

      // General diagnostics output class
      private static Diag diag;

      // The following members are used for extending DataGrid Item Style
      public static Color m_SelectedItemStyleBackColor = Color.FromArgb(0x3d, 0x11, 0x7b);

      public static Color m_SelectedItemStyleForeColor = Color.White;

      /// <summary>
      ///   Does system settings allow for alarm notifications?
      /// </summary> 
      public static bool AlarmNotificationEnabled()
      {
         // Only the three notification actions count as enabled; Unknown (before
         // Application_Start) and NoAction both return false.
         bool bEnabled = true;

         switch (alarmAction)
         {
            case AlarmAction.SendEmail:
            case AlarmAction.WriteEventLog:
            case AlarmAction.SendEmailAndWriteEventLog:
               diag.Trace(4, "AlarmNotificationEnabled: enabled");
               break;
            default:
               bEnabled = false;
               break;
         }
         return bEnabled;
      }

      public static List<string> CheckEmailToList(string emailTo)
      {
        List<string> emails = new List<string>();
        if (!string.IsNullOrEmpty(emailTo))
        {
           StringBuilder skippedEmails = new StringBuilder();
           // Entries are separated by ';'; blank entries and invalid addresses are skipped, and
           // the invalid ones are listed together in a single trace.
           foreach (string email in emailTo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
           {
              string mail = email.Trim();
              if (mail.Length > 0)
              {
                 if (ValidateEmailAddress(mail)) emails.Add(mail);
                 else
                 {
                    if (skippedEmails.Length > 0) skippedEmails.Append(",");
                    skippedEmails.Append(mail);
                 }
              }
           }
           if (skippedEmails.Length > 0) diag.Trace(4, "Global.CheckEmailToList: The following email address(es) are skipped. Please verify the email address(es): " + skippedEmails.ToString());
        }
        return emails;
      }

      public static Diag GetDiag()
      {
         return diag;
      }

      /// <summary>
      /// The culture of the browser's first preferred language, or the current culture when the
      /// request names no language or one that is not known.
      /// </summary>
      public static CultureInfo UserCulture(HttpRequest request)
      {
         try
         {
            if (request.UserLanguages != null && request.UserLanguages.Length > 0)
            {
               return CultureInfo.CreateSpecificCulture(request.UserLanguages[0]);
            }
         }
         catch (ArgumentException)
         {
         }
         return Thread.CurrentThread.CurrentCulture;
      }

      public static DateTime GetNextAlarmTime(DateTime lastTime)
      {
         try
         {
            // Alarms are held back until five minutes after the last successful DDS communication;
            // after that window the next alarm time is lastTime plus alarmReactionTime hours.
            // Example: with ddsStartTime 10:00 and lastTime 10:02 the result is 10:05; with
            // lastTime 10:30 and alarmReactionTime 2 it is 12:30.
            if (Global.ddsStartTime.AddMinutes(5.0) < lastTime)
            {
               lastTime = lastTime.AddHours(System.Convert.ToInt32(ConfigurationManager.AppSettings["alarmReactionTime"], CultureInfo.InvariantCulture));
            }
            else
            {
               lastTime = Global.ddsStartTime.AddMinutes(5.0);
            }
         }
         catch
         {
            string THIS_FORM = "Invalid alarmReactionTime ({0}) in web.config";
            string msg = General.Format(THIS_FORM, ConfigurationManager.AppSettings["alarmReactionTime"]);
            diag.Trace(4, msg);
         }
         return lastTime;
      }

      public static void ReportArchive(string targetFileName, string emailToList)
      {
          if (File.Exists(targetFileName))
          {
              FileInfo fileInfo = new FileInfo(targetFileName);
              string systemName = Data.Instance().GetSystemName();

              // the directory where the split files shall go
              string targetDirectory = Path.GetDirectoryName(targetFileName);

              // if file length is bigger than the parameter of archiveEmailMaxSize
              // split archive file to smaller chunks
              int archiveEmailMaxSize = 0;
              // An empty or missing setting leaves the limit at 0, which turns splitting off.
              if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["archiveEmailMaxSize"]))
              {
                 archiveEmailMaxSize = Convert.ToInt32(ConfigurationManager.AppSettings["archiveEmailMaxSize"]);
              }
              // CONVERSION_RATE = 1 MByte = 1048576
              if (( (double)fileInfo.Length / Global.CONVERSION_RATE) > archiveEmailMaxSize
                 && archiveEmailMaxSize > 0)
              {
                 // encrypt orginial archive file, append an extra extension and cut the end of file from the orginial name to
                 //call splitter with the encrypted archive file
                 //So, DapArchive20090916111839D.zip --> DapArchive20090916111839D.zip.peps --> DapArchive20090916111839D.zip.peps
                 PerformanceCounterRetrieval.Instance().EncryptArchiveFile(targetFileName, targetFileName + CryptFile.EncryptFileExtension);

                 SplitterCombiner split = new SplitterCombiner();
                 try
                 {
                    // split encrypted archive file
                    string[] files = split.Split(targetFileName + CryptFile.EncryptFileExtension, archiveEmailMaxSize, targetDirectory);
                    int index = 0;
                    int splits = files.Length;
                    // Each part goes out as its own e-mail, numbered from 1, so a recipient can
                    // tell when all parts have arrived. A failed send on one part does not stop
                    // the later parts, as SendArchiveMail reports failure by returning false.
                    foreach (string file in files)
                    {
                       index++;
                       string subject = General.Format("Archive {0} - Part {1} of {2}", systemName, index, splits);
                       // The recipient list is parsed again for every part, with the same result
                       // each time.
                       SendArchiveMail(Global.CheckEmailToList(emailToList), subject, string.Empty, file);
                    }

                    // do not delete source file since it does not belong encrypted file
                 }
                 catch (Exception exception)
                 {
                    diag.Exception(exception);
                 }
              }
              else
              {
                 SendArchiveMail(Global.CheckEmailToList(emailToList), "Archive " + systemName, string.Empty, targetFileName);
              }
          }
          else
          {
              diag.Trace(4, "MainMenuForm.ReportArchive: The archive file does not exist!");
          }
      }

      public static void RestartFenvavel()
      {
         // The app domain is unloaded first; the sleep then gives IIS time to tear it down before
         // the home page request is built.
         HttpRuntime.UnloadAppDomain();

         // Give IIS some time to restart the web application.
         Thread.Sleep(Global.REFRESH_INTERVAL_TIME);
         // Create a request for the homepage in order to restart the web application.
         HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(FenvavelUrl);
         request.KeepAlive = true;
         request.Credentials = CredentialCache.DefaultCredentials;
         request.GetResponse().Close();
      }

      public static bool SendArchiveMail(List<string> emailTo, string subject, string body, string fileName)
      {
         try
         {
            string smtpServer = ConfigurationManager.AppSettings["alarmSmtpServer"];
            string emailFrom = ConfigurationManager.AppSettings["alarmEmailFrom"];
            // Nothing is sent when the server, sender or recipient list is missing; an empty list
            // covers the case where every address failed validation.
            if (string.IsNullOrEmpty(smtpServer) || string.IsNullOrEmpty(emailFrom) || emailTo.Count == 0)
            {
               diag.Trace(4, "Global.SendMail: alarmSmtpServer and/or alarmEmailFrom are null or empty");
               return false;
            }

            diag.Trace(4, "Global.SendArchiveMail " + fileName);
            MailMessage mail = new MailMessage();
            SmtpClient smtp = new SmtpClient(smtpServer);

            // Attachment keeps the file open until the message is disposed.
            mail.Attachments.Add(new Attachment(fileName));
            mail.Body = body + Global.EmailBody;
            mail.From = new MailAddress(emailFrom);
            mail.Subject = subject;
            for (int i = 0; i < emailTo.Count; i++)
            {
               MailAddress mailAddress = Global.CreateMailAddress(emailTo[i]);
               // An entry that CreateMailAddress cannot parse is dropped, so the mail still goes
               // to the remaining recipients.
               if (mailAddress != null) mail.To.Add(mailAddress);
            }
            smtp.Send(mail);
         }
         catch (Exception exception)
         {
            Global.diag.Exception(exception);
            return false;
         }
         return true;
      }

      /// <summary>
      ///   Schedules sending a notification e-mail or write an event log.
      /// </summary> 
      /// <param name="subject">
      ///   The subject of the e-mail (only used when <c>email</c> is <c>true</c>).
      /// </param>
      /// <param name="body">
      ///   The body of the e-mail (only used when <c>email</c> is <c>true</c>).
      /// </param>
      /// <param name="eventId">
      ///   The eventId for writing the event log (only used when <c>eventLog</c> is <c>true</c>).
      /// </param> 
      public static bool SendAlarmNotification(String subject, String body, AlarmEventIds eventId)
      {
         try
         {
            bool email = false;
            bool eventLog = false;

            // Unknown, NoAction or any other number from configuration gives neither e-mail nor
            // event log entry, and the method still returns true.
            switch (alarmAction)
            {
               case AlarmAction.SendEmail:
               email = true;
               break;
            
               case AlarmAction.WriteEventLog:
               eventLog = true;
               break;

               case AlarmAction.SendEmailAndWriteEventLog:
               email = true;  
               eventLog = true;
               break;

               default:
               break;
            }

            if (email)
            {
               string smtpServer = ConfigurationManager.AppSettings["alarmSmtpServer"];
               string emailFrom = ConfigurationManager.AppSettings["alarmEmailFrom"];
               // Recipients are read from alarmEmailTo on every call, so configuration changes
               // take effect without a restart.
               List<string> emailTo = Global.CheckEmailToList(ConfigurationManager.AppSettings["alarmEmailTo"]);
               if (string.IsNullOrEmpty(smtpServer) || string.IsNullOrEmpty(emailFrom) || emailTo.Count == 0)
               {
                  diag.Trace(4, "Global.SendMail: alarmSmtpServer and/or alarmEmailFrom and/or alarmEmailTo are null or empty");
                  return false;
               }

               diag.Trace(4, "Global.SendMail Subject: " + subject);
               MailMessage mail = new MailMessage();
               SmtpClient smtp  = new SmtpClient(smtpServer);

               mail.Body = body + Global.EmailBody;
               mail.From = new MailAddress(emailFrom);
               mail.Subject = subject;               
               for (int i = 0; i < emailTo.Count; i++)
               {
                  MailAddress mailAddress = Global.CreateMailAddress(emailTo[i]);
                  if (mailAddress != null) mail.To.Add(mailAddress);
               }
               smtp.Send(mail);
            }

            if (eventLog)
            {
               // fenvavelEventLog is only created in Application_Start for the event log actions, which
               // are the same cases that set eventLog here.
               fenvavelEventLog.WriteEntry(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", subject, body),
                                            EventLogEntryType.Warning,
                                            (int)eventId);
            }
         }
         catch (Exception exception)
         {
            diag.Exception(exception);
            return false;
         }
         return true;
      }

      public static FenvavelErrorCodes ErrorCode
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return errorCode; }
         [System.Diagnostics.DebuggerStepThrough]
         set { errorCode = value; } 
      }

      public static FenvavelErrorCodes PrevErrorCode
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return prevErrorCode; }
         [System.Diagnostics.DebuggerStepThrough]
         set { prevErrorCode = value; }
      }

      public static DateTime DdsStartTime
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return ddsStartTime; }
         [System.Diagnostics.DebuggerStepThrough]
         set { ddsStartTime = value; }
      } 

      public static FwuManager FwuManager
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return fwuManager; }
      }

      public static string FenvavelEvenetLogName
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return fenvavelEventLogName; }
      }

      /// <summary>
      ///   Creates a mail address from an e-mail entry.
      /// Accepted patterns: a plain address, or a display name followed by the address in angle brackets.
      /// </summary> 
      /// <param name="email">
      ///   The email should be checked
      /// </param>
      private static MailAddress CreateMailAddress(string email)
      {
         MailAddress mailAddress = null;
         try
         {
           // Only an entry containing a space is treated as "Name <address>"; the part before '<'
           // becomes the display name and the part inside the brackets the address.
           if (email.IndexOf(" ", StringComparison.InvariantCultureIgnoreCase) != -1)
           {
              string[] splittedEmail = email.Split(new char[] { '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
              if (splittedEmail.Length > 1) mailAddress = new MailAddress(splittedEmail[1].Trim(), splittedEmail[0].Trim());
              else mailAddress = new MailAddress(splittedEmail[0]);
           }
           else mailAddress = new MailAddress(email);
         }
         catch (Exception exception)
         {
            Global.diag.Exception(exception);
            // A parse failure is logged and yields null so callers can skip the entry.
            mailAddress = null;
         }
         return mailAddress;
      }

      /// <summary>
      ///   eMail CheckEmail Address.
      /// Accepted patterns: a plain address, or a display name followed by the address in angle brackets.
      /// </summary> 
      /// <param name="emailAddress">
      ///   The email should be checked
      /// </param>
      private static bool ValidateEmailAddress(string emailAddress)
      {
         bool valid = false;
         // With a space, only the last space-separated word is checked, with its angle brackets
         // removed, so the display name is never validated.
         if (emailAddress.IndexOf(" ", StringComparison.InvariantCultureIgnoreCase) != -1)
         {
            string[] splittedEmailAddress = emailAddress.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // The address needs a word, dot or dash local part and either a dotted domain ending
            // in a 2 to 4 letter label or a bracketed numeric form.
            valid = Regex.IsMatch(splittedEmailAddress[splittedEmailAddress.GetUpperBound(0)].Replace("<", string.Empty).Replace(">", string.Empty),
                                  @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
         }
         else valid = Regex.IsMatch(emailAddress, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");

         return valid;
      }

      /// <summary>
      ///   Required method for Designer support - do not modify
      ///   the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
      }

      protected void Application_AuthenticateRequest(object sender, EventArgs e)
      {
      }

      protected void Application_BeginRequest(Object sender, EventArgs e)
      {
      }

      protected void Application_End(Object sender, EventArgs e)
      {
         try
         {
            PerformanceDebugTrace.Instance().FlushAndCloseTraceFiles(true);
         }
         catch (Exception exception)
         {
            // An application that never started has no trace to flush; an exception here would
            // stop the host from unloading it.
            Global.diag.Exception(exception);
         }
      }

      protected void Application_EndRequest(Object sender, EventArgs e)
      {
      }

      protected void Application_Error(Object sender, EventArgs e)
      {
         Exception exception = Server.GetLastError();
         if (exception != null)
         {
            // Exact type checks are used, so subclasses of these exceptions fall to the later
            // branches.
            if (exception.GetType() == typeof(System.Net.Sockets.SocketException))
               errorCode = FenvavelErrorCodes.SocketException;
            else if (exception.GetType() == typeof(HttpException))
               errorCode = FenvavelErrorCodes.PageNotExists;
            else if (exception.GetType() == typeof(HttpUnhandledException))
            {
               Global.diag.Event("HttpUnhandledException occurred, FENVAVEL is restarted");
               Global.RestartFenvavel();
               return;
            }
            else if (prevErrorCode == FenvavelErrorCodes.NoError)
               errorCode = FenvavelErrorCodes.UnhandledException;
            else
               errorCode = FenvavelErrorCodes.RepeatedException;
         }
         Server.Transfer("ErrorForm.aspx");
      }

      protected void Application_Start(Object sender, EventArgs e)
      {
         try
         {
            diag = new Diag();
            diag.Start("FENVAVEL.dll", "DAP Controller", "DECT Manager", "DECT Manager");
            diag.Event("Global.Application_Start");

            // Initialize singleton classes with a new instance
            Data.Instance();
            diag.Event("Version = " + Data.Instance().GetVersion());
            Application["PerformanceDebugTrace"] = PerformanceDebugTrace.Instance();
            Application["PerformanceCounterRetrieval"] = PerformanceCounterRetrieval.Instance();

            // The system timer values of TCP connection are reseted.
            Global.ddsStartTime = DateTime.MinValue;

            // Let FWU check DDS and DAP immediately after each FENVAVEL restart
            Global.fwuManager = new FwuManager();

            try
            {
               // A non-numeric setting falls back to NoAction. A number outside the enum is stored
               // as is and later behaves like no action. A missing key makes int.Parse throw
               // ArgumentNullException, which the outer catch records as UnhandledException.
               Global.alarmAction = (AlarmAction) int.Parse(ConfigurationManager.AppSettings["alarmNotification"], CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
               Global.alarmAction = AlarmAction.NoAction;
            }

            switch (Global.alarmAction)
            {
               case AlarmAction.WriteEventLog:
               case AlarmAction.SendEmailAndWriteEventLog:
                  Global.fenvavelEventLogName = ConfigurationManager.AppSettings["alarmEventLogName"];
                  Global.fenvavelEventLog = new EventLog();
                  try
                  {
                     if (Global.fenvavelEventLogName == null || Global.fenvavelEventLogName.Length == 0)
                     {
                        // Concat the name of the DIR with the constant string
                        DirectoryInfo dirInfo = new DirectoryInfo(Data.Instance().GetIniFilesDir());
                        Global.fenvavelEventLogName =
                        General.Format("{0} IP-DECT Status", dirInfo.Parent.Name);
                     }
                  }
                  catch (Exception exception)
                  {
                     diag.Exception(exception);
                     Global.fenvavelEventLogName = "CALTETIX IP-DECT Status";  
                  }
                  Global.fenvavelEventLog.Source = Global.fenvavelEventLogName;
                  break;

               default:
               break;
            }
         }
         catch (KeyNotFoundException exception)
         {
            diag.Exception(exception);
            errorCode = FenvavelErrorCodes.NotConfigured;
         }
         catch (DirectoryNotFoundException exception)
         {
            diag.Exception(exception);
            errorCode = FenvavelErrorCodes.DataDirMissing;
         }
         catch (FileNotFoundException exception)
         {
            diag.Exception(exception);
            errorCode = FenvavelErrorCodes.DapcfgMissing;
         }
         catch (XmlException exception)
         {
            diag.Exception(exception);
            errorCode = FenvavelErrorCodes.FenvavelDataFileCorrupted;
         }
         catch (SecurityException exception)
         {
            diag.Exception(exception);
            errorCode = FenvavelErrorCodes.SecurityException;
         }
         catch (SocketException exception)
         {
            diag.Exception(exception);
            errorCode = FenvavelErrorCodes.SocketException;
         }
         catch (Exception exception)
         {
            diag.Exception(exception);
            errorCode = FenvavelErrorCodes.UnhandledException;
         }
      }

      protected void Session_End(Object sender, EventArgs e)
      {
         try
         {
            Global.diag.Event("Global.Session_End");
            Global.diag.Event("Version = " + Data.Instance().GetVersion());
            // A session that ended before these objects were stored makes the casts return null,
            // and the catch logs the resulting exception; any unregistration not yet reached is
            // skipped.
            SubscriptionManagement subscriptionManagement = (SubscriptionManagement)Session[Global.SUBSCRIPTION_MANAGEMENT];
            SubscriptionCollection.Instance().UnNotifyMe(subscriptionManagement.OnChanges);
            RadioManagement radioManagement = (RadioManagement)Session[Global.RADIO_MANAGEMENT];
            RadioCollection.Instance().UnNotifyMe(radioManagement.OnChanges);
            DectManagement dectManagement = (DectManagement)Session[Global.DECT_MANAGEMENT];
            DectSystemCollection.Instance().UnNotifyMe(dectManagement.OnChanges);
         }
         catch (Exception exception)
         {
            Global.GetDiag().Exception(exception);
         }
      }

      protected void Session_Start(Object sender, EventArgs e)
      {
         Global.diag.Event("Global.Session_Start: fwuManager = " + (fwuManager == null ? "null" : fwuManager.ToString()));
         Global.diag.Event(string.Format(CultureInfo.InvariantCulture, "URL = {0}", this.Request.Url.OriginalString));

         // Sessions start one at a time, locked on the Data type, so the timer check and the
         // shared collection setup do not overlap.
         lock (typeof(Data))
         {
            try
            {
               if (errorCode == FenvavelErrorCodes.NoError)
               {
                  // Monitor the CPU timer. If the timer has stopped working, then FENVAVEL must be restarted.
                  DateTime now = System.DateTime.Now;
                  DateTime lastCollect = PerformanceCounterRetrieval.Instance().LastOnTimeToRetrieve;
                  TimeSpan span = now - lastCollect;
                  // Three minutes without a collection by PerformanceCounterRetrieval is taken as
                  // a stopped timer, and the application is restarted before this session is
                  // built.
                  if (span.TotalMinutes >= 3.0)
                  {
                     Global.diag.Exception("Global.Session_Start: The web application will be restarted due to a timer problem. LastOnTimeToRetrieve =  " + lastCollect.ToString());
                     Global.RestartFenvavel();
                     return;
                  }
               }
               else
               {
                  // Error code is set in Application_Start.
                  return;
               }

            }
            catch
            {
            }

            // Each session gets its own management objects; Session_End unregisters their
            // OnChanges handlers from the shared collections.
            Session[Global.SUBSCRIPTION_MANAGEMENT]    = new SubscriptionManagement();
            Session[Global.DECT_MANAGEMENT]            = new DectManagement(true);
            Session[Global.RADIO_MANAGEMENT]           = new RadioManagement();
            Session[Global.RESOURCE_MANAGER]           = new ResourceManager("FENVAVEL.General",
                                                         typeof(Global).Assembly);
            Session[Global.PERFORMANCE_MANAGER]        = new PerformanceManagement();            
            Session[Global.ANY_CHANGES]                = false;

            Session[Global.REFRESH_INTERVAL]           = 60000;    // Initial value = 60.000 ms (60 seconds)
            
            //default values for typed sub indexes
            Session[Global.SORT_SUBS] = "Number";
            // -1 marks "nothing selected" for all selection indexes below.
            Session[Global.SELECTED_SUB] = -1;
            //for remember index before refreshing
            Session[Global.SELECTED_FIRST_SUB] = -1;

            //default values for preparation sub indexes
            Session[Global.SORT_PREP_SUBS] = "PrepNumber";
            Session[Global.SELECTED_PREP_SUB] = -1;
            //remember index for  preparation subscription just for selecting
            //for avoiding unintentional choices at multisite
            Session[Global.SELECTED_FIRST_PREP_SUB] = -1;
            //for multisite subscriptions
            Session[Global.PREP_MULTISITE_SUB] = false;

            //We have to save the values of sort, selection and selection_first variables of multisite subscription into the 
            //session variables when it is deleted.
            //This will be useful when object of multisite subscription will be deleted from DAP.ini by DECT suervisor 
            //and will be recreated by the time of history purging
            //This is because When we delete subscription object in the DISTRIBUTED environment (SUBSCRIPTION_DELETE event)
            //3 object are actually deleted (if multisite): PREP_SUBSCRIPTION, BASE B subscription and BASE A subscription
            //When the subscription object will be deleted from DAP.ini by the DECT Supervisor, we receive the event:
            //(PROV_SUB_STATUS_CHANGE_IND & cause == 1 (subscription deleted)) and two more for PREP_SUBSCRIPTION creation/change

            Session[Global.HISTORY_ATTENTION] = false;

            //default values for Radio objects
            Session[Global.SORT_RADIOS] = "RPN";
            Session[Global.SELECTED_RADIO] = -1;
            Session[Global.SELECTED_FIRST_RADIO] = -1;

             // Only exports selection fot Radio Management Tab
            Session[Global.EXPORT_SELECTION]           = new ArrayList();
            Session[Global.EXPORT_SELECTED]            = new ArrayList();
            
            //Export functionality variables for With Any Subscription tab where we should save separate export selection for eaxch page #
            Session[Global.EXPORT_ANY_SUBS_SELECTION]  = new ArrayList();
            Session[Global.EXPORT_ANY_SUBS_SELECTED]   = new ArrayList();

            Session[Global.DATAGRID_PAGESIZE]          = DEFAULT_DATAGRID_PAGESIZE;
            Session[Global.CLIENT_RESOLUTION]          = null;
            Session[Global.ARCHIVE_SEND_TO]            = string.Empty;
            Session[Global.SELECTED_SUBSCRIPTIONS]     = new ArrayList();
            Session[Global.SELECTED_BO]                = DEFAULT_BO_ALLTEXT;
            Session[Global.SELECTED_DNR_FROM]          = string.Empty;
            Session[Global.SELECTED_DNR_TO]            = string.Empty;            
            Session[Global.SELECTED_DNR_FILTER_OPTION] = 0;

            Session[Global.SelectedFilter] = 0;
            Session[Global.SelectedSubFilter] = 0;
            Session[Global.SubscriptionRowFilter] = string.Empty;
            Session[Global.SelectedPage] = 1;
            Session[Global.PageType] = string.Empty;
            Session[Global.FirstSelectedHandsetIndex] = -1;

            // CheckSystemType runs last, after every session value it may read has been set.
            DectManagement dm = (DectManagement)Session[Global.DECT_MANAGEMENT];
            dm.CheckSystemType();
         }
      }
   }
}
