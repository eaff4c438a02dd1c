using System;

namespace CALTETIX.FWU.Common
{
	/// <summary>
	/// Configuration parameters of the update process.
	/// </summary>
	[Serializable]
	public struct ConfigurationParameters
	{
		public short numberOfRetries;
		/// <summary>Minutes.</summary>
		public byte retryInterval;
		public short defaultMaxNoOfUpdates;
		public int automaticHandsetFirmwareUpdate;
		public int pari;
		public int fwuAgentPort;
	}

	/// <summary>
	/// Weekly period with its own maximum number of simultaneous updates. Days run from 0 (Monday)
	/// to 6 (Sunday) and hours from 0 to 24.
	/// </summary>
	[Serializable]
	public struct UpdatePeriod
	{
		public byte startDay;
		public byte startHour;
		public byte endDay;
		public byte endHour;
		public short nrOfUpdates;
	}

	/// <summary>
	/// The firmware file (name with extension) used for one handset type.
	/// </summary>
	[Serializable]
	public struct FirmwareHandsetAssociation
	{
		public HandsetTypes handsetType;
		public string firmwareFile;
	}

	/// <summary>
	/// A handset in the update list. The location and port are those of the FWU agent that
	/// reaches it; uploadedBytes is the progress, from 0 to 10000, in GetHandsetList.
	/// </summary>
	[Serializable]
	public struct Handset
	{
		public string dnr;
		public string location;
		public int port;
		public byte board;
		public HandsetState state;
		public int uploadedBytes;
		public HandsetTypes handsetType;
		public string usedFirmware;
		public short nrOfRetries;
		public int pari;
		public DateTime lastCommunicationTime;
		public DateTime lastRetryTime;
	}
}
