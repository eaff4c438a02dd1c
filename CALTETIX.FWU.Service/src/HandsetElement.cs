/*
 * Drives a firmware upload to one handset as a chain of asynchronous steps. Each Send method hands
 * a request to the Serializer, and the service reports answers through DataResponseReceived and
 * the service-call notifications, whose handlers send the next request. The chain runs call setup,
 * device version, current device info (the version check), temp-area info, then a block CRC. That
 * CRC leads either to a range erase and reconnect, or to 128-byte block writes that skip all-0xFF
 * blocks. A final CRC and a mode request end the upload, after which timers reconnect to check the
 * result. The state, uploadedBytes, serviceCallSetup, stopUpdate and waitToRestart fields, shared
 * with System.Timers handlers on pool threads, steer each branch.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Timers;
using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Service
{
    /// <summary>
    /// Holds the upload progress of one handset, copied from a Handset record in the constructor
    /// and exposed through the properties below; all traffic to the handset goes through the
    /// Serializer.
    /// </summary>
    public class HandsetElement
    {
        /// <summary>
        /// Location and size of the handset's temporary upload area, filled from the TempArea
        /// device-info reply; Size and StartAddress drive the CRC, erase and write addresses, while
        /// EraseSectorSize is only stored.
        /// </summary>
        internal struct TempAreaInfo
        {
            internal int EraseSectorSize;
            internal int Size;
            internal int StartAddress;
        }

        /// <summary>
        /// Source of the firmware image, read in slices of at most 128 bytes by offset; when it is
        /// null, StartUpdate fails the handset at once.
        /// </summary>
        private FirmwareFileHandler fileHandler;

        private readonly byte deviceNumber;
        /// <summary>
        /// Counts non-empty bytes only: it grows by a block on each write confirm, and on a resume
        /// it is rebuilt from the file, leaving out skipped all-0xFF blocks; it is reset together
        /// with uploadedBytes after an erase.
        /// </summary>
        private int actualUploadedBytes;
        private string address;
        private byte board;
        /// <summary>
        /// Which device-info query is outstanding, so DeviceInfoResponseReceived knows whether a
        /// reply describes the current firmware or the temp area; Other means no reply is expected.
        /// </summary>
        private FWUModes deviceInfoRequestMode;
        private Diag diag;
        private string dnr;
        private HandsetTypes handsetType;
        private DateTime lastCommunicationTime;
        private DateTime lastRetryTime;
        private short nbrOfRetries;
        private int pari;
        private int port;
        private Timer releaseTimer;
        private Timer rescheduleTimer;
        private Timer setupTimer;
        private Timer eraseTimer;
        private Timer poolTimer;
        private Serializer serializer;
        /// <summary>
        /// Set as soon as a setup is requested rather than when it is confirmed, and cleared on any
        /// release or message failure; StopUpdate and the wait timers use it to decide between
        /// releasing a call and opening one.
        /// </summary>
        private bool serviceCallSetup;
        private HandsetState state;
        /// <summary>
        /// When true, replies and timer callbacks stop sending further upload steps; it is also set
        /// when the version check finds the firmware already installed.
        /// </summary>
        private bool stopUpdate;
        private TempAreaInfo tempAreaInfo;
        /// <summary>
        /// File offset up to which the temp area is written or known to be empty; the next block is
        /// read here, and its temp-area address is StartAddress plus this value.
        /// </summary>
        private int uploadedBytes;
        private string usedFirmware;
        /// <summary>
        /// True between an accepted range erase and the erase timer firing; it keeps the release
        /// handler from moving the state to InProcess and lets StopUpdate cancel the pending
        /// restart.
        /// </summary>
        private bool waitToRestart;
        /// <summary>
        /// True during the reschedule wait after a failed message that has not yet used up the
        /// retries.
        /// </summary>
        private bool waitingAfterFailed;

        /// <summary>
        /// Passed unchanged to Serialize, and only for block CRC requests.
        /// </summary>
        private readonly int crcTimeout = 120;
        private readonly byte dataBlockLength = 128;
        /// <summary>
        /// Clears bit 31 of the reported erase sector size, so the stored value is never negative;
        /// for example 0x80001000 becomes 0x1000.
        /// </summary>
        private readonly int eraseMask = 0x7FFFFFFF;
        /// <summary>
        /// Minutes before the first check after the mode request; *60*1000 turns 10 into 600,000
        /// ms.
        /// </summary>
        private readonly short firstWaitAfterUpload = 10;
        /// <summary>
        /// Byte value that marks a block as empty; a block made only of it is never written.
        /// </summary>
        private readonly byte nullData = 0xFF;
        /// <summary>
        /// Seconds before an unconfirmed release is handled locally as a normal release.
        /// </summary>
        private readonly int releaseTimeout = 15;
        /// <summary>
        /// Seconds of the wait after a failed message: 30 × 1000 = 30,000 ms.
        /// </summary>
        private readonly int timeoutPeriod = 30;
        /// <summary>
        /// Seconds before an unconfirmed setup is handled as a Timeout release.
        /// </summary>
        private readonly int setupTimeout = 15;
        /// <summary>
        /// Seconds the handset is given after a range erase before a new service call is set up.
        /// </summary>
        private readonly byte waitAfterErase = 20;
        /// <summary>
        /// Minutes between repeated checks while waiting for the new firmware: 60 × 60 × 1000 =
        /// 3,600,000 ms.
        /// </summary>
        private readonly byte waitAfterUpload = 60;

        /// <summary>
        /// Copies the handset record, so progress such as uploadedBytes and the retry count carries
        /// over; actualUploadedBytes starts at 0 and is rebuilt from the file when a resumed
        /// upload's CRC matches.
        /// </summary>
        public HandsetElement(Handset handset, Serializer serializer, FirmwareFileHandler fileHandler)
        {
            dnr = handset.dnr;
            address = handset.location;
            port = handset.port;
            board = handset.board;
            state = handset.state;
            uploadedBytes = handset.uploadedBytes;
            handsetType = handset.handsetType;
            usedFirmware = handset.usedFirmware;
            nbrOfRetries = handset.nrOfRetries;
            pari = handset.pari;
            lastCommunicationTime = handset.lastCommunicationTime;
            lastRetryTime = handset.lastRetryTime;
            actualUploadedBytes = 0;
            waitingAfterFailed = false;
            serviceCallSetup = false;
            this.serializer = serializer;
            this.fileHandler = fileHandler;
            stopUpdate = false;
            diag = Diag.Instance();
            deviceInfoRequestMode = FWUModes.Other;
            waitToRestart = false;

            // Every timer is one-shot (AutoReset false); each handler disables its own timer
            // again, and the step that needs a timer re-enables it.
            rescheduleTimer = new Timer(timeoutPeriod * 1000);
            rescheduleTimer.AutoReset = false;
            rescheduleTimer.Elapsed += OnTimeout;

            releaseTimer = new Timer(releaseTimeout * 1000);
            releaseTimer.AutoReset = false;
            releaseTimer.Enabled = false;
            releaseTimer.Elapsed += OnReleaseTimeout;

            eraseTimer = new Timer(waitAfterErase * 1000);
            eraseTimer.AutoReset = false;
            eraseTimer.Enabled = false;
            eraseTimer.Elapsed += OnErase;

            setupTimer = new Timer(setupTimeout * 1000);
            setupTimer.AutoReset = false;
            setupTimer.Enabled = false;
            setupTimer.Elapsed += OnSetupTimeout;
            // poolTimer gets its interval only when BlockCrcResponseReceived arms it during
            // CompletingUpdate.
            poolTimer = new Timer
                            {AutoReset = false, Enabled = false};
            poolTimer.Elapsed += OnWaitingForNewFirmware;
        }

        public int ActualUploadedBytes
        {
            get { return actualUploadedBytes; }
            set { actualUploadedBytes = value; }
        }

        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public byte Board
        {
            get { return board; }
            set { board = value; }
        }

        public string Dnr
        {
            get { return dnr; }
        }

        public FirmwareFileHandler FirmwareHandler
        {
            get { return fileHandler; }
            set { fileHandler = value; }
        }

        public DateTime LastCommunicationTime
        {
            get { return lastCommunicationTime; }
            set { lastCommunicationTime = value; }
        }

        public DateTime LastRetryTime
        {
            get { return lastRetryTime; }
            set { lastRetryTime = value; }
        }

        public short NbrOfRetries
        {
            get { return nbrOfRetries; }
            set { nbrOfRetries = value; }
        }

        public int Pari
        {
            get { return pari; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public bool ServiceCallSetup
        {
            get { return serviceCallSetup; }
        }

        public HandsetState State
        {
            get { return state; }
            set { state = value; }
        }

        public bool StopUpdate
        {
            get { return stopUpdate; }
            set
            {
                stopUpdate = value;
                // Setting false only clears the flag and does not restart the step chain.
                if (stopUpdate)
                {
                    // With a call up, the setup and wait timers are stopped and a release is sent;
                    // the release timer completes the release locally if no confirmation arrives
                    // within 15 s.
                    if (serviceCallSetup)
                    {
                        setupTimer.Enabled = false;
                        poolTimer.Enabled = false;
                        SendReleaseServiceCallRequest();
                        releaseTimer.Enabled = true;
                    }
                    else if (waitToRestart)
                    {
                        // While waiting after an erase there is no call to release, so the pending
                        // restart is cancelled and a normal release is processed directly; with
                        // waitToRestart now false, a state that is not final becomes InProcess.
                        waitToRestart = false;
                        eraseTimer.Enabled = false; 
                        var cause = ServiceCallReleaseCause.NormalRelease;
                        ServiceCallReleasedResponseReceived(ref cause);
                    }
                }
            }
        }

        public HandsetTypes Type
        {
            get { return handsetType; }
        }

        public int UploadedBytes
        {
            get { return uploadedBytes; }
            set { uploadedBytes = value; }
        }

        public string UsedFirmware
        {
            get { return usedFirmware; }
            set { usedFirmware = value; }
        }

        public bool WaitingAfterFailed
        {
            get { return waitingAfterFailed; }
        }

        public bool WaitingToRestart
        {
            get { return waitToRestart; }
        }

        /// <summary>
        ///   This method is used by the service to notify the response to a Data Request has
        ///   been received.
        /// </summary>
        /// <param name = "transparentData">The response data, serialized as a byte[]</param>
        /// <param name = "stream">The stream used to complete the deserialization of the response</param>
        public void DataResponseReceived(TransparentData transparentData, MemoryStream stream)
        {
            // Any reply counts as contact, so the retry count resets before dispatch; the
            // operation ID selects the handler for the next upload step.
            lastCommunicationTime = DateTime.Now;
            nbrOfRetries = 0;

            switch (transparentData.operationId)
            {
                case TransparentDataOperations.FWUDeviceVersionConfirm:
                    DeviceVersionResponseReceived(transparentData);
                    break;
                case TransparentDataOperations.FWUDeviceInfoConfirm:
                    DeviceInfoResponseReceived(transparentData, stream);
                    break;
                case TransparentDataOperations.FWURangeEraseConfirm:
                    RangeEraseResponseReceived(transparentData);
                    break;
                case TransparentDataOperations.FWUBlockWriteConfirm:
                    BlockWriteResponseReceived(transparentData);
                    break;
                case TransparentDataOperations.FWUBlockCrcConfirm:
                    BlockCrcResponseReceived(transparentData);
                    break;
                case TransparentDataOperations.FWUModeConfirm:
                    ModeResponseReceived(transparentData);
                    break;
                default:
                    diag.Event("DNR " + dnr + " - Unexpected operation ID for this response");
                    break;
            }
        }

        /// <summary>
        ///   This method is used by the service to notify a failure has occurred while
        ///   processing a request.
        /// </summary>
        /// <param name = "maxRetries">The maximum number of retries allowed.</param>
        public void MessageFailedResponseReceived(int maxRetries)
        {
            // A failed message leaves no call open. Example with maxRetries 3 and no reply in
            // between: the first two failures set InProcess and start the 30-second wait, and the
            // third marks the handset Failed without a wait.
            serviceCallSetup = false;
            nbrOfRetries++;
            lastRetryTime = DateTime.Now;
            if (nbrOfRetries >= maxRetries)
            {
                state = HandsetState.Failed;
                waitingAfterFailed = false;
            }
            else
            {
                state = HandsetState.InProcess;
                waitingAfterFailed = true;
                rescheduleTimer.Enabled = true;
            }
        }

        /// <summary>
        ///   This method reinitializes the handset.
        /// </summary>
        public void Reschedule()
        {
            // Clearing both times to MinValue and the retry count returns the handset to a fresh
            // InProcess state; uploadedBytes is kept, so a later StartUpdate resumes through the
            // CRC check.
            state = HandsetState.InProcess;
            nbrOfRetries = 0;
            lastCommunicationTime = DateTime.MinValue;
            lastRetryTime = DateTime.MinValue;
            diag.Event("Handset with DNR " + dnr + " was rescheduled");
        }

        /// <summary>
        ///   This method is used by the service to notify the service call has been released by the
        ///   GCE system.
        /// </summary>
        /// <param name = "releaseCause">The release cause, as defined in the APS Designer's Guide</param>
        public void ServiceCallReleasedResponseReceived(ref ServiceCallReleaseCause releaseCause)
        {
            // Both timers are stopped first so neither fires for a call that is already gone; the
            // release, setup and StopUpdate paths also call this method locally.
            releaseTimer.Enabled = false;
            setupTimer.Enabled = false;
            serviceCallSetup = false;
            lastCommunicationTime = DateTime.Now;

            switch (releaseCause)
            {
                case ServiceCallReleaseCause.NormalRelease:
                    // A normal release moves only an active upload back to InProcess; a pending
                    // restart after an erase, or a finished or completing upload, keeps its state.
                    if (!waitToRestart && state != HandsetState.Successful && 
                        state != HandsetState.Failed && state != HandsetState.CompletingUpdate)
                    {
                        state = HandsetState.InProcess;
                    }
                    diag.Trace(Diag.TraceLevels.BusinessLogic, "DNR " + dnr + " - Normal service call release");
                    nbrOfRetries = 0;
                    break;
                case ServiceCallReleaseCause.Unknown:
                    // An Unknown cause is treated as the handset having moved, and the retry count
                    // is not reset.
                    state = HandsetState.LocationChange;
                    diag.Trace(Diag.TraceLevels.BusinessLogic, "DNR " + dnr + " - Location was changed");
                    break;
                default:
                    // Once the image is written, an abnormal release is ignored, and the ref
                    // argument is rewritten to NormalRelease so the caller sees it as one.
                    if (state == HandsetState.CompletingUpdate || state == HandsetState.Successful)
                    {
                        diag.Event(string.Format(CultureInfo.InvariantCulture,
                                                 "DNR {0} - Unexpected service call release because of {1}, ignore because upload was already successful",
                                                 dnr, releaseCause));
                        nbrOfRetries = 0;
                        releaseCause = ServiceCallReleaseCause.NormalRelease;
                    }
                    else
                    {
                        diag.Event(string.Format(CultureInfo.InvariantCulture,
                                                 "DNR {0} - Unexpected service call release because of {1}",
                                                 dnr, releaseCause));
                        // The failure time is recorded by copying the timestamp just taken for
                        // this release.
                        lastRetryTime = lastCommunicationTime;
                    }
                    break;
            }
        }

        /// <summary>
        ///   This method is used by the service to notify the service call has been setup by the
        ///   GCE system.
        /// </summary>
        public void ServiceCallSetupResponseReceived()
        {
            diag.Trace(Diag.TraceLevels.BusinessLogic, "DNR " + dnr + " - Service call setup succeeded");
            // Stopping the setup timer keeps OnSetupTimeout from turning this confirmed call into
            // a Timeout release; the device version request starts the step chain of each session.
            setupTimer.Enabled = false;
            lastCommunicationTime = DateTime.Now;
            nbrOfRetries = 0;

            SendDeviceVersionRequest();
        }

        /// <summary>
        ///   This method is used by the service to indicate the handset should be updated.
        /// </summary>
        public void StartUpdate()
        {
            diag.Trace(Diag.TraceLevels.BusinessLogic,
                                    "Start updating handset with DNR " + dnr);

            // Without a file handler there is nothing to upload, so the handset fails without any
            // request being sent.
            if (fileHandler == null)
            {
                diag.Exception("No firmware file handler defined for this handset type");
                state = HandsetState.Failed;
            }
            else
            {
                state = HandsetState.SettingUpForUpdate;
                // Recomputes fileHandler.NbrOfBytesToUpload from the file before the handset is
                // contacted.
                DetermineNbrOfBytesToUpload();
                // A call already flagged as set up, even one still awaiting its confirm, blocks a
                // second setup; the state has already become SettingUpForUpdate.
                if (serviceCallSetup)
                {
                    diag.Exception("Service call setup cannot be performed for handset with DNR " + dnr +
                                                  " because a service call setup was already made.");
                }
                else
                {
                    SendSetupServiceCallRequest();
                }
            }
        }

        /// <summary>
        ///   This method returns the DNR of the handset.
        /// </summary>
        /// <returns>The handset's DNR</returns>
        public override string ToString()
        {
            return dnr;
        }

        private void BlockCrcResponseReceived(TransparentData transparentData)
        {
            var response = (GetBlockCRCResponse)transparentData.data;
            if (response.status != Status.OK)
            {
                ReportWrongStatusReceived("BlockCRCConfirm", response.status);
            }
            else
            {
                // After a stop, the reply is dropped.
                if (!stopUpdate)
                {
                    // During CompletingUpdate, a CRC equal to that of an empty area of the full
                    // temp-area size leads to a new current-version check.
                    if (state == HandsetState.CompletingUpdate && response.crc == CRCCalculator.GetCrcForEmptyArea(tempAreaInfo.Size))
                    {
                        SendDeviceInfoRequest(FWUModes.Current);
                    }
                    else if (state == HandsetState.CompletingUpdate)
                    {
                        // Otherwise the handset is left alone for 60 minutes before
                        // OnWaitingForNewFirmware checks again, and any open call is released in
                        // the meantime.
                        poolTimer.Interval = waitAfterUpload * 60 * 1000;
                        poolTimer.Enabled = true;
                        if (serviceCallSetup)
                        {
                            SendReleaseServiceCallRequest();
                        }
                    }
                    else
                    {
                        // Blocks sit at the same offsets in the temp area as in the file, and
                        // skipped blocks are left unwritten, so the CRC of the first uploadedBytes
                        // file bytes is the expected content.
                        var data = fileHandler.GetData(0, uploadedBytes);
                        // A complete image whose CRC matches moves on to the mode request; a
                        // mismatch releases the call and fails the handset.
                        if (uploadedBytes == fileHandler.FileLength)
                        {
                            if (response.crc != CRCCalculator.GetCRC(data))
                            {
                                diag.Event(
                                    "DNR " + dnr + " - Upload finished, but the CRC is incorrect");
                                diag.Event("Used size: " + uploadedBytes);
                                diag.Event("Computed value: " + CRCCalculator.GetCRC(data));
                                diag.Event("Received value: " + response.crc);
                                SendReleaseServiceCallRequest();
                                state = HandsetState.Failed;
                            }
                            else
                            {
                                diag.Event("File correctly uploaded");
                                SendFwuModeRequest(FWUModes.Other);
                            }
                        }
                        else if ((uploadedBytes == 0 && response.crc != CRCCalculator.GetCrcForEmptyArea(tempAreaInfo.Size)) 
                            || (uploadedBytes > 0 && response.crc != CRCCalculator.GetCRC(data)))
                        {
                            // A temp area that is neither empty at the start nor matching the
                            // bytes covered so far is erased over its whole size; the erase reply
                            // then restarts the session from zero.
                            SendRangeEraseRequest(tempAreaInfo.StartAddress, tempAreaInfo.Size);
                        }
                        else
                        {
                            // When resuming with matching content, actualUploadedBytes is rebuilt
                            // from the file, and writing then continues at uploadedBytes.
                            if (uploadedBytes > 0 && actualUploadedBytes == 0)
                            {
                                DetermineActualUploadedBytes();
                            }
                            UploadNextDataBlock();
                        }
                    }
                }
            }
        }

        private void BlockWriteResponseReceived(TransparentData transparentData)
        {
            var response = (WriteBlockResponse)transparentData.data;
            if (response.status != Status.OK)
            {
                ReportWrongStatusReceived("WriteBlockConfirm", response.status);
            }
            else
            {
                // The counters always advance by the full 128 bytes; for example, a 1000-byte
                // file's last write starts at 896, the counter reaches 1024, and it is clamped
                // back to 1000 below before the CRC request.
                uploadedBytes += dataBlockLength;
                actualUploadedBytes += dataBlockLength;
                if (!stopUpdate)
                {
                    // If file data remains, the next block follows; otherwise a CRC over the
                    // covered length checks the whole upload.
                    if (uploadedBytes < fileHandler.FileLength)
                    {
                        UploadNextDataBlock();
                    }
                    else
                    {
                        if (uploadedBytes > fileHandler.FileLength)
                        {
                            diag.Event("More data than it should was uploaded !!!");
                            uploadedBytes = fileHandler.FileLength;
                        }
                        SendBlockCrcRequest(tempAreaInfo.StartAddress, uploadedBytes);
                    }
                }
            }
        }

        private void DetermineActualUploadedBytes()
        {
            // Walks the covered range in 128-byte steps and adds only blocks that are not all
            // 0xFF; for example, uploadedBytes 384 with blocks data, empty, data adds 256. The
            // caller invokes it only while the total is 0.
            var i = 0;
            while (i < uploadedBytes)
            {
                var remaining = fileHandler.FileLength - i;
                var toRead = remaining > dataBlockLength ? dataBlockLength : remaining;
                var data = fileHandler.GetData(i, toRead);

                if (!EmptyData(data))
                {
                    actualUploadedBytes += toRead;
                }

                i += toRead;
            }
            diag.Event(string.Format(CultureInfo.InvariantCulture, "Uploaded bytes = {0} actual uploaded bytes = {1}", uploadedBytes, actualUploadedBytes));
        }

        private void DetermineNbrOfBytesToUpload()
        {
            var fileSize = fileHandler.FileLength;
            var dataToRead = fileSize;
            var offset = 0;
            var toUpload = 0;

            // Uses the same block split as the upload, so the count matches what will be written;
            // a 300-byte file splits into 128, 128 and 44, and an all-0xFF middle block gives 172.
            while (dataToRead > 0)
            {
                var toRead = dataToRead > dataBlockLength ? dataBlockLength : dataToRead;
                var data = fileHandler.GetData(offset, toRead);

                if (!EmptyData(data))
                {
                    toUpload += toRead;
                }

                offset += toRead;
                dataToRead -= toRead;
            }

            fileHandler.NbrOfBytesToUpload = toUpload;
            diag.Trace(default(Diag.TraceLevels), string.Format(CultureInfo.InvariantCulture,
                                                                     "File size = {0} upload size = {1}",
                                                                     fileHandler.FileLength, fileHandler.NbrOfBytesToUpload));
        }

        private void DeviceInfoResponseReceived(TransparentData transparentData, MemoryStream stream)
        {
            var response = (DeviceInfoResponse)transparentData.data;
            // Deserialization is completed from the stream before any field of the reply is read.
            response.CompleteDeserialize(stream);

            if (response.status != Status.OK)
            {
                ReportWrongStatusReceived("DeviceInfoConfirm", response.status);
            }
            else
            {
                if (stopUpdate)
                {
                    // A stopped update only clears the expected mode and sends nothing.
                    deviceInfoRequestMode = FWUModes.Other;
                }
                else
                {
                    switch (deviceInfoRequestMode)
                    {
                        case FWUModes.Current:
                            // A version already on the handset ends the update as Successful and
                            // sets stopUpdate, so no later reply continues the chain.
                            if (FirmwareVersionAlreadyUsed(response.releaseLabel))
                            {
                                diag.Trace(Diag.TraceLevels.BusinessLogic, "DNR " + dnr + " - Handset firmware already upgraded");
                                state = HandsetState.Successful;
                                stopUpdate = true;
                                deviceInfoRequestMode = FWUModes.Other;
                                SendReleaseServiceCallRequest();
                            }
                            else
                            {
                                deviceInfoRequestMode = FWUModes.TempArea;
                                SendDeviceInfoRequest(FWUModes.TempArea);
                            }
                            break;
                        case FWUModes.TempArea:
                            // The temp-area geometry is refreshed in each session. The CRC then
                            // covers the whole temp area when nothing has been uploaded yet, or
                            // only the first uploadedBytes bytes when resuming, which matches the
                            // checks in BlockCrcResponseReceived.
                            tempAreaInfo.StartAddress = response.startAddress;
                            tempAreaInfo.Size = response.size;
                            tempAreaInfo.EraseSectorSize = response.eraseSctorSize & eraseMask;
                            deviceInfoRequestMode = FWUModes.Other;

                            if (uploadedBytes <= 0)
                            {
                                SendBlockCrcRequest(tempAreaInfo.StartAddress, tempAreaInfo.Size);
                            }
                            else
                            {
                                SendBlockCrcRequest(tempAreaInfo.StartAddress, uploadedBytes);
                            }
                            break;
                        default:
                            // A device-info reply with no query outstanding fails the handset.
                            diag.Trace(Diag.TraceLevels.BusinessLogic, "Not an interesting device info response");
                            state = HandsetState.Failed;
                            deviceInfoRequestMode = FWUModes.Other;
                            SendReleaseServiceCallRequest();
                            break;
                    }
                }
            }
        }

        private void DeviceVersionResponseReceived(TransparentData transparentData)
        {
            var response = (DeviceVersionResponse)transparentData.data;
            if (response.status != Status.OK)
            {
                ReportWrongStatusReceived("DeviceVersionConfirm", response.status);
            }
            else
            {
                // The reported device ID replaces the stored handset type.
                if (handsetType != response.deviceID)
                {
                    diag.Event("Different handset type received for DNR: " + dnr);
                    handsetType = response.deviceID;
                    if (!stopUpdate)
                    {
                        SendReleaseServiceCallRequest();
                    }
                }

                if (!stopUpdate)
                {
                    // The mode is recorded before sending, so the reply is read as
                    // current-firmware info.
                    deviceInfoRequestMode = FWUModes.Current;
                    SendDeviceInfoRequest(FWUModes.Current);
                }
            }
        }

        private bool EmptyData(byte[] data)
        {
            // A zero-length array counts as empty.
            for (var i = 0; i < data.Length; i++)
            {
                if (data[i] != nullData)
                {
                    return false;
                }
            }
            return true;
        }

        private bool FirmwareVersionAlreadyUsed(string releaseLabel)
        {
            // The pattern keeps the digits after the last "_v" in the leading word run and drops
            // the rest, with IgnoreCase also accepting "_V"; "HS_fw_v123.bin" and "REL_v123_beta"
            // both become "123" and match. A string without that shape is left whole, and the
            // digits are compared as text, so "0123" differs from "123".
            const string pattern = @"^\w+_v(?<version>\d+).*$";
            const string replacement = @"${version}";
            var versionFirmwareFile = Regex.Replace(fileHandler.FileName, pattern, replacement, RegexOptions.IgnoreCase);
            var versionDeviceInfo = Regex.Replace(releaseLabel, pattern, replacement, RegexOptions.IgnoreCase);

            return versionFirmwareFile.Equals(versionDeviceInfo, StringComparison.InvariantCultureIgnoreCase);
        }

        private void ModeResponseReceived(TransparentData transparentData)
        {
            var response = (SetModeResponse)transparentData.data;
            if (response.status != Status.OK)
            {
                ReportWrongStatusReceived("ModeConfirm", response.status);
            }
            else
            {
                if (!stopUpdate)
                {
                    // CompletingUpdate makes the next CRC reply, after reconnection, branch into
                    // the wait-for-new-firmware checks instead of the upload.
                    state = HandsetState.CompletingUpdate;
                    // The calling thread pauses for one second before the release is sent.
                    System.Threading.Thread.Sleep(1000);
                    SendReleaseServiceCallRequest();
                    // A separate one-shot timer makes the first check after 10 minutes, while
                    // later checks use poolTimer's 60 minutes. It is not kept in a field; after a
                    // stop, the stopUpdate check in OnWaitingForNewFirmware makes its firing do
                    // nothing.
                    var firstWait = new Timer(firstWaitAfterUpload*60*1000);
                    firstWait.Elapsed += OnWaitingForNewFirmware;
                    firstWait.AutoReset = false;
                    firstWait.Enabled = true;
                }
            }
        }

        private void OnErase(object sender, ElapsedEventArgs e)
        {
            // Fires 20 s after an accepted erase. The new call reruns version, info and CRC, and
            // because uploadedBytes was reset, the CRC is now compared with an empty temp area.
            eraseTimer.Enabled = false;
            waitToRestart = false;

            if (!stopUpdate)
            {
                SendSetupServiceCallRequest();
            }
        }

        private void OnReleaseTimeout(object sender, ElapsedEventArgs e)
        {
            // Without a confirmation within 15 s, the call is handled as normally released, which
            // clears serviceCallSetup.
            releaseTimer.Enabled = false;
            diag.Event("The service call release confirmation was not received in the allocated period of time for DNR: " + dnr);
            var releaseCause = ServiceCallReleaseCause.NormalRelease;
            ServiceCallReleasedResponseReceived(ref releaseCause);
        }

        private void OnSetupTimeout(object sender, ElapsedEventArgs e)
        {
            setupTimer.Enabled = false;
            // A missing setup confirmation is handled as a Timeout release, which clears
            // serviceCallSetup and records the retry time unless the image is already written;
            // after a stop, nothing is reported.
            if (!stopUpdate)
            {
                diag.Event(
                    "The service call setup confirmation was not received in the allocated period of time for DNR: " +
                    dnr);
                var releaseCause = ServiceCallReleaseCause.Timeout;
                ServiceCallReleasedResponseReceived(ref releaseCause);
            }
        }

        private void OnTimeout(object sender, ElapsedEventArgs e)
        {
            // Ends the wait started by MessageFailedResponseReceived, leaving the state InProcess.
            waitingAfterFailed = false;
            rescheduleTimer.Enabled = false;
        }

        private void OnWaitingForNewFirmware(object sender, ElapsedEventArgs e)
        {
            // Shared by poolTimer and the first-wait timer from ModeResponseReceived. With a call
            // still open, the CRC request goes straight to the completion check; otherwise a new
            // call reruns the whole chain, which may end at the version check.
            poolTimer.Enabled = false;
            if (!stopUpdate)
            {
                if (serviceCallSetup)
                {
                    diag.Trace(Diag.TraceLevels.BusinessLogic, "Service call already setup - retrieving the CRC");
                    SendBlockCrcRequest(tempAreaInfo.StartAddress, fileHandler.FileLength);
                }
                else
                {
                    diag.Trace(Diag.TraceLevels.BusinessLogic, "Initiate a new service call setup");
                    SendSetupServiceCallRequest();
                }
            }
        }

        private void RangeEraseResponseReceived(TransparentData transparentData)
        {
            var response = (EraseRangeResponse)transparentData.data;
            // Pending is accepted like OK, because completion is awaited not by a reply but by the
            // 20-second erase timer, after which a new call is set up.
            if (response.status != Status.Pending && response.status != Status.OK)
            {
                ReportWrongStatusReceived("RangeEraseConfirm", response.status);
            }
            else
            {
                // waitToRestart is set before the release so the release handler leaves the state
                // unchanged, and both counters restart from 0 for the erased temp area.
                waitToRestart = true;
                SendReleaseServiceCallRequest();
                eraseTimer.Enabled = true;
                actualUploadedBytes = 0;
                uploadedBytes = 0;
            }
        }

        private void ReportWrongStatusReceived(string responseType, Status status)
        {
            diag.Event("DNR " + dnr + " - Invalid status response received for " + responseType + ": " +
                                      status);
            // Any bad status fails the handset; the call is released here unless stopUpdate is
            // set, whose setter sends its own release when a call is up.
            state = HandsetState.Failed;
            if (!stopUpdate)
            {
                SendReleaseServiceCallRequest();
            }
        }

        private void SendBlockCrcRequest(int startAddress, int size)
        {
            TransparentData td;
            td.operationId = TransparentDataOperations.FWUBlockCrcRequest;
            td.data = new GetBlockCRCRequest()
                        {
                            deviceNumber = deviceNumber,
                            address = startAddress,
                            size = size
                        };
            // This is the only request that passes crcTimeout to Serialize.
            serializer.Serialize(FWUServiceRequest.TransparentData, dnr, board, td, address, port, crcTimeout);
        }

        private void SendBlockWriteRequest(int startAddress, byte[] data)
        {
            TransparentData td;
            td.operationId = TransparentDataOperations.FWUBlockWriteRequest;
            WriteBlockRequest wbr;
            wbr.deviceNumber = deviceNumber;
            wbr.address = startAddress;
            // The block is copied into a fresh array, so the request does not share the caller's
            // buffer.
            wbr.data = new byte[data.Length];
            Array.Copy(data, wbr.data, data.Length);
            td.data = wbr;
            serializer.Serialize(FWUServiceRequest.TransparentData, dnr, board, td, address, port);
        }

        private void SendDeviceInfoRequest(FWUModes mode)
        {
            TransparentData td;
            td.operationId = TransparentDataOperations.FWUDeviceInfoRequest;
            td.data = new DeviceInfoRequest()
                        {
                            deviceNumber = deviceNumber,
                            mode = mode
                        };
            serializer.Serialize(FWUServiceRequest.TransparentData, dnr, board, td, address, port);
        }

        private void SendDeviceVersionRequest()
        {
            TransparentData td;
            td.operationId = TransparentDataOperations.FWUDeviceVersionRequest;
            td.data = new DeviceVersionRequest()
                        {
                            deviceNumber = deviceNumber
                        };
            serializer.Serialize(FWUServiceRequest.TransparentData, dnr, board, td, address, port);
        }

        private void SendFwuModeRequest(FWUModes mode)
        {
            TransparentData td;
            td.operationId = TransparentDataOperations.FWUModeRequest;
            td.data = new SetModeRequest()
                        {
                            deviceNumber = deviceNumber,
                            mode = mode
                        };
            serializer.Serialize(FWUServiceRequest.TransparentData, dnr, board, td, address, port);
        }

        private void SendRangeEraseRequest(int startAddress, int size)
        {
            TransparentData td;
            td.operationId = TransparentDataOperations.FWURangeEraseRequest;
            td.data = new EraseRangeRequest()
                        {
                            deviceNumber = deviceNumber,
                            startAddress = startAddress,
                            size = size
                        };
            serializer.Serialize(FWUServiceRequest.TransparentData, dnr, board, td, address, port);
        }

        private void SendReleaseServiceCallRequest()
        {
            // Sends no payload; serviceCallSetup stays set until the release is confirmed or the
            // release timer handles it.
            serializer.Serialize(FWUServiceRequest.ReleaseServiceCall, dnr, board, null, address, port);
        }

        private void SendSetupServiceCallRequest()
        {
            // The flag is set and the 15-second setup timer armed before sending, so a missing
            // confirmation is reported by OnSetupTimeout.
            serviceCallSetup = true;
            setupTimer.Enabled = true;
            serializer.Serialize(FWUServiceRequest.SetupServiceCall, dnr, board, null, address, port);
        }

        private void UploadNextDataBlock()
        {
            // Reads at most 128 bytes at uploadedBytes and writes a non-empty slice at the same
            // offset inside the temp area; for a written block, uploadedBytes advances only when
            // the write is confirmed.
            var rest = fileHandler.FileLength - uploadedBytes;
            var toRead = rest > dataBlockLength ? dataBlockLength : rest;
            var data = fileHandler.GetData(uploadedBytes, toRead);

            if (!EmptyData(data))
            {
                SendBlockWriteRequest(tempAreaInfo.StartAddress + uploadedBytes, data);
            }
            else
            {
                // An all-0xFF slice is skipped without any request, and a run of such slices is
                // passed by recursion, one call per block.
                uploadedBytes += toRead;
                // When the file ends on skipped blocks there is no write confirm to trigger the
                // CRC check, so the final CRC check is requested directly from here.
                if (uploadedBytes == fileHandler.FileLength)
                {
                    SendBlockCrcRequest(tempAreaInfo.StartAddress, uploadedBytes);
                }
                else
                {
                    UploadNextDataBlock();
                }
            }
        }
    }
}
