using System;
using System.Collections.Generic;

namespace DapSyncAnalyzer
{
    /// <summary>
    /// Command-line options of the form -name=value (also /name, --name, and name:value). A bare
    /// -name gives "true", an option not given gives null. Other arguments are skipped.
    /// </summary>
    public class Arguments
    {
        private Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the options; a later one of the same name wins.
        /// </summary>
        public Arguments(string[] args)
        {
            foreach (string arg in args)
            {
                string option = arg.TrimStart('-', '/');
                if (option.Length == 0 || option.Length == arg.Length)
                {
                    continue;
                }

                int separator = option.IndexOfAny(new char[] { '=', ':' });
                if (separator < 0)
                {
                    parameters[option] = "true";
                }
                else
                {
                    parameters[option.Substring(0, separator)] = option.Substring(separator + 1);
                }
            }
        }

        /// <summary>
        /// The value of an option, "true" for a bare switch, null when it was not given.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return parameters.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
