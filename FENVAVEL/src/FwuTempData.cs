using CALTETIX.FWU.Common;

namespace FENVAVEL
{
    /// <summary>
    /// This structure holds FWU temporary data that is stored in the FWU file
    /// and not necessarily in the database.
    /// </summary>
    internal struct FwuTempData
    {
        /// <summary>
        /// The configuration parameters of the FWU file
        /// </summary>
        public ConfigurationParameters Configuration;

        /// <summary>
        /// The update periods defined in the file
        /// </summary>
        public UpdatePeriod[] UpdatePeriods;

        /// <summary>
        /// The firmware handset associatoins define between handsets and hardware / software versions
        /// </summary>
        public FirmwareHandsetAssociation[] firmwareHandsetAssociations;
    }
}
