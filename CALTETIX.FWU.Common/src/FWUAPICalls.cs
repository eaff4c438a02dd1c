/*
 * Remote contract the web application calls on the FWU service: every call returns a Result,
 * checked against Success, and each query hands its data back through an out parameter of
 * Serializable structures, which remoting copies by value.
 */
namespace CALTETIX.FWU.Common
{
	/// <summary>
	/// The FWU API: served by the FWU service over .NET Remoting (tcp://host:port/FWUService)
	/// and called by the web application.
	/// </summary>
	public interface FWUAPICalls
	{
		Result SetConfigurationParameters(ConfigurationParameters parameters);
		Result GetConfigurationParameters(out ConfigurationParameters parameters);
		Result SetUpdatePeriods(UpdatePeriod[] updatePeriods);
		Result GetUpdatePeriods(out UpdatePeriod[] updatePeriods);
		Result SetFirmwareHandsetAssociation(string firmwareVersion, HandsetTypes handsetType);
		Result GetFirmwareHandsetAssociations(out FirmwareHandsetAssociation[] associations);
		Result SendFirmwareFile(byte[] fileData, string firmwareFileName);
		Result RemoveFirmwareFile(string firmwareFileName, HandsetTypes handsetType);
		Result AddHandsetList(Handset[] handsets);
		Result GetHandsetList(out Handset[] handsets);
		Result GetProcessState(out FWUProcessState processState);
		Result StartUpdate();
		Result CancelUpdate();
		Result PauseUpdate();
		Result ResumeUpdate();
		Result RescheduleHandset(string dnr);
		Result RemoveReadyHandsets();
		Result RemoveFailedHandset(string dnr);
		Result GetFirmwareList(out string[] firmwareList);
		/// <summary>
		/// Takes the whole Handset rather than only its dnr as RescheduleHandset does, so its
		/// location and port name the FWU agent that reaches it.
		/// </summary>
		Result RescheduleMovedHandset(Handset handset);
	}
}
