using System;
using System.Text;
using System.Xml.Serialization;
using System.Diagnostics;
using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    /**
     * @brief Holds IP configuration for a specific CDA connection.
     */
    public class CdaConfig : IComparable<CdaConfig>, ICloneable
    {
        /* type member definition */
        internal const string SectionCda = "[CDA]";

        private string ipAddress;
        private int    port;

        /**
         * @brief Constructor
         *
         * Initializes all structure members to default values.
         */
        public CdaConfig()
        {
            // Starting with an empty string rather than null lets CalculateHashCode and CompareTo
            // run on a fresh instance without a NullReferenceException.
            Initialize();
        }

        /* property */
        /**
         * @brief Provides access to the IP-Address
         */
        public string IPAddress
        {
            [DebuggerStepThrough]
            get { return ipAddress; }
            [DebuggerStepThrough]
            set { ipAddress = value; }
        }
        /**
         * @brief Provides access to the port number
         */
        public int Port
        {
            [DebuggerStepThrough]
            get { return port; }
            [DebuggerStepThrough]
            set { port = value; }
        }

        /* methods */
        /**
         * @brief Calculates a hash code for the CDA configuration.
         *
         * @return  The calculated hash code.
         */
        public int CalculateHashCode()
        {
            Diag.TraceProgramFlow();

            // A null address throws here as well. With port 0 the port hash is 0, so the result is
            // just the address hash.
            return(ipAddress.GetHashCode() ^ port.GetHashCode());
        }

        /**
         * @brief Clones the current instance.
         *
         * @return  A new instance, which is a deep copy of the current.
         */
        public Object Clone()
        {
            CdaConfig duplicate = new CdaConfig();

            /* @@Debug   +++ */
            Diag.TraceProgramFlow();
            /* @@Debug   --- */

            duplicate.ipAddress = this.ipAddress;
            // Strings are immutable, so copying the reference is enough for a deep copy.
            duplicate.port      = this.port;

            return(duplicate);
        }

        /**
         * @brief Compares the current instance with another object of the same type.
         *
         * @param   other   The object against which to compare.
         * @return  A 32-bit signed integer that indicates whether this instance precedes, follows, or appears
         *          in the same position in the sort order as the value parameter. 
         */
        public int CompareTo(CdaConfig other)
        {
            int compareResult = -1;

            /* @@Debug   +++ */
            Diag.TraceProgramFlow();
            /* @@Debug   --- */

            if(other != null)
            {
                // The address match ignores case, so "Host" equals "host". A null address from the
                // IPAddress setter throws a NullReferenceException here.
                if((this.ipAddress.Equals(other.ipAddress, StringComparison.InvariantCultureIgnoreCase))
                && (this.port == other.port))
                {
                    compareResult = 0;
                }
                else
                {
                    // Any difference gives 1, whichever side is larger, so this tests equality
                    // only and gives no sort order; a.CompareTo(b) and b.CompareTo(a) can both be
                    // 1.
                    compareResult = 1;
                }
            }
            else
            {
                /* other  is empty, throw an exception */
                Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
            }

            return(compareResult);
        }
        /**
         * @brief Initializes all structure members to default values.
         */
        public void Initialize()
        {
            /* @@Debug   +++ */
            Diag.TraceProgramFlow();
            /* @@Debug   --- */

            ipAddress = String.Empty;
            port = 0;
        }
    } //CdaConfig
}
