/*
 * Static helpers for the protocol code. They convert bytes to hex, dotted IP and colon MAC text,
 * and hex text back to bytes. They also format counters and epoch seconds, parse and subtract
 * comma-separated counters, and build a PUN hex string from a dial number and a PARI. Both
 * CalcIPUI overloads go through CalcPutPun: one turns its hex into bytes with HexStringToBytes,
 * and the other puts the length indicator in front as two hex digits.
 */
using System;
using System.Text;

namespace FENVAVEL
{
    /// <summary>
    /// Summary description for GeneralFunctions.
    /// </summary>
    public sealed class GeneralFunctions
    {
        /// <summary>
        /// A private constructor, so the class is used only through its static members.
        /// </summary>
        private GeneralFunctions()
        {
        }
        public static string BytesToHexString(byte[] byteArray, bool twoByteChar)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < byteArray.Length; i++)
            {
                // "X1" does not pad, so a byte below 16 gives one character. For example, {0x0A,
                // 0xFF} gives "AFF" when twoByteChar is false and "0AFF" when it is true.
                sb.Append(byteArray[i].ToString(twoByteChar ? "X2" : "X1"));
            }
            return sb.ToString();
        }
        public static string BytesToHexString(byte[] byteArray, int startPos, int numBytes, bool twoByteChar)
        {
            StringBuilder sb = new StringBuilder();

            // Reads numBytes bytes from startPos. startPos + numBytes must not pass the array
            // length.
            for (int i = startPos; i < startPos + numBytes; i++)
            {
                sb.Append(byteArray[i].ToString(twoByteChar ? "X2" : "X1"));
            }
            return sb.ToString();
        }
        public static string BytesToIPString(byte[] byteArray)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < byteArray.Length; i++)
            {
                if (i != 0)
                {
                    sb.Append(".");
                }
                sb.Append(byteArray[i]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Writes each byte as two uppercase hex digits and joins them with colons; for example,
        /// {0, 26, 255} gives "00:1A:FF".
        /// </summary>
        public static string BytesToMacString(byte[] byteArray)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < byteArray.Length; i++)
            {
                if (i != 0)
                {
                    sb.Append(":");
                }
                sb.Append(byteArray[i].ToString("X2"));
            }
            return sb.ToString();
        }
        static public byte[] CalcIPUI(string dnr, uint pari, out byte li)
        {
            // The PUN hex string is always an even length, so every digit becomes part of a byte.
            // The length indicator comes back through li.
            return GeneralFunctions.HexStringToBytes(CalcPutPun(dnr, pari, out li));
        }
        static public string CalcIPUI(string dnr, uint pari)
        {
            byte li;
            string ipUI = CalcPutPun(dnr, pari, out li);
            // Puts the length indicator in front as two hex digits, ahead of the PUN string.
            ipUI = li.ToString("X2") + ipUI;
            return ipUI;
        }

        static public string CalcPutPun(string dnr, uint pari, out byte li)
        {
            // string PUN = "1" + DNR; 
            // string PUN = "1" + IPUI; 
            // IPUI = DNR(9 hex) + PARI7(7 hex) 
            // LI (2hex) 
            // where LI = ((DNRlength / 2) + 1) * 8, the DNR has 9 or 10 digits 
            // => LI = 9.5*8=76 PUN ex: 1 4F 63B2C9 12 34 56 78
            // PUN ex with 10 digits: 1 71 6ABAA49 12 34 56 78

            string PUN = "1";

            // Example: pari 0x1234567 gives "1234567". For a 9-digit dnr "123456789", Substring(2)
            // leaves "34567", so IPUI is 14 characters, LIVal = 4*15 = 60 and li = 60, and the
            // 15-character PUN gets a "0" to make 16. A 10-digit dnr drops 3 digits instead, and
            // any other length drops 1. The PARI must have at least 3 hex digits, or Substring
            // throws.
            string paripunCandidate = pari.ToString("X");                // 7 hex in
            switch (dnr.Length)
            {
                case 9:
                    paripunCandidate = paripunCandidate.Substring(2);  // 5 hex out
                    if (paripunCandidate.Length > 6)
                        paripunCandidate = paripunCandidate.Substring(0, 6);
                    break;
                case 10:
                    paripunCandidate = paripunCandidate.Substring(3);  // 4 hex out
                    if (paripunCandidate.Length > 5)
                        paripunCandidate = paripunCandidate.Substring(0, 5);
                    break;
                default:
                    paripunCandidate = paripunCandidate.Substring(1);  // 6 hex out
                    if (paripunCandidate.Length > 7)
                        paripunCandidate = paripunCandidate.Substring(0, 7);
                    break;
            }

            string IPUI = GeneralFunctions.DnrToHexString(dnr) + paripunCandidate;

            //calculate the length indicator
            int LIVal = (4 * (IPUI.Length + 1)); // calculate value
            // The hex round trip gives li the value LIVal. If LIVal exceeds 255, that is if IPUI
            // is longer than 62 characters, Convert.ToByte throws OverflowException.
            li = Convert.ToByte(LIVal.ToString("X2"), 16); // convert to hexstring

            PUN += IPUI;

            // An odd length is padded because HexStringToBytes would otherwise drop the last
            // digit.
            if (PUN.Length % 2 != 0)
            {
                PUN += "0"; //fill up to byte
            }

            return PUN;


        }
        /// <summary>
        /// Each field goes through long.Parse, so an empty field throws FormatException. This
        /// happens with "1,,2", a trailing comma or an empty csv.
        /// </summary>
        static public long[] CsvToLongArray(string csv) {
            string[] splitStrings = csv.Split(',');
            long[] longs = new long[splitStrings.Length];

            int i = 0;
            foreach (string foo in splitStrings) {
                longs[i++] = long.Parse(foo);
            }
            return longs;
        }
        static public string DnrToHexString(string dnr)
        {
            // Maps the dial keys '*' and '#' to the hex digits A and B, so the dial number can be
            // embedded in a hex IPUI.
            return dnr.Replace("*", "A").Replace("#", "B");
        }
        /// <summary>
        /// length, not the array size, sets how many counters are written. It must not exceed
        /// counters.Length.
        /// </summary>
        public static string GetCounters(uint[] counters, byte length, string separator)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < length; i++)
            {
                if (i != 0)
                {
                    sb.Append(separator);
                }
                sb.Append(counters[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// absTime is seconds from the Unix epoch, with no time zone conversion. The result is
        /// year,month,day,hour,minute,second,millisecond, and the millisecond is always 0 because
        /// whole seconds are added.
        /// </summary>
        public static string GetDateAndTime(long absTime)
        {
            System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
            DateTime realTime = time.AddSeconds(absTime);
            StringBuilder loggTime = new StringBuilder();
            loggTime.AppendFormat("{0},{1},{2},{3},{4},{5},{6}", realTime.Year, realTime.Month, realTime.Day,
                        realTime.Hour, realTime.Minute, realTime.Second, realTime.Millisecond);
            return loggTime.ToString();
        }

        public static byte[] HexStringToBytes(string hexString)
        {
            // Integer division means an odd-length string loses its last character.
            int numBytes = hexString.Length / 2;
            Byte[] byteArray = new Byte[numBytes];

            for (int i = 0; i < numBytes; i++)
            {
                byteArray[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return byteArray;

        }
        /// <summary>
        /// startPos counts bytes, not characters, because each step reads at i*2. For example,
        /// startPos 1 with numChar 4 reads characters 2 to 5.
        /// </summary>
        public static byte[] HexStringToBytes(string hexString, int startPos, int numChar)
        {
            int numBytes = numChar / 2;
            Byte[] byteArray = new Byte[numBytes];
            int k = 0;

            for (int i = startPos; i < startPos + numBytes; i++)
            {
                byteArray[k] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
                k++;
            }
            return byteArray;

        }
        /// <summary>
        /// Subtracts element by element, values1[i] - values2[i]. Arrays of different lengths throw
        /// a plain Exception.
        /// </summary>
        public static long[] SubtractLongArrays(long[] values1, long[] values2)
        {
            if (values1.Length != values2.Length)
            {
                throw new Exception("One line of counters was longer than the other in AddIntArray()");
            }
            long[] tot = new long[values1.Length];

            for (int i = 0; i < values1.Length; i++)
            {
                tot[i] = (long)((long)values1[i] - values2[i]);
            }

            return tot;
        }
    }
}
