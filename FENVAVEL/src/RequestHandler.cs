/*
 * Forwards firmware-update API calls to a remote service object reached over TCP remoting, and
 * tracks whether that service is reachable. Connect must run first: it creates the proxy and
 * probes it through this class's own GetProcessState. Every other method follows one pattern. It
 * traces its name, calls the same method on the proxy, and returns the proxy's Result. If the call
 * throws, it logs the exception, returns Failed and sets the shared connection state to
 * FWUNotConnected. Once that state is set, it stays until Connect runs again.
 */
using System;
using System.Net;
using System.Reflection;

using FENVAVEL;

namespace CALTETIX.FWU.Common
{
    /// <summary>
    /// This class talks to the FWU API component
    /// </summary>
    public class RequestHandler : FWUAPICalls
    {
        /// <summary>
        /// Null until Connect runs. A call made before Connect throws NullReferenceException inside
        /// its try block. That call returns Failed and, except in GetUpdatePeriods, sets the state
        /// to FWUNotConnected.
        /// </summary>
        private FWUAPICalls fwuApiProxy;
        /// <summary>
        /// Holds the enum's default value until Connect first assigns it. Connect is the only place
        /// that sets FWUConnecting, FWUConnected or FWUConnectionFailed. The wrappers only ever set
        /// FWUNotConnected.
        /// </summary>
        private FwuConnectionState fwuConnectionState;
        private Diag diagnostics;

        /// <summary>
        /// Read-only view of the last connection outcome. A successful API call after a failure
        /// does not restore FWUConnected; only a new Connect does.
        /// </summary>
        public FwuConnectionState FwuConnection
        {
            get
            {
                return fwuConnectionState;
            }
        }

        /// <summary>
        /// A new instance has no proxy, so Connect must run before any other call.
        /// </summary>
        public RequestHandler()
        {
            // The diagnostics object is fetched once here and used by every method for tracing and
            // exception logging.
            diagnostics = Global.GetDiag();
        }

        /// <summary>
        /// Returns true only when a GetProcessState round trip succeeds. Activator.GetObject itself
        /// does not contact the server, so that call is the real connection test.
        /// </summary>
        public bool Connect(IPEndPoint fwuLocation)
        {
            // Stays false unless the probe below returns Success.
            bool connectionSuccess = false;

            // This trace runs before the try block, so a null endpoint throws straight to the
            // caller and leaves the connection state unchanged.
            diagnostics.Trace((int)Diag.TraceLevel.Max, "Connecting to FwuService@" +
                fwuLocation.Address + ":" + fwuLocation.Port);

            try
            {
                // The state stays FWUConnecting if the probe returns a result other than Success
                // without throwing.
                fwuConnectionState = FwuConnectionState.FWUConnecting;
                fwuApiProxy = (FWUAPICalls)Activator.GetObject(typeof(FWUAPICalls),
                    String.Format("tcp://{0}:{1}/FWUService", fwuLocation.Address, fwuLocation.Port));

                FWUProcessState processState;
                // GetProcessState catches its own exceptions and sets the state to
                // FWUNotConnected, so a failed probe usually ends in that state rather than
                // FWUConnectionFailed.
                Result result = GetProcessState(out processState);
                // Any Result other than Success leaves connectionSuccess false. The state is then
                // FWUConnecting, or FWUNotConnected if GetProcessState caught an exception.
                if (result == Result.Success)
                {
                    fwuConnectionState = FwuConnectionState.FWUConnected;
                    connectionSuccess = true;
                }
            }
            catch (Exception e)
            {
                // Reached by exceptions thrown outside GetProcessState's own try block, such as
                // those from proxy creation or the cast.
                fwuConnectionState = FwuConnectionState.FWUConnectionFailed;
                diagnostics.Exception(e);
                connectionSuccess = false;
            }

            // True only on the path where the probe returned Success.
            return connectionSuccess;
        }

        public Result CancelUpdate()
        {
            // GetType reports the runtime type, so a derived class's name appears in the trace.
            // GetCurrentMethod supplies the method name, here CancelUpdate.
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            // Preset to Failed so that a thrown exception is reported as Failed rather than as a
            // default Result.
            Result result = Result.Failed;
            try
            {
                result = fwuApiProxy.CancelUpdate();
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                // Any exception, including one raised by the service's own processing, marks the
                // connection as lost. The same rule holds in every wrapper below.
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result ResumeUpdate()
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // Passed straight through; the service's Result is returned as is.
                result = fwuApiProxy.ResumeUpdate();
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result RemoveFailedHandset(string dnr)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // The dnr string goes to the service unchecked, so null or empty values are left
                // to the service to handle.
                result = fwuApiProxy.RemoveFailedHandset(dnr);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result SetUpdatePeriods(UpdatePeriod[] updatePeriods)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // The array is forwarded without validation; an empty or null array is left for
                // the service to accept or reject.
                result = fwuApiProxy.SetUpdatePeriods(updatePeriods);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result PauseUpdate()
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // Same pattern as ResumeUpdate and CancelUpdate: the service's Result, or Failed
                // after an exception.
                result = fwuApiProxy.PauseUpdate();
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result GetFirmwareList(out string[] firmwareList)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            // The out value is null if the remote call throws.
            firmwareList = null;

            Result result = Result.Failed;
            try
            {
                // On a normal return, firmwareList holds whatever the service set.
                result = fwuApiProxy.GetFirmwareList(out firmwareList);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result RescheduleHandset(string dnr)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // RescheduleHandset and RemoveFailedHandset both take the same dnr string and
                // differ only in the remote method they call.
                result = fwuApiProxy.RescheduleHandset(dnr);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result SetConfigurationParameters(ConfigurationParameters parameters)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // The parameters object is sent whole; no fields are checked here.
                result = fwuApiProxy.SetConfigurationParameters(parameters);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result StartUpdate()
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // Whether an update can start is decided by the service, and its Result is
                // returned unchanged.
                result = fwuApiProxy.StartUpdate();
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result GetFirmwareHandsetAssociations(out FirmwareHandsetAssociation[] associations)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            // Preset to null so callers get null rather than an unassigned value when the remote
            // call throws.
            associations = null;

            Result result = Result.Failed;
            try
            {
                // On a normal return, associations holds whatever the service set.
                result = fwuApiProxy.GetFirmwareHandsetAssociations(out associations);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result GetUpdatePeriods(out UpdatePeriod[] updatePeriods)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            // Null is what callers see on every failure path of this method.
            updatePeriods = null;
            Result result = Result.Failed;
            try
            {
                // A NullReferenceException is caught separately and treated as "no update
                // periods". It leaves the connection state untouched, returns Failed and keeps
                // updatePeriods null. This also covers a call made before Connect, because the
                // null proxy raises the same exception.
                result = fwuApiProxy.GetUpdatePeriods(out updatePeriods);
            }
            catch (NullReferenceException)
            {
                diagnostics.Trace((int)Diag.TraceLevel.Max, "No update periods defined.");
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result GetConfigurationParameters(out ConfigurationParameters parameters)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            // Callers get a default instance rather than null if the remote call throws.
            parameters = new ConfigurationParameters();

            Result result = Result.Failed;
            try
            {
                // On a normal return, the service's value replaces the default instance.
                result = fwuApiProxy.GetConfigurationParameters(out parameters);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result GetProcessState(out FWUProcessState processState)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            // Connected is only a placeholder value; callers must check the returned Result before
            // using processState.
            processState = FWUProcessState.Connected;

            Result result = Result.Failed;
            try
            {
                // The out value is overwritten only when the proxy returns normally.
                result = fwuApiProxy.GetProcessState(out processState);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result SetFirmwareHandsetAssociation(string firmwareVersion, HandsetTypes handsetType)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // The firmware version string and handset type are forwarded together, and the
                // association is made by the service.
                result = fwuApiProxy.SetFirmwareHandsetAssociation(firmwareVersion, handsetType);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result RemoveReadyHandsets()
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // No handset list is passed; the service decides which handsets count as ready.
                result = fwuApiProxy.RemoveReadyHandsets();
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result GetHandsetList(out Handset[] handsets)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            handsets = null;

            Result result = Result.Failed;
            try
            {
                // Preset to null above, so a thrown call yields a null array and Failed.
                result = fwuApiProxy.GetHandsetList(out handsets);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result AddHandsetList(Handset[] handsets)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // The array is forwarded as given; a null or empty list is not checked here.
                result = fwuApiProxy.AddHandsetList(handsets);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result SendFirmwareFile(byte[] fileData, string firmwareFileName)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // The whole file is passed as one byte array in a single remote call, so its full
                // size must be in memory before the call.
                result = fwuApiProxy.SendFirmwareFile(fileData, firmwareFileName);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result RemoveFirmwareFile(string firmwareFileName, HandsetTypes handsetType)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // Takes the same file name and handset type pairing that
                // SetFirmwareHandsetAssociation uses for a version.
                result = fwuApiProxy.RemoveFirmwareFile(firmwareFileName, handsetType);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }

        public Result RescheduleMovedHandset(Handset handset)
        {
            diagnostics.Trace((int)Diag.TraceLevel.Max, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            Result result = Result.Failed;
            try
            {
                // The whole Handset object is sent, not just a number as in RescheduleHandset.
                result = fwuApiProxy.RescheduleMovedHandset(handset);
            }
            catch (Exception e)
            {
                diagnostics.Exception(e);
                this.fwuConnectionState = FwuConnectionState.FWUNotConnected;
            }

            return result;
        }
    }
}
