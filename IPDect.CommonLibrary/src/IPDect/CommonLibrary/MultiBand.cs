/*
 * Holds one DECT frequency band and parses it from its comma separated text. The string
 * constructor needs five or six fields and sets each member from its field in order. The default
 * constructor leaves area Unknown, frequency NotDefined, country NotConfigured and the numbers
 * zero. Only Area and Country can change later.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// The frequency band of a DECT region: area, country, frequency, the two carriers and the
    /// radio power. As text (dc_config.ini FREQ_nn):
    /// "Area,Frequency,Carrier1,Carrier2,Power[,Country]", e.g. "Europe,Europe,0,9,3".
    /// </summary>
    public class MultiBand
    {
        private Dect.Areas area = Dect.Areas.Unknown;
        private int carrier1;
        private int carrier2;
        private Dect.SelectiveCountries country = Dect.SelectiveCountries.NotConfigured;
        private Dect.Frequencies frequency = Dect.Frequencies.NotDefined;
        private int power;

        public MultiBand()
        {
        }

        /// <summary>
        /// Reads a band from its text; throws FormatException or ArgumentException on bad text.
        /// </summary>
        public MultiBand(string freqSpec)
        {
            // A null text splits to one empty field, so it fails the count check with
            // FormatException.
            string[] parts = (freqSpec ?? string.Empty).Split(',');

            if (parts.Length < 5 || parts.Length > 6)
            {
                throw new FormatException(General.Format("Invalid frequency band ({0})", freqSpec));
            }

            // Names match without regard to case and blanks. Numeric text is accepted too, e.g.
            // "3" gives Usa. An unknown name throws ArgumentException.
            area = (Dect.Areas)Enum.Parse(typeof(Dect.Areas), parts[0].Trim(), true);
            frequency = (Dect.Frequencies)Enum.Parse(typeof(Dect.Frequencies), parts[1].Trim(), true);
            // These fields are not trimmed, but int.Parse still allows surrounding white space. It
            // throws FormatException on other text and OverflowException outside int's range.
            carrier1 = int.Parse(parts[2], CultureInfo.InvariantCulture);
            carrier2 = int.Parse(parts[3], CultureInfo.InvariantCulture);
            power = int.Parse(parts[4], CultureInfo.InvariantCulture);
            if (parts.Length == 6)
            {
                country = (Dect.SelectiveCountries)Enum.Parse(typeof(Dect.SelectiveCountries), parts[5].Trim(), true);
            }
        }

        public Dect.Areas Area
        {
            [DebuggerStepThrough]
            get { return area; }
            [DebuggerStepThrough]
            set { area = value; }
        }

        public int Carrier1
        {
            [DebuggerStepThrough]
            get { return carrier1; }
        }

        public int Carrier2
        {
            [DebuggerStepThrough]
            get { return carrier2; }
        }

        public Dect.SelectiveCountries Country
        {
            [DebuggerStepThrough]
            get { return country; }
            [DebuggerStepThrough]
            set { country = value; }
        }

        public Dect.Frequencies Frequency
        {
            [DebuggerStepThrough]
            get { return frequency; }
        }

        public int Power
        {
            [DebuggerStepThrough]
            get { return power; }
        }
    }
}
