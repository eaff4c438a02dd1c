using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Reads the sectioned text files of the DAP controller (ini style: "[SECTION]" headers,
    /// "KEY=value" or plain value lines, ';' starts a comment). Section and key names are compared
    /// without regard to case.
    /// </summary>
    public class InputFile
    {
        private const char CommentChar = ';';

        private string fullPath = string.Empty;
        private string originalLine = string.Empty;

        /// <summary>
        /// The file's lines, read once for all the lookups of a path.
        /// </summary>
        private string[] lines;

        /// <summary>
        /// Keys read through ReadIniSettings, lower case with their '=' (e.g. "ps=").
        /// </summary>
        private Collection<string> processedKeys = new Collection<string>();

        public bool FileExists
        {
            [DebuggerStepThrough]
            get { return File.Exists(fullPath); }
        }

        public string FileName
        {
            [DebuggerStepThrough]
            get { return Path.GetFileName(fullPath); }
        }

        public string FullPath
        {
            [DebuggerStepThrough]
            get { return fullPath; }
            [DebuggerStepThrough]
            set
            {
                fullPath = value;
                lines = null;
            }
        }

        /// <summary>
        /// The line being processed, for error reports.
        /// </summary>
        public string OriginalLine
        {
            [DebuggerStepThrough]
            get { return originalLine; }
            [DebuggerStepThrough]
            set { originalLine = value; }
        }

        public static bool ToBln(string value, bool defaultValue)
        {
            int number;
            bool result = defaultValue;

            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                result = number != 0;
            }
            else if (!bool.TryParse(value, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static int ToInt(string value, int defaultValue)
        {
            int result;

            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static string ToStr(string value)
        {
            return ToStr(value, string.Empty);
        }

        public static string ToStr(string value, string defaultValue)
        {
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public bool CheckIfKeyProcessed(string key)
        {
            return processedKeys.Contains(key);
        }

        /// <summary>
        /// Gets the lineNumber-th (1-based) value line of a section, without its comment, split on
        /// blanks, tabs and '-' (e.g. "10.0.0.1 5000-5099" gives three parts).
        /// </summary>
        /// <returns>True if the line exists and has at least minParts parts.</returns>
        public bool GetLineInSection(string section, int lineNumber, int minParts, out string[] parts)
        {
            string data;

            parts = new string[0];
            if (GetLineInSection(section, lineNumber, out data))
            {
                parts = CutComment(data).Split(new char[] { ' ', '-', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            }

            return parts.Length >= minParts;
        }

        /// <summary>
        /// Gets the lineNumber-th (1-based) value line of a section as it stands, trimmed; blank
        /// and comment lines are not counted.
        /// </summary>
        public bool GetLineInSection(string section, int lineNumber, out string data)
        {
            int count = 0;

            data = string.Empty;
            foreach (string line in SectionLines(section))
            {
                if (++count == lineNumber)
                {
                    data = originalLine = line;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the value of KEY=value in a section: the text after the first '=', without a
        /// comment; an empty string when the key is not there.
        /// </summary>
        public string ReadIniSettings(string section, string key)
        {
            string keyFound = key.ToLower(CultureInfo.InvariantCulture) + "=";

            if (!processedKeys.Contains(keyFound))
            {
                processedKeys.Add(keyFound);
            }

            foreach (string line in SectionLines(section))
            {
                int equalsPos = line.IndexOf('=');
                if (equalsPos > 0 && line.Substring(0, equalsPos).Trim().Equals(key, StringComparison.InvariantCultureIgnoreCase))
                {
                    originalLine = line;
                    return CutComment(line.Substring(equalsPos + 1));
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Searches the file, comment lines included, for the regular expression item.
        /// </summary>
        /// <param name="wholeLine">True: parts are the blank separated words of the line found;
        /// false: parts holds only the text that matched.</param>
        public bool SearchItemInFile(string item, bool wholeLine, out string[] parts)
        {
            parts = new string[0];
            foreach (string line in Lines())
            {
                Match match = Regex.Match(line, item, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    originalLine = line;
                    parts = wholeLine ? line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { match.Value };
                    return true;
                }
            }

            return false;
        }

        public bool SectionPresent(string section)
        {
            foreach (string line in Lines())
            {
                if (IsHeader(line, section))
                {
                    return true;
                }
            }

            return false;
        }

        private static string CutComment(string line)
        {
            int commentPos = line.IndexOf(CommentChar);

            return (commentPos >= 0 ? line.Substring(0, commentPos) : line).Trim();
        }

        private static bool IsHeader(string line, string section)
        {
            string header = CutComment(line);

            return header.StartsWith("[", StringComparison.Ordinal) && (section == null || header.Equals(section, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The trimmed lines of a section that are neither blank nor comments.
        /// </summary>
        private Collection<string> SectionLines(string section)
        {
            Collection<string> sectionLines = new Collection<string>();
            bool inSection = false;

            foreach (string line in Lines())
            {
                string data = line.Trim();
                if (IsHeader(data, null))
                {
                    inSection = IsHeader(data, section);
                }
                else if (inSection && data.Length > 0 && data[0] != CommentChar)
                {
                    sectionLines.Add(data);
                }
            }

            return sectionLines;
        }

        /// <summary>
        /// No lines while the file does not exist.
        /// </summary>
        private string[] Lines()
        {
            if (lines == null)
            {
                if (!FileExists)
                {
                    return new string[0];
                }
                lines = File.ReadAllLines(fullPath);
            }

            return lines;
        }
    }
}
