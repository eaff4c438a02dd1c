using System.Xml.Serialization;


namespace CALTETIX.FWU.Service
{
	#region EnumTypes

	/// <summary>
	/// FWU Service Call Release Causes
	/// </summary>
    public enum ServiceCallReleaseCause : byte
    {
        /// <summary>
        /// Values run 0 to 7 in declaration order, so inserting a member would shift every later
        /// cause on the wire.
        /// </summary>
        NormalRelease = 0,
        Congestion,
        NotReachable,
        Unknown,
        BoardOutOfService,
        DroppedCall,
        Timeout,
        Rejected
    }

	/// <summary>
	/// FWU Service Requests
	/// </summary>
	public enum FWUServiceRequest : byte
	{ 
		/// <summary>
		/// Requests carry even codes and each response is the request code plus 1: setup 0x02 gives
		/// 0x03, release 0x04 gives 0x05, data 0x06 gives 0x07.
		/// </summary>
		FWUServiceCallSetupRequest		= 0x02,
		FWUServiceCallReleaseRequest	= 0x04,
		FWUServiceDataRequest			= 0x06,
		SetupServiceCall				= FWUServiceCallSetupRequest,
		ReleaseServiceCall				= FWUServiceCallReleaseRequest,
		TransparentData					= FWUServiceDataRequest
    }
    
	/// <summary>
	/// FWU Service Responses
	/// </summary>
    public enum FWUServiceResponse : byte
    {
        FWUServiceCallSetupConfirm      = 0x03,
        FWUServiceCallReleaseIndication	= 0x05,
        FWUServiceDataIndication		= 0x07
    }
	
	/// <summary>
	/// Status enumerator for FWU communication
	/// </summary>
	public enum Status : byte 
	{
		Success 		= 0,
		OK				= Success,
		NotSupported	= 1,
		BadArguments	= 2,
		BadAddress		= 3,
		BadFunction		= 4,
		BadHandle		= 5,
		BadData			= 6,
		BadLength		= 7,
		NoMemory		= 8,
		NoDevice		= 9,
		NoData			= 10,
		Retry			= 11,
		NotReady		= 12,
		IO				= 13,
		CRC				= 14,
		Cancelled		= 15,
		Reset			= 16,
		Pending			= 17,
		Busy			= 18,
		Timeout			= 19,
		Overflow		= 20,
		NotFound		= 21,
		Stalled			= 22,
		Denied			= 23,
		Rejected		= 24,
		Ambiguous		= 25,
		NoResource		= 26,
		NotConnected    = 27,   
		Offline			= 28,
		RemoteError     = 29,     
	}

	/// <summary>
	/// Transparent data operation identifiers for FWU communication
	/// </summary>
	public enum TransparentDataOperations : byte
	{
		/// <summary>
		/// Each confirm code is its request code plus 1, for example 0x42 gives 0x43.
		/// </summary>
		FWUDeviceVersionRequest			=	0x12,
		FWUDeviceVersionConfirm			=	0x13,
        FWUDeviceInfoRequest			=	0x17,
        FWUDeviceInfoConfirm			=	0x18,
        FWURangeEraseRequest			=	0x32,
		FWURangeEraseConfirm			=	0x33,
		FWUBlockWriteRequest			=	0x40,
		FWUBlockWriteConfirm			=	0x41,
		FWUBlockCrcRequest				=	0x42,
		FWUBlockCrcConfirm				=	0x43,
		FWUModeRequest					=	0x50,
		FWUModeConfirm					=	0x51
	}
	
	/// <summary>
	/// Message type identifier for FWU communication
	/// </summary>
	public enum MessageType : byte
	{
		Request							= 0x00,
		Response						= 0x01,
    }

    /// <summary>
    /// FWU Modes. Different modes of the FWU.
    /// </summary>
    public enum FWUModes : byte
    {
        Main = 0x01,
        Current = 0x04,
        Other = 0x05,
        TempArea = 0x06,
    }
	#endregion
}
