namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Request structure for FWU device version.
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct DeviceVersionRequest
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
	}

    /// <summary>
    /// Request structure for FWU device info.
    /// </summary>
    [TagLengthValueBinarySerializable]
    struct DeviceInfoRequest
    {
        [TagLengthValueBinarySerializable(Index = 0)]
        public byte deviceNumber;
        [TagLengthValueBinarySerializable(Index = 1)]
        public CALTETIX.FWU.Service.FWUModes mode;
    }

    /// <summary>
	/// Response structure for FWU device version.
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct DeviceVersionResponse
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public CALTETIX.FWU.Service.Status status;
		[TagLengthValueBinarySerializable(Index = 2)]
		public short version;
		[TagLengthValueBinarySerializable(Index = 3)]
		public short maxMailSize;
		[TagLengthValueBinarySerializable(Index = 4)]
		public CALTETIX.FWU.Common.HandsetTypes deviceID;
		[TagLengthValueBinarySerializable(Index = 5)]
		public int targetData;
		[TagLengthValueBinarySerializable(Index = 6)]
		public CALTETIX.FWU.Service.FWUModes mode;
        [TagLengthValueBinarySerializable(Index = 7)]
        public CALTETIX.FWU.Service.LinkDate linkDate;
        [TagLengthValueBinarySerializable(Index = 8)]
        public int releaseLabel;
    }

	/// <summary>
	/// Link date structure containing date information for link release date
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct LinkDate
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public int fourBytes;
		[TagLengthValueBinarySerializable(Index = 1)]
		public byte oneByte;
	}

	/// <summary>
	/// Request structure for FWU set mode.
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct SetModeRequest
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public CALTETIX.FWU.Service.FWUModes mode;
	}

	/// <summary>
	/// Response structure for FWU set mode.
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct SetModeResponse
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public CALTETIX.FWU.Service.Status status;   
	}
	
	/// <summary>
	/// Request structure for FWU erase range
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct EraseRangeRequest
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public int startAddress;
		[TagLengthValueBinarySerializable(Index = 2)]
		public int size;
	}

	/// <summary>
	/// Response structure for FWU erase range.
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct EraseRangeResponse
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public Status status;  
	}

	/// <summary>
	/// Write block request structure
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct WriteBlockRequest
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public int address;
		/// <summary>
		/// The byte array is written without a length prefix, so its length must come from the
		/// outer frame length.
		/// </summary>
		[TagLengthValueBinarySerializable(SerializeArrayLength = false, Index = 2)]
		public byte[] data;
	}

	/// <summary>
	/// Write block response structure
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct WriteBlockResponse
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public Status status;   
	}

	/// <summary>
	/// Get block CRC request structure.
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct GetBlockCRCRequest
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public int address;
		[TagLengthValueBinarySerializable(Index = 2)]
		public int size;
	}

	/// <summary>
	/// Get block CRC response structure.
	/// </summary>
	[TagLengthValueBinarySerializable]
	struct GetBlockCRCResponse
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public byte deviceNumber;
		[TagLengthValueBinarySerializable(Index = 1)]
		public Status status;   
		[TagLengthValueBinarySerializable(Index = 2)]
		public ushort crc;
	}

	/// <summary>
	/// Generic message holding the message type and its data.
	/// </summary>
	[TagLengthValueBinarySerializable]
	public struct GenericMessage
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public MessageType messageType;
		[TagLengthValueBinarySerializable(Index = 1)]
		public object data;
	}

	/// <summary>
	/// Generic service request structure.
	/// </summary>
	[TagLengthValueBinarySerializable]
	public struct GenericRequest
	{
		/// <summary>
		/// Tags 3 and 4 are shared with GenericResponse, so a decoder can read the operation and
		/// the DNR before it knows the message direction.
		/// </summary>
		[TagLengthValueBinarySerializable(Tag = 3, Flexible = true, Index = 0)]
		public FWUServiceRequest operationID;
		/// <summary>
		/// Flexible is false for the DNR alone, unlike the tagged fields around it.
		/// </summary>
		[TagLengthValueBinarySerializable(Tag = 4, Flexible = false, Index = 1)]
		public string dnr;
		[TagLengthValueBinarySerializable(Tag = 5, Flexible = true, Index = 2)]
		public object board;
		[TagLengthValueBinarySerializable(Index = 3)]
		public object requestParameters;
	}

	/// <summary>
	/// Generic service response structure.
	/// </summary>
	[TagLengthValueBinarySerializable]
	public struct GenericResponse
	{
		[TagLengthValueBinarySerializable(Tag = 3, Flexible = true, Index = 0)]
		public FWUServiceResponse operationID;
		[TagLengthValueBinarySerializable(Tag = 4, Flexible = false, Index = 1)]
		public string dnr;
		[TagLengthValueBinarySerializable(Index = 2)]
		public object responseParameters;
	}

	/// <summary>
	/// Generic message carrying transparent data.
	/// </summary>
	[TagLengthValueBinarySerializable]
	public struct GenericTransparentDataMessage
	{
		[TagLengthValueBinarySerializable(Tag = 21, Flexible = true, Index = 0)]
		public TransparentData transparentData;
	}

	/// <summary>
	/// Confirmation of a service call release.
	/// </summary>
	[TagLengthValueBinarySerializable]
	public struct ServiceCallReleaseConfirmation
	{
		[TagLengthValueBinarySerializable(Tag = 22, Flexible = true, Index = 0)]
		public ServiceCallReleaseCause releaseCause;
	}

	/// <summary>
	/// Transparent data holding the operation and its data.
	/// </summary>
	[TagLengthValueBinarySerializable]
	public struct TransparentData
	{
		[TagLengthValueBinarySerializable(Index = 0)]
		public TransparentDataOperations operationId;
		[TagLengthValueBinarySerializable(Index = 1)]
		public object data;
	}

	/// <summary>
	/// Both handlers are invoked with BeginInvoke, so they run on thread pool threads and must not
	/// assume the caller's thread.
	/// </summary>
	public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs eventInfo);	
	public delegate void MessageFailedEventHandler(object sender, MessageFailedEventArgs eventInfo);
	public delegate void ResponseEventHandler(object sender, ResponseEventArgs responseInfo);
}
