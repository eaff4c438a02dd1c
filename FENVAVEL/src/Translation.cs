using System.Globalization;
using System.Resources;

namespace FENVAVEL
{
    /// <summary>
    /// This class provides automated translations of strings based on a ResourceManager class
    /// </summary>
    public sealed class Translation
    {
        public const string BaseName = "FENVAVEL.General";

        private Translation()
        {
        }

        /// <summary>
        /// Formats the given string using the string table associated with the resource manager, if found
        /// </summary>
        /// <param name="rm">The ResourceManager to use for the translation (may be NULL)</param>
        /// <param name="originalText">The text to translate (must not be NULL)</param>
        /// <param name="parameters">The parameters to format the translated text (may be NULL)</param>
        /// <returns>The translated text, or the original text if it wasn't found in the table</returns>
        public static string Translate(ResourceManager rm, string originalText, params object[] parameters)
        {
            if (string.IsNullOrEmpty(originalText))
                return string.Empty;

            // A null manager yields the original text, like a missing table
            // entry below.
            if (rm == null)
                return originalText;

            // Attempt to fetch the translation
            string translation = rm.GetString(originalText);
            // A missing entry returns the original text unformatted, with its parameters ignored.
            if (translation == null)
            {
                // Not found: just default to the visible variant
                return originalText;
            }

            // Attempt to format the translation
            try
            {
                // Translate all parameters if they're strings
                for (int i = 0, N = parameters.Length; i < N; ++i)
                {
                    // Null parameters get a placeholder so the formatted text still shows each
                    // slot.
                    if (parameters[i] == null)
                        parameters[i] = "(NO VALUE)";
                    else if (parameters[i].GetType() == typeof(string))
                    {
                        // Only exact string parameters are looked up in the table. Numbers, dates
                        // and subclasses are passed through and formatted with the invariant
                        // culture.
                        string param = parameters[i].ToString();
                        string paramTranslation = rm.GetString(param);
                        if (paramTranslation == null)
                            paramTranslation = param;
                        // This writes back into the caller's array, so an array passed explicitly
                        // is left holding translated values.
                        parameters[i] = paramTranslation;
                    }
                }

                // Format and return the translation, if no errors
                return string.Format(CultureInfo.InvariantCulture, translation, parameters);
            }
            catch (System.Exception)
            {
                // Formatting failed: we'll just return the translation
                return translation;
            }
        }
    }
}
