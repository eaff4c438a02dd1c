namespace IPDect.DataLibrary
{
    using IPDect.CommonLibrary;

    /// <summary>
    /// PBX types by make, numbered as the General.Pbx* types they are (the PBX numbers of the
    /// IpRangeN settings).
    /// </summary>
    public enum PbxType
    {
        Ericsson_ISG = General.PbxIs3000,
        Ericsson_PDS = General.Pbx2000Ips,
        Ascom_IPC_Large = General.PbxIpk,
        SranoCallManager = General.PbxSv7000,
        Siemens_OpenScape = General.PbxSip,
        Ascom_IPC_Small = General.PbxIpc500,
        Ascom_IPC_Medium = General.PbxIpc100,
        Siemens_SIP_Controller = General.PbxSv8100
    }
}
