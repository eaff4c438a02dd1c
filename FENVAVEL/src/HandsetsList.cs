using System;

namespace FENVAVEL
{
    /// <summary>
    /// This structure holds a range of handsets to which to send data
    /// </summary>
    public struct HandsetsList
    {
        /// <summary>
        /// The number portion of the starting address (e.g. 165423)
        /// </summary>
        public long From;

        /// <summary>
        /// The number portion of the ending address (e.g. 165423)
        /// </summary>
        public long To;

        /// <summary>
        /// The count of digits that define the numbering portion of the HandsetsList (e.g. 6)
        /// </summary>
        public int NumberPartWidth;

        /// <summary>
        /// The string portion that comes before the number
        /// </summary>
        public string Prefix;

        /// <summary>
        /// The string portion that comes after the number
        /// </summary>
        public string Postfix;

        /// <summary>
        /// The Type portion of the HandsetsList (e.g. FTAP, DECT, GAP, &c.)
        /// </summary>
        public int[] Types;
    }
}
