using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Network address helpers.
    /// </summary>
    public sealed class Network
    {
        /// <summary>
        /// A MAC address in dash form, e.g. 00-01-3E-11-22-33.
        /// </summary>
        private const string MacPattern = @"(?<![0-9A-Fa-f-])[0-9A-Fa-f]{2}(-[0-9A-Fa-f]{2}){5}(?![0-9A-Fa-f-])";

        private Network()
        {
        }

        /// <summary>
        /// Which TFTP server the DAPs load from; stored by name (settings.xml) or number
        /// (system.ini).
        /// </summary>
        public enum TftpServerTypes
        {
            Unknown,
            WindowsServer,
            External,
            IPDectProprierity
        }

        /// <summary>
        /// Finds a MAC address in dash form in a text, e.g. "[00-01-3E-11-22-33]".
        /// </summary>
        /// <returns>The MAC address, or an empty string when the text holds none.</returns>
        public static string IsValidMac(string text)
        {
            Diag.TraceProgramFlow(text);

            return text == null ? string.Empty : Regex.Match(text, MacPattern).Value;
        }

        /// <summary>
        /// True for an IPv4 address in dotted form with four parts, e.g. 10.0.0.1.
        /// </summary>
        public static bool ValidIPAddress(string ipAddress)
        {
            IPAddress address;

            Diag.TraceProgramFlow(ipAddress);

            return ipAddress != null && ipAddress.Split('.').Length == 4
                && IPAddress.TryParse(ipAddress, out address) && address.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
