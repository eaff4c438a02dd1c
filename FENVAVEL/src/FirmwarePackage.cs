/*
 * Holds one firmware package: its file name, the handset type looked up from a model ID when it is
 * built, and a sent flag that can change later. Equality and hashing depend on the file name
 * alone, so two instances for the same file are equal even when their handset types or sent flags
 * differ.
 */
using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using CALTETIX.FWU.Common;

namespace FENVAVEL
{
    /// <summary>
    /// Stores a firmware package.
    /// </summary>
    class FirmwarePackage
    {
       private string fileName;
       private HandsetTypes handsetType;
       private bool sent;
       
       public FirmwarePackage(string fwPackageName, int ppModelID, bool sent)
       {
           this.sent = sent;
           fileName = fwPackageName;
           // The model ID is resolved through Global.FwuManager only here, and the result is cast
           // to HandsetTypes; later changes in the manager do not reach this package.
           handsetType = (HandsetTypes)(Global.FwuManager.FindHandsetTypeByModelID(ppModelID));
       }

        /// <summary>
        /// Gets the firmware package name.
        /// </summary>
        public string FirmwarePackageName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return fileName; }
        }

        /// <summary>
        /// Gets the handset type.
        /// </summary>
        public HandsetTypes HandsetType
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return handsetType; }
        }

        /// <summary>
        /// Gets or sets the status of the firmware package.
        /// </summary>
        public bool Sent
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return sent; }
            [System.Diagnostics.DebuggerStepThrough]
            set { sent = value; }
        }

        public override bool Equals(object obj)
        {
            // The exact runtime type must match, so an instance of a derived class never equals a
            // FirmwarePackage.
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }

            FirmwarePackage pkg = (FirmwarePackage)obj;
            // A null file name makes the comparison false, even when both packages have null
            // names.
            if (this.fileName == null || pkg.fileName == null)
            {
                return false;
            }

            // string.Equals is ordinal and case-sensitive, so "fw.bin" and "FW.BIN" are different
            // packages.
            return this.fileName.Equals(pkg.fileName);
        }

        public override int GetHashCode()
        {
            if (this.fileName != null)
            {
                return this.fileName.GetHashCode();
            }

            // With no file name, the hash falls back to the default object hash.
            return base.GetHashCode();
        }

    }
}
