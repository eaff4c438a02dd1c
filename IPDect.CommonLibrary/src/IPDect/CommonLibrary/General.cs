/*
 * Static helper collection for a Windows Forms application: it holds PBX type codes, application
 * caption strings and small string, path, bit and validation routines. SetApplicationTitle fills
 * the caption fields, and the AppTitle, AppError, AppException, AppWarning and AppExeName getters
 * throw until it has been called. ValidateValue depends on this order because it reads AppWarning
 * for its message box caption. ToUtf8 and FromUtf8 are inverse operations, and so are ToAsciiHex
 * and FromAsciiHex for characters up to 0xFF. Most methods report to Diag tracing, and several log
 * failures there instead of passing them to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// All members are static, and the private constructor stops instances from being created.
    /// </summary>
    public sealed class General
    {
        #region private const's

        /// <summary>
        /// Upper bound on how many PBXs may be configured.
        /// </summary>
        public const int MaxNbrOfPbxs = 20;

        public const int Pbx2000Ips = 3;      // MDFA
        public const int PbxH323 = 7;         // MDGA - standalone H.323 terminal (GUIs/extensions not defined in the DataGrid)
        public const int PbxIpc100 = 9;       // MDHA - standalone SIP-terminal (GUIs/extensions not defined in the DataGrid)
        public const int PbxIpc500 = 8;       // MDHA
        public const int PbxIpk = 4;          // MDEA
        public const int PbxIs3000 = 2;       // MD6A
        /// <summary>
        /// Equals the highest type code, PbxSv8500, so valid codes run from 0 to 12.
        /// </summary>
        public const int PbxLastType = 12;
        public const int PbxMultiSite = 0;    // MD5A
        public const int PbxSip = 6;          // MDHA
        public const int PbxSv7000 = 5;       // MD7A
        public const int PbxSv8100 = 10;      // MDFA
        public const int PbxSv8300 = 11;      // MDIA
        public const int PbxSv8500 = 12;      // MDLA
        public const int PbxTraditionalDect = 1; // SD5V

        /// <summary>
        /// Sentinel meaning "no match". GetEnumIndexForValue returns it when the value is not
        /// found.
        /// </summary>
        public const int PbxUnknown = Int32.MinValue;

        #endregion private const's

        #region private string's

        /// <summary>
        /// Each caption field starts empty, and its getter treats empty as "not initialised" until
        /// SetApplicationTitle assigns it.
        /// </summary>
        private static string appError = String.Empty;
        private static string appException = String.Empty;
        private static string appExeName = String.Empty;
        private static string appTitle = String.Empty;
        private static string appWarning = String.Empty;

        #endregion private string's

        #region private const string's

        /// <summary>
        /// Matches only strings made up entirely of 0-9, * and #, as keyed on a phone pad. The *
        /// quantifier lets it match an empty string, but ValidDigits handles empty input before it
        /// gets here.
        /// </summary>
        private const string AllowedDigits = @"^[0-9\*\#]*$";

        #endregion private const's

        private General()
        {
        }

        #region public string properties

        /// <summary>
        /// All five caption getters throw InvalidOperationException while their field is empty.
        /// </summary>
        public static string AppError
        {
            [DebuggerStepThrough]
            get
            {
                if (appError.Length == 0)
                {
                    throw new InvalidOperationException("Application title not set!");
                }
                else
                {
                    return appError;
                }
            }
        }

        public static string AppException
        {
            [DebuggerStepThrough]
            get
            {
                if (appException.Length == 0)
                {
                    throw new InvalidOperationException("Application title not set!");
                }
                else
                {
                    return appException;
                }
            }
        }


        public static string AppExeName
        {
            [DebuggerStepThrough]
            get
            {
                if (appExeName.Length == 0)
                {
                    throw new InvalidOperationException("Application exe name not set!");
                }
                else
                {
                    return appExeName;
                }
            }
        }

        public static string AppTitle
        {
            [DebuggerStepThrough]
            get
            {
                if (appTitle.Length == 0)
                {
                    throw new InvalidOperationException("Application title not set!");
                }
                else
                {
                    return appTitle;
                }
            }
        }

        public static string AppWarning
        {
            [DebuggerStepThrough]
            get
            {
                if (appWarning.Length == 0)
                {
                    throw new InvalidOperationException("Application title not set!");
                }
                else
                {
                    return appWarning;
                }
            }
        }

        #endregion public string properties

        #region public methods

        /// <summary>
        /// Returns the first byte of the ASCII encoding, so "A" gives 65. Encoding.ASCII turns
        /// non-ASCII characters into '?' (63), and an empty string throws IndexOutOfRangeException.
        /// </summary>
        public static int Asc(string ch)
        {
            Diag.TraceProgramFlow();

            return Encoding.ASCII.GetBytes(ch)[0];
        }

        /// <summary>
        /// Convert.ToChar throws OverflowException for values outside 0 to 65535.
        /// </summary>
        public static char Chr(int val)
        {
            Diag.TraceProgramFlow();

            return Convert.ToChar(val);
        }

        /// <summary>
        /// Uses the invariant culture so numbers and dates format the same way on every machine
        /// locale.
        /// </summary>
        [DebuggerStepThrough()]
        public static string Format(string formatText, params object[] data)
        {
            return String.Format(CultureInfo.InvariantCulture, formatText,data);
        }

        /// <summary>
        /// Parses a comma-separated list of hex bytes back into characters, for example "48,69"
        /// gives "Hi". An empty item, such as one after a trailing comma, makes Int32.Parse throw
        /// FormatException. Null or empty input gives an empty string.
        /// </summary>
        public static string FromAsciiHex(string input)
        {
            StringBuilder output = new StringBuilder();

            if (!String.IsNullOrEmpty(input))
            {
                String[] strAsciiHexValues = input.Split(',');

                for (int i = 0; i <= strAsciiHexValues.GetUpperBound(0); i++)
                {
                    output.Append((char)Int32.Parse(strAsciiHexValues[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                }
            }

            return output.ToString();
        }

        /// <summary>
        /// Reverses ToUtf8. Each input character carries one UTF-8 byte in its low 8 bits.
        /// </summary>
        public static string FromUtf8(string input)
        {
            Diag.TraceProgramFlow(input);

            if (input != null)
            {
                // One byte per input char.
                byte[] bbb = new byte[input.Length];
                StringBuilder retval = new StringBuilder();

                // Each char holds one UTF-8 byte (as produced by ToUtf8); the low 8 bits are
                // taken and the bytes are then decoded as UTF-8.
                for (int i = 0; i < input.Length; i++)
                {
                    bbb[i] = (byte)input[i];
                }
                // For example, the characters U+00C3 U+00A9 become the bytes C3 A9, which decode
                // to "é".
                retval.Append(Encoding.UTF8.GetString(bbb));

                return retval.ToString();
            }
            else
            {
                throw new ArgumentNullException("input");
            }
        }

        /// <summary>
        /// Returns the position of val within Enum.GetValues, not the value itself, or PbxUnknown
        /// if nothing matches. The (int) unboxing needs an enum whose underlying type is int; any
        /// other type throws InvalidCastException.
        /// </summary>
        public static int GetEnumIndexForValue(Type enumType, int val)
        {
            if (enumType != null)
            {
                Array values = Enum.GetValues(enumType);
                int retval = PbxUnknown;

                Diag.TraceProgramFlow(enumType.ToString());

                for (int i = 0; i <= values.GetUpperBound(0); i++)
                {
                    if (((int)values.GetValue(i)) == val)
                    {
                        retval = i;
                        break;
                    }
                }

                return retval;
            }
            else
            {
                throw new ArgumentNullException("enumType");
            }
        }

        /// <summary>
        /// Returns version info for the specified file given by fullPath. If an exception occur then the 
        /// retval will be an empty string.
        /// </summary>
        /// <param name="fullPath">Full path pointing to the file we want to retrieve version information about.</param>
        /// <returns>File version as string (aa.bb.cc.dd format) or an empty string.</returns>
        public static string GetFileVersionInfo(string fullPath)
        {
            string retval = String.Empty;

            Diag.TraceProgramFlow(fullPath);

            try
            {
                if (!String.IsNullOrEmpty(fullPath))
                {
                    if (File.Exists(fullPath))
                    {
                        var info = FileVersionInfo.GetVersionInfo(fullPath);
                        if (info.FileVersion != null) retval = info.FileVersion.Replace(',', '.');
                    }
                    else
                    {
                        // A missing file returns this message text, not an empty string, so
                        // callers cannot treat every non-empty result as a version.
                        retval = Format("File {0} not found!", Path.GetFileName(fullPath));
                    }
                }
                else if (fullPath == null)
                {
                    throw new ArgumentNullException("fullPath");
                }
            }
            catch (Exception ex)
            {
                Diag.Trace(Diag.TraceLevels.TidDebug, ex);
                Diag.Trace(Diag.TraceLevels.TidDebug, fullPath);
            }

            return retval;
        }

        /// <summary>
        /// Maps the three newest type codes onto older ones so they share behaviour: 10 becomes 8
        /// (PbxIpc500), 11 becomes 3 (Pbx2000Ips) and 12 becomes 5 (PbxSv7000). Any other code
        /// passes through unchanged.
        /// </summary>
        public static int GetPbxTypeValue(int pbx)
        {
            int retval = pbx;

            Diag.TraceProgramFlow();

                switch (pbx)
                {
                    case 10: // MDFA/5 adjustment
                        retval = PbxIpc500;
                        break;

                    case 11: // MDIA/7 adjustment
                        retval = Pbx2000Ips;
                        break;

                    case 12: // MDLA/8 adjustment
                        retval = PbxSv7000;
                        break;

                    default:
                        break;
                }
            return retval;
        }

        /// <summary>
        /// True only for codes 6, 9, 8 and 10. Every other code, including 11 and 12, returns
        /// false.
        /// </summary>
        public static bool IsSipPbx(int pbx)
        {
            bool retval = false;

            Diag.TraceProgramFlow();

            switch (pbx)
            {
                case PbxSip:
                case PbxIpc100:
                case PbxIpc500:
                case PbxSv8100:
                    retval = true;
                    break;

                default:
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Adds one trailing backslash when it is missing, so "C:\data" becomes "C:\data\". Null or
        /// empty input is traced and returned unchanged.
        /// </summary>
        public static string QualifyPath(string path)
        {
            Diag.TraceProgramFlow(path);

            if (!String.IsNullOrEmpty(path))
            {
                if (!path.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase))
                {
                    path = Format(@"{0}\", path);
                }
            }
            else
            {
                Diag.Trace(Diag.TraceLevels.TidDebug, "QualifyPath: path = null or empty");
            }

            return path;
        }

        /// <summary>
        /// Must run before any caption getter is read. For the title "Tool" it produces "Tool -
        /// Error", "Tool - Exception" and "Tool - Warning". An empty title leaves AppTitle
        /// throwing, while the derived captions are still non-empty.
        /// </summary>
        public static void SetApplicationTitle(string title, string exeName)
        {
            Diag.TraceProgramFlow();

            appTitle = title;
            appError = Format("{0} - Error", title);
            appException = Format("{0} - Exception", title);
            // Only the file name part is kept, so "C:\app\tool.exe" is stored as "tool.exe".
            appExeName = Path.GetFileName(exeName); // Must receive a path with file name here, e.g. Application.ExecutablePath
            appWarning = Format("{0} - Warning", title);
        }

        /// <summary>
        /// Blocks the calling thread. On the UI thread the form stops responding for the whole
        /// period.
        /// </summary>
        public static void SleepNow(int miliSeconds)
        {
            Diag.TraceProgramFlow();

            Thread.Sleep(miliSeconds);
        }

        /// <summary>
        /// The int and String overloads win overload resolution over the generic version for those
        /// exact types, and all three behave the same way.
        /// </summary>
        public static void Swap(ref int item1, ref int item2)
        {
            Diag.TraceProgramFlow();

            int temp = item1;
            item1 = item2;
            item2 = temp;
        }

        public static void Swap(ref String item1, ref String item2)
        {
            Diag.TraceProgramFlow();

            String temp = item1;
            item1 = item2;
            item2 = temp;
        }

        public static void Swap<T>(ref T item1, ref T item2)
        {
            Diag.TraceProgramFlow();

            T temp = item1;
            item1 = item2;
            item2 = temp;
        }

        /// <summary>
        /// Turns the bit index into a mask before testing it. With bitIndex 3 the mask is 8, and 13
        /// (binary 1101) &amp; 8 == 8 gives true.
        /// </summary>
        public static bool TestBitSet(int testValue, int bitIndex)
        {
            Diag.TraceProgramFlow();

            bitIndex = (int)Math.Pow(2, bitIndex);

            return ((testValue & bitIndex) == bitIndex);
        }

        /// <summary>
        /// Writes each character as two hex digits from its low byte, separated by commas, so "Hi"
        /// becomes "48,69". Characters above 0xFF lose their high byte. An empty string also throws
        /// ArgumentNullException.
        /// </summary>
        public static string ToAsciiHex(string input)
        {
            if (!String.IsNullOrEmpty(input))
            {
                char[] inAscii = input.ToCharArray();
                StringBuilder output = new StringBuilder();

                for (int i = 0; i <= inAscii.GetUpperBound(0); i++)
                {
                    if (output.Length > 0)
                    {
                        output.Append(",");
                    }
                    output.Append(((byte)inAscii[i]).ToString("X2", CultureInfo.InvariantCulture));
                }

                return output.ToString();
            }
            else
            {
                throw new ArgumentNullException("input");
            }
        }

        /// <summary>
        /// Packs each UTF-8 byte into one char (U+0000 to U+00FF), so FromUtf8 can restore the
        /// original text.
        /// </summary>
        public static string ToUtf8(string input)
        {
            Diag.TraceProgramFlow(input);

            if (input != null)
            {
                byte[] bbb = new byte[input.Length];
                StringBuilder retval = new StringBuilder();

                // Replaces the array allocated above. Its length is the encoded byte count, which
                // can be larger than input.Length, so "é" gives two bytes and two output
                // characters.
                bbb = Encoding.UTF8.GetBytes(input);
                for (int i = 0; i < bbb.Length; i++)
                {
                    retval.Append(Convert.ToChar(bbb[i]));
                }

                return retval.ToString();
            }
            else
            {
                throw new ArgumentNullException("input");
            }
        }

        /// <summary>
        /// Null or empty input is traced and returned unchanged.
        /// </summary>
        public static string TrimAll(string input)
        {
            Diag.TraceProgramFlow();

            if (!String.IsNullOrEmpty(input))
            {
                // tabs, extra spaces
                input = input.Replace("\t", " ");

                // A single Replace leaves pairs behind when runs are long, so the loop repeats
                // until no double space is left. For example "a\t\t b" becomes "a   b" and then "a
                // b".
                while (input.IndexOf("  ", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    input = input.Replace("  ", " ");
                }

                // trim
                input = input.Trim();
            }
            else
            {
                Diag.Trace(Diag.TraceLevels.TidDebug, "TrimAll: input = null or empty");
            }

            return input;
        }

        /// <summary>
        /// Cuts the string at the first NUL character, as found in fixed-length buffers, so
        /// "abc\0def" becomes "abc". Input without a NUL is returned as is.
        /// </summary>
        public static string TrimNull(string input)
        {
            Diag.TraceProgramFlow();

            if (!String.IsNullOrEmpty(input))
            {
                int index = input.IndexOf("\0", StringComparison.InvariantCultureIgnoreCase);

                if (index != -1)
                {
                    input = input.Substring(0, index);
                }
            }
            else
            {
                Diag.Trace(Diag.TraceLevels.TidDebug, "TrimNull: input = null or empty");
            }

            return input;
        }

        /// <summary>
        /// Removes exactly one trailing backslash, so "C:\data\\" becomes "C:\data\". Null or empty
        /// input is returned unchanged.
        /// </summary>
        public static string UnqualifyPath(string path)
        {
            Diag.TraceProgramFlow(path);

            if (!String.IsNullOrEmpty(path))
            {
                if (path.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase))
                {
                    path = path.Substring(0, path.Length - 1);
                }
            }
            else
            {
                Diag.Trace(Diag.TraceLevels.TidDebug, "UnqualifyPath: path = null or empty");
            }

            return path;
        }

        /// <summary>
        /// Null or empty digits return emptyAllowed. Otherwise the regex decides, so "12*#" passes
        /// and "12a" fails.
        /// </summary>
        public static bool ValidDigits(string digits, bool emptyAllowed)
        {
            bool retval = emptyAllowed;

            Diag.TraceProgramFlow(digits);

            if (!String.IsNullOrEmpty(digits))
            {
                retval = Regex.IsMatch(digits, AllowedDigits);
            }

            return retval;
        }

        /// <summary>
        /// Returns true only when the control holds an integer within min to max, both ends
        /// included. Otherwise it shows a warning, moves focus to the control and returns false.
        /// </summary>
        public static bool ValidateValue(string valueName, Control ctrl, int min, int max)
        {
            bool retval = false;

            Diag.TraceProgramFlow();

            try
            {
                // A null control or an empty valueName throws here, but the catch below logs the
                // exception and the method returns false.
                if (ctrl != null && !String.IsNullOrEmpty(valueName))
                {
                    if (ctrl.Text.Length > 0)
                    {
                        // Non-numeric or out-of-range integer text makes Int32.Parse throw. The
                        // catch then logs it and no message box is shown.
                        if (Int32.Parse(ctrl.Text, CultureInfo.InvariantCulture) < min || Int32.Parse(ctrl.Text, CultureInfo.InvariantCulture) > max)
                        {
                            // AppWarning throws InvalidOperationException if SetApplicationTitle
                            // has not run yet. The catch swallows this too, so the method returns
                            // false with no visible message.
                            MsgBox.Show(Format("{0} value must be between {1} and {2}!", valueName, min, max), AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            ctrl.Focus();
                        }
                        else
                        {
                            retval = true;
                        }
                    }
                    else
                    {
                        MsgBox.Show(Format("Please enter the {0} value!", valueName), AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        ctrl.Focus();
                    }
                }
                else
                {
                    throw new ArgumentNullException("ctrl");
                }
            }
            catch (Exception ex)
            {
                Diag.Trace(Diag.TraceLevels.TidDebug, ex);
            }

            return retval;
        }

        #endregion public methods
    }
}
