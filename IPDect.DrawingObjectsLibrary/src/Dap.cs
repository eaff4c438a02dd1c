using IPDect.CommonLibrary;
using System;
using System.Drawing;
using System.Globalization;

namespace IPDect.DrawingObjectsLibrary
{
    /// <summary>
    /// A station on a site map, identified by its RPN and placed by float coordinates. An RPN of -1
    /// means no RPN has been set yet.
    /// </summary>
    [Serializable()]
    public class Dap : IComparable
    {
        private bool dragged;
        private int floor;
        private string info;
        private string mac;
        private int rpnNbr;
        private RectangleF screenRectangle;
        private float x;
        private float y;

        /// <summary>Default constructor</summary>
        public Dap()
        {
            // The value -1 marks the floor, and below the RPN, as not yet assigned. ToString and
            // ToStringShort test for rpnNbr >= 0 to choose their output.
            floor = -1;
            info = string.Empty;
            rpnNbr = -1;
            mac = string.Empty;
        }

        /// <summary>Constructor to instanciate an object by specifying the RPN of the node</summary>
        public Dap(int rpn) : this()
        {
            // Zero and negative values are ignored, so the RPN stays at -1. Dap(0) therefore
            // behaves as a station without an RPN.
            if (rpn > 0) rpnNbr = rpn;
        }

        /// <summary>Constructor to instanciate an object by specifying the
        /// RPN and coordinates of the node as float type</summary>
        public Dap(int rpn, float x, float y) : this(rpn)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// The integer coordinates are widened to float and stored unchanged, for example (3, 4)
        /// becomes (3.0f, 4.0f).
        /// </summary>
        public Dap(int rpn, int x, int y) : this(rpn, (float)x, (float)y) { }

        /// <summary>Constructor to instanciate an object by specifying the RPN
        /// and a PointF object as arguments</summary>
        public Dap(int rpn, PointF coordinates) : this(rpn, coordinates.X, coordinates.Y) { }

        /// <summary>Constructor to instanciate an object by specifying the
        /// RPN and information (that is displayed instead of the RPN</summary>
        public Dap(int rpn, string info) : this(rpn)
        {
            this.info = info;
        }

        public Dap(int rpn, string info, int x, int y) : this(rpn, x, y)
        {
            this.info = info;
        }

        public Dap(int rpn, string info, float x, float y) : this(rpn, x, y)
        {
            this.info = info;
        }

        /// <summary>
        /// The floor is set after the chained constructors have run. Those constructors leave the
        /// floor at -1.
        /// </summary>
        public Dap(int rpn, int floorNr, float x, float y, string info) : this(rpn, info, x, y)
        {
            Floor = floorNr;
            this.info = info;
        }

        public Dap(int rpn, string info, PointF coordinates) : this(rpn, coordinates.X, coordinates.Y)
        {
            this.info = info;
        }

        /// <summary>Constructor to instanciate an object by specifying the
        /// RPN as a string (will be converted to int using HexNumber), the X
        /// and Y coordinates (as strings) and an informational string that is
        /// displayed instead of the RPN.</summary>
        public Dap(string rpn, string x, string y, string info) : this(int.Parse(rpn, NumberStyles.HexNumber, CultureInfo.InvariantCulture), info,
        int.Parse(x, CultureInfo.InvariantCulture), int.Parse(y, CultureInfo.InvariantCulture)) { }

        /// <summary>
        /// The RPN is parsed as hexadecimal, so "1A" gives 26, while x and y are parsed as decimal.
        /// Any text that cannot be parsed throws from the chained constructor.
        /// </summary>
        public Dap(string rpn, int floorNr, string x, string y, string info) : this(rpn, x, y, info)
        {
            floor = floorNr;
            this.info = info;
        }

        /// <summary><para>Gets or sets the coordinates of the Node as PointF object, made of the two
        /// properties X and Y (of type float)</para></summary>
        public PointF Coordinates
        {
            get { return new PointF(x, y); }
            set
            {
                x = value.X;
                y = value.Y;
            }
        }

        public bool Dragged
        {
            get { return dragged; }
            set { dragged = value; }
        }

        /// <summary><para>Gets or sets a int value that holds in which building and on which floor
        /// of that building the node is.</para></summary>
        public int Floor
        {
            get { return floor; }
            set { floor = value; }
        }

        /// <summary>Gets or sets a string value that is displayed instead of the RPN</summary>
        public string Info
        {
            get { return info; }
            set { info = value; }
        }

        public string Mac
        {
            get { return mac; }
            set { mac = value; }
        }

        /// <summary><para>Gets the RPN of the Node as readonly property of type int</para></summary>
        public int Rpn { get { return rpnNbr; } }

        public RectangleF ScreenRectangle
        {
            get { return screenRectangle; }
            set { screenRectangle = value; }
        }

        /// <summary><para>Gets or sets the X coordinate of the Node as float value</para></summary>
        public float X
        {
            get { return x; }
            set { x = value; }
        }

        /// <summary><para>Gets or sets the Y coordinate of the Node as float value</para></summary>
        public float Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>Compares two Dap objects</summary>
        /// <param name="x">Dap object</param>
        /// <param name="y">Dap object</param>
        /// <returns>-1 if x is less than y, 0 is equal, 1 if x is greater than y</returns>
        public static int Compare(object x, object y)
        {
            // Both arguments are cast to Dap without checking. Passing another type throws
            // InvalidCastException, and passing null throws NullReferenceException.
            Dap dap1 = (Dap)x;
            Dap dap2 = (Dap)y;

            Diag.TraceProgramFlow();
            // The RPN is compared first, and the info text only breaks ties between equal RPNs. A
            // null info throws.
            if (dap1.rpnNbr > dap2.rpnNbr)
                return 1;
            else if (dap1.rpnNbr == dap2.rpnNbr)
                return String.Compare(dap1.info.ToString(), dap2.info.ToString());
            else
                return -1;
        }

        /// <summary>Compares this instance with another Dap object.</summary>
        public int CompareTo(object obj)
        {
            // Null or any type other than exactly Dap sorts after this instance. Subclasses count
            // as a different type here.
            int returnVal = 1;

            Diag.TraceProgramFlow();
            if (obj != null && obj.GetType() == typeof(Dap))
            {
                returnVal = Dap.Compare(this, obj);
            }

            return returnVal;
        }

        /// <summary>Computes for the hash code of the current object instance.</summary>
        /// <returns>The hash code number.</returns>
        public override int GetHashCode()
        {
            Diag.TraceProgramFlow();
            // The hash mixes X and Y with everything else, so it changes whenever a station is
            // moved. A Dap must not be moved while it is a key in a hashed collection. Null mac or
            // info throws.
            return (rpnNbr.GetHashCode() ^ x.GetHashCode() ^ y.GetHashCode() ^ mac.GetHashCode() ^
            info.GetHashCode() ^ floor.GetHashCode());
        }

        /// <summary>Sets the RPN of the Node.</summary>
        /// <remarks>The string is parsed as a hexadecimal number; the RPN stays unchanged
        /// if the string is not a valid number.</remarks>
        public void SetRpn(string rpn)
        {
            Diag.TraceProgramFlow();
            // A hex string that does not fit in an int throws OverflowException, which this catch
            // does not handle. Unlike SetRpn(int), this overload accepts zero and negative values.
            try { rpnNbr = int.Parse(rpn, NumberStyles.HexNumber, CultureInfo.InvariantCulture); }
            catch (FormatException) { }
        }

        public void SetRpn(int rpn)
        {
            Diag.TraceProgramFlow();
            // Values of zero or less are ignored, so an RPN that has been set can never be reset
            // to -1 through this method.
            if (rpn > 0) rpnNbr = rpn;
        }

        /// <summary>Gets a string that represents the current Object.</summary>
        /// <returns>The string that represents the current Object.</returns>
        public override string ToString()
        {
            Diag.TraceProgramFlow();
            // The output is "RPN: " followed by the hexadecimal RPN, or, without an RPN,
            // the info or "X_Y".
            if (rpnNbr >= 0)
                return ("RPN: " + ToStringShort());
            else
                return (ToStringShort());
        }

        public string ToStringShort()
        {
            Diag.TraceProgramFlow();
            // The output is uppercase hex without padding, for example 26 becomes "1A". Without an
            // RPN the info is used, or the coordinates as "X_Y" such as "1.5_2" when the info is
            // empty.
            if (rpnNbr >= 0)
                return (string.Format(CultureInfo.InvariantCulture, "{0:X}", rpnNbr));
            else
                if (info.Length > 0)
                    return (info.ToString());
                else
                    return x.ToString(CultureInfo.InvariantCulture) + "_" +
                        y.ToString(CultureInfo.InvariantCulture);
        }
    }
}
