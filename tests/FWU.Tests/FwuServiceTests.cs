/*
 * Drives a separate FWU service process through the remoting API, the way the web application
 * does. Each test gets its own ServiceRun with a fresh data folder. Tests write settings, firmware
 * files, type associations and handset lists, then read them back through the matching getters.
 * Some tests stop and start the process in between to check what survives. The private helpers at
 * the end wrap the out-parameter getters so that every read also asserts Success. The last test
 * points a handset at an Agent on a free loopback port, so the service really contacts it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CALTETIX.FWU.Common;
using FwuAgent;
using Xunit;

namespace FWU.Tests
{
    /// <summary>The jobs of the FWU service, called over .NET Remoting as the web application calls them.</summary>
    public class FwuServiceTests
    {
        /// <summary>
        /// The firmware file name used for uploads and associations; its stem matches the release
        /// label written at the front of Image().
        /// </summary>
        private const string Firmware = "G355_v0157.bin";

        [Fact]
        public void ConfigurationParametersSurviveARestart()
        {
            // Disposing the ServiceRun kills the process if it is still running and deletes its
            // data folder, so tests share no state.
            using (var service = new ServiceRun())
            {
                var parameters = new ConfigurationParameters { numberOfRetries = 2, retryInterval = 7, defaultMaxNoOfUpdates = 4, automaticHandsetFirmwareUpdate = 1 };
                Assert.Equal(Result.Success, service.Api.SetConfigurationParameters(parameters));
                // Stop sends SIGTERM and waits, and Start relaunches on the same DataDir, so the
                // values come back only if the service stored them.
                service.Stop();
                service.Start();

                ConfigurationParameters read;
                Assert.Equal(Result.Success, service.Api.GetConfigurationParameters(out read));
                Assert.Equal(parameters, read);
            }
        }

        [Fact]
        public void UpdatePeriodsAreStored()
        {
            using (var service = new ServiceRun())
            {
                // One period, from day 0 hour 20 to day 4 hour 24, allowing 5 updates; the
                // read-back must match it field for field.
                var periods = new[] { new UpdatePeriod { startDay = 0, startHour = 20, endDay = 4, endHour = 24, nrOfUpdates = 5 } };
                Assert.Equal(Result.Success, service.Api.SetUpdatePeriods(periods));

                UpdatePeriod[] read;
                Assert.Equal(Result.Success, service.Api.GetUpdatePeriods(out read));
                Assert.Equal(periods, read);
            }
        }

        [Fact]
        public void FirmwareFilesAreSentListedAndRemoved()
        {
            using (var service = new ServiceRun())
            {
                Assert.Equal(Result.Success, service.Api.SendFirmwareFile(Image(), Firmware));
                // A name that climbs out of the firmware folder with "../" is refused with
                // OtherFailure rather than written.
                Assert.Equal(Result.OtherFailure, service.Api.SendFirmwareFile(Image(), "../" + Firmware));
                // The listing is polled because the test allows the file time to appear; Until
                // gives up after about 30 seconds and returns the last listing.
                Assert.Equal(new[] { Firmware }, ServiceRun.Until(() => Files(service), files => files.Length > 0));

                // A file stays while handsets in the list need it.
                Associate(service);
                Assert.Equal(Result.Success, service.Api.AddHandsetList(new[] { NewHandset("1001", 1, HandsetState.SCHEDULED) }));
                // Removal is refused while a SCHEDULED G355 handset is listed.
                Assert.Equal(Result.OtherFailure, service.Api.RemoveFirmwareFile(Firmware, HandsetTypes.G355));
                // Re-adding dnr 1001 as IDLE takes it off the list, since IDLE entries are not
                // kept, so the removal that follows succeeds.
                Assert.Equal(Result.Success, service.Api.AddHandsetList(new[] { NewHandset("1001", 1, HandsetState.IDLE) }));

                Assert.Equal(Result.Success, service.Api.RemoveFirmwareFile(Firmware, HandsetTypes.G355));
                Assert.Empty(ServiceRun.Until(() => Files(service), files => files.Length == 0));
                // Removing the file also clears the G355 association, which then reads as an empty
                // name.
                Assert.Equal(string.Empty, ServiceRun.Until(() => Association(service), file => file.Length == 0));
            }
        }

        [Fact]
        public void FirmwareIsAssignedToAHandsetType()
        {
            using (var service = new ServiceRun())
            {
                Associate(service);

                Assert.Equal(Firmware, Association(service));
            }
        }

        [Fact]
        public void HandsetListIsKept()
        {
            using (var service = new ServiceRun())
            {
                Associate(service);
                // The two FAILED handsets differ only in nrOfRetries; only this one, with 3
                // retries, can be rescheduled.
                Handset failedAfterRetries = NewHandset("1003", 1, HandsetState.FAILED);
                failedAfterRetries.nrOfRetries = 3;
                Assert.Equal(Result.Success, service.Api.AddHandsetList(new[] { NewHandset("1001", 1, HandsetState.SCHEDULED),
                    NewHandset("1002", 1, HandsetState.READY), failedAfterRetries, NewHandset("1004", 1, HandsetState.IDLE), NewHandset("1005", 1, HandsetState.FAILED) }));
                // The IDLE handset 1004 is dropped, and the others keep the order in which they
                // were added.
                Assert.Equal(new[] { "1001", "1002", "1003", "1005" }, Handsets(service).Select(h => h.dnr));

                Assert.Equal(Result.Success, service.Api.RescheduleHandset("1003"));
                Assert.Equal(Result.IllegalParameter, service.Api.RescheduleHandset("1005"));
                // An unknown dnr gives Fail, while a known handset in the wrong state gives
                // IllegalParameter.
                Assert.Equal(Result.Fail, service.Api.RescheduleHandset("9999"));
                Assert.Equal(HandsetState.SCHEDULED, Handsets(service).Single(h => h.dnr == "1003").state);

                // RemoveReadyHandsets drops 1002. RemoveFailedHandset drops only a FAILED entry,
                // so it refuses the SCHEDULED 1001.
                Assert.Equal(Result.Success, service.Api.RemoveReadyHandsets());
                Assert.Equal(Result.Success, service.Api.RemoveFailedHandset("1005"));
                Assert.Equal(Result.IllegalParameter, service.Api.RemoveFailedHandset("1001"));
                Assert.Equal(new[] { "1001", "1003" }, Handsets(service).Select(h => h.dnr));
            }
        }

        [Fact]
        public void UpdateRunIsStartedPausedResumedAndCancelled()
        {
            using (var service = new ServiceRun())
            {
                Associate(service);
                // A handset that is ready keeps the run going without calling any agent, and a scheduled one whose type
                // has no firmware any more waits without holding up a pause.
                Assert.Equal(Result.Success, service.Api.AddHandsetList(new[] { NewHandset("1002", 1, HandsetState.READY), NewHandset("1003", 1, HandsetState.SCHEDULED) }));
                // An empty file name clears the association, leaving SCHEDULED handset 1003 with
                // no firmware for its type.
                Assert.Equal(Result.Success, service.Api.SetFirmwareHandsetAssociation(string.Empty, HandsetTypes.G355));

                Assert.Equal(Result.Success, service.Api.StartUpdate());
                // While a run is going, a second start, a resume and a change of configuration are
                // all refused with ReqFailed.
                Assert.Equal(Result.ReqFailed, service.Api.StartUpdate());
                Assert.Equal(Result.ReqFailed, service.Api.ResumeUpdate());
                Assert.Equal(FWUProcessState.Automatic, State(service));
                Assert.Equal(Result.ReqFailed, service.Api.SetConfigurationParameters(new ConfigurationParameters()));

                Assert.Equal(Result.Success, service.Api.PauseUpdate());
                // The pause takes effect after the call returns, so the state is polled until it
                // reads Paused.
                Assert.Equal(FWUProcessState.Paused, ServiceRun.Until(() => State(service), s => s == FWUProcessState.Paused));
                Assert.Equal(Result.Success, service.Api.ResumeUpdate());
                Assert.Equal(FWUProcessState.Automatic, State(service));

                Assert.Equal(Result.Success, service.Api.CancelUpdate());
                // Cancelling ends in Idle and also empties the handset list.
                Assert.Equal(FWUProcessState.Idle, ServiceRun.Until(() => State(service), s => s == FWUProcessState.Idle));
                Assert.Empty(Handsets(service));
            }
        }

        [Fact]
        public void HandsetIsUpdatedThroughTheAgentAndTheRunResumesAfterARestart()
        {
            int agentPort = ServiceRun.FreePort();
            // The agent reports type G355 and release G355_v0150, which is older than the
            // G355_v0157 label in Image().
            var agent = new Agent(agentPort, (int)HandsetTypes.G355, "G355_v0150");
            agent.Start();
            using (var service = new ServiceRun())
            {
                Assert.Equal(Result.Success, service.Api.SendFirmwareFile(Image(), Firmware));
                ServiceRun.Until(() => Files(service), files => files.Length > 0);
                Associate(service);
                Assert.Equal(Result.Success, service.Api.AddHandsetList(new[] { NewHandset("1001", agentPort, HandsetState.SCHEDULED) }));

                Assert.Equal(Result.Success, service.Api.StartUpdate());
                Handset handset = ServiceRun.Until(() => Handsets(service)[0], h => h.state == HandsetState.WAITING_FOR_RESTART);
                Assert.Equal(HandsetState.WAITING_FOR_RESTART, handset.state);
                Assert.Equal(10000, handset.uploadedBytes);

                // The handset's new firmware is checked after the restart, which resumes the run.
                service.Stop();
                service.Start();
                // After the restart the run is Automatic again without a new StartUpdate.
                Assert.Equal(FWUProcessState.Automatic, State(service));
                Assert.Equal(HandsetState.READY, ServiceRun.Until(() => Handsets(service)[0], h => h.state == HandsetState.READY).state);
            }
            // The agent is stopped only after the using block has ended the service process.
            agent.Stop();
        }

        /// <summary>A firmware image: its release label and data (6 blocks), an erased block (not sent) and more data.</summary>
        private static byte[] Image()
        {
            // The 11 label bytes plus 757 data bytes make 768, which is six blocks of 128 bytes,
            // so the 128 bytes of 0xFF fill exactly the seventh block. The fixed seed 1 makes the
            // data the same on every run.
            byte[] data = new byte[757];
            new Random(1).NextBytes(data);
            return Encoding.ASCII.GetBytes("G355_v0157\0").Concat(data).Concat(Enumerable.Repeat((byte)0xFF, 128)).Concat(data).ToArray();
        }

        private static void Associate(ServiceRun service)
        {
            Assert.Equal(Result.Success, service.Api.SetFirmwareHandsetAssociation(Firmware, HandsetTypes.G355));
        }

        private static string Association(ServiceRun service)
        {
            FirmwareHandsetAssociation[] associations;
            Assert.Equal(Result.Success, service.Api.GetFirmwareHandsetAssociations(out associations));
            // Single throws unless exactly one association is for G355.
            return associations.Single(a => a.handsetType == HandsetTypes.G355).firmwareFile;
        }

        private static Handset NewHandset(string dnr, int agentPort, HandsetState state)
        {
            // Only dnr, port and state vary between tests; the location is loopback, so the port
            // alone picks the agent.
            return new Handset { dnr = dnr, location = "127.0.0.1", port = agentPort, board = 255, state = state, handsetType = HandsetTypes.G355, usedFirmware = "150", pari = 0x1234 };
        }

        private static string[] Files(ServiceRun service)
        {
            string[] files;
            // Each getter helper asserts Success, so a failing call fails the test at the read
            // rather than later on a null array.
            Assert.Equal(Result.Success, service.Api.GetFirmwareList(out files));
            return files;
        }

        private static Handset[] Handsets(ServiceRun service)
        {
            Handset[] handsets;
            Assert.Equal(Result.Success, service.Api.GetHandsetList(out handsets));
            return handsets;
        }

        private static FWUProcessState State(ServiceRun service)
        {
            FWUProcessState state;
            Assert.Equal(Result.Success, service.Api.GetProcessState(out state));
            return state;
        }
    }
}
