namespace CALTETIX.FWU.Common
{
	/// <summary>
	/// Result of every FWU API call. The FWU service and the web application name the
	/// same results differently; Success and ReqSucceeded are one value, because the web
	/// application tests the service's answers for Success.
	/// </summary>
	public enum Result
	{
		Success				= 0,
		ReqSucceeded		= Success,
		ReqFailed			= 1,
		Fail				= 2,
		IllegalParameter	= 3,
		OtherFailure		= 4,
		Failed				= 5,
		Error				= 6,
		InvalidState		= 7
	}

	/// <summary>
	/// State of the update process, stored as its number in FWUSettings.config. The web
	/// application reads the state by name (Enum.GetName): the names of equal values are
	/// ordered so that the runtime gives Idle, Automatic and Paused.
	/// </summary>
	public enum FWUProcessState
	{
		NotActive			= 0,
		Idle				= NotActive,
		Stopped				= NotActive,
		Active				= 1,
		Automatic			= Active,
		Ongoing				= Active,
		Update				= Active,
		Paused				= 2,
		Connected			= 3
	}

	/// <summary>
	/// Update state of a handset, stored as a number by the service (FWUData.xml) and by the web
	/// application (FWUState). Each value carries the service's names and the web application's
	/// names for it; the names of equal values are ordered so that Enum.GetName gives a name the
	/// web application's string table holds (IDLE, Scheduled, BUSY, ABORTED, WAITING_FOR_RESTART,
	/// Ready, MOVED, Failed), which its statistics page shows.
	/// </summary>
	public enum HandsetState
	{
		IDLE				= 0,
		Unknown				= IDLE,
		S1_Scheduled		= 1,
		Waiting				= S1_Scheduled,
		InProcess			= S1_Scheduled,
		Scheduled			= S1_Scheduled,
		SCHEDULED			= S1_Scheduled,
		SettingUpForUpdate	= 2,
		BUSY				= SettingUpForUpdate,
		Establishing		= SettingUpForUpdate,
		Updating			= SettingUpForUpdate,
		ABORTED				= 3,
		WAITING_FOR_RESTART	= 4,
		CompletingUpdate	= WAITING_FOR_RESTART,
		Releasing			= WAITING_FOR_RESTART,
		ReadyForUpdate		= WAITING_FOR_RESTART,
		Successful			= 5,
		Finished			= Successful,
		READY				= Successful,
		Ready				= Successful,
		UpdateFinished		= Successful,
		LocationChange		= 6,
		MOVED				= LocationChange,
		MOVED_OK			= LocationChange,
		Failed				= 7,
		FAILED				= Failed
	}

	/// <summary>
	/// Device identifiers of the handset types that can be updated, as the handset reports them.
	/// Each value is one handset model of the web application (PIXIE is the C124).
	/// </summary>
	public enum HandsetTypes
	{
		G355				= 228196395,
		G955				= 228196396,
		I755				= 228196406,
		M155				= 228196410,
		PIXIE				= 228196411
	}
}
