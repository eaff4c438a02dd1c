namespace CALTETIX.FWU.Common
{
    /// <summary>
    /// The connection state of the FENVAVEL to the Backend
    /// </summary>
    public enum FwuConnectionState
    {
        /// <summary>
        /// The FENVAVEL is not connected yet
        /// </summary>
        FWUNotConnected,
        /// <summary>
        /// The FENVAVEL is being connected
        /// </summary>
        FWUConnecting,
        /// <summary>
        /// The FENVAVEL is fully connected
        /// </summary>
        FWUConnected,
        /// <summary>
        /// The connection failed
        /// </summary>
        FWUConnectionFailed
    }
}
