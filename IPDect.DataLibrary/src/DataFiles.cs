using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    /// <summary>
    /// Description of DataFiles.
    /// </summary>
    public sealed class DataFiles
    {
        #region Fields

        /// <summary>
        /// This is shared by all callers. It stays null until Initialize runs.
        /// </summary>
        private static ResourceManager rm;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref = "DataFiles" /> class.
        /// Constructor
        /// </summary>
        private DataFiles() 
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets string resource.
        /// </summary>
        /// <param name="id">Resource string id.</param>
        /// <param name="appendText">Text string to add to resource.</param>
        /// <returns>String value of resource.</returns>
        public static string GetString(string id, string appendText)
        {
            // A null or empty appendText adds nothing, so the result equals GetString(id).
            return GetString(id) + (string.IsNullOrEmpty(appendText) ? string.Empty : appendText);
        }

        /// <summary>
        /// Gets string resource.
        /// </summary>
        /// <param name="id">Resource string id.</param>
        /// <returns>String value of resource.</returns>
        public static string GetString(string id)
        {
            string result = string.Empty;
            Diag.TraceProgramFlow(id);
            // Every lookup depends on Initialize having been called first. Until then each call
            // logs an error and returns an empty string.
            if (rm != null)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    try
                    {
                        // Strings are always looked up with the invariant culture, whatever the
                        // current UI culture is.
                        result = rm.GetString(id, CultureInfo.InvariantCulture);

                        // ResourceManager returns null for an unknown id. The exception is thrown
                        // only so that the catch below logs it, and the caller receives an empty
                        // string.
                        if (result == null)
                        {
                            result = string.Empty;
                            // The message itself is built through GetString, so a missing
                            // "noResStringFound" resource causes one more nested lookup and log
                            // entry before returning.
                            throw new System.ArgumentException(DataFiles.GetString("noResStringFound") + " \"" + id + "\"");
                        }
                    }
                    catch (Exception e)
                    {
                        Diag.Except(e);
                    }
                }
                else
                {
                    // The message comes from the same resource lookup, and an empty id is logged
                    // rather than thrown.
                    Diag.Except(DataFiles.GetString("nullOrEmptyString"));
                }
            }
            else
            {
                Diag.Except("Resource manager is not initialized");
            }

            return result;
        }

        /// <summary>
        /// Initializes class.
        /// </summary>
        public static void Initialize()
        {
            Assembly am = Assembly.GetExecutingAssembly();
            Diag.TraceProgramFlow(am.ToString());
            // The manager is created only once, so repeated calls are harmless.
            if (rm == null)
            {
                rm = new ResourceManager("IPDect.DataLibrary.Properties.Resource", am);
            }
        }

        #endregion Methods
    }
}
