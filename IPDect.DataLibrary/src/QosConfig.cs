/*
 * Holds the settings of the [QOSGLOBAL] section: a DSCP value with an L3 flag, and a UP value and
 * VLAN id with an L2 flag. ReadSection fills them from an InputFile. WriteSection writes back only
 * the parts whose flag is set. Clone, CompareTo and CalculateHashCode cover all five fields. The
 * constructor calls Initialize, so a new instance starts with both flags off and DSCP at 46.
 */
using System;
using System.Globalization;
using System.IO;

using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    public class QosConfig : FileHelper, IComparable<QosConfig>, ICloneable
    {
        internal const string SectionQos = "[QOSGLOBAL]";

        private int dscp;
        private bool l2Defined;
        private bool l3Defined;
        private int up;
        private int vlanId;

        public QosConfig()
        {
            this.Initialize();
        }

        public int Dscp
        {
            get { return dscp; }
            set { dscp = value; }
        }

        public bool L2Defined
        {
            get { return l2Defined; }
            set { l2Defined = value; }
        }

        public bool L3Defined
        {
            get { return l3Defined; }
            set { l3Defined = value; }
        }

        public int Up
        {
            get { return up; }
            set { up = value; }
        }

        public int VlanId
        {
            get { return vlanId; }
            set { vlanId = value; }
        }

        public int CalculateHashCode()
        {
            Diag.TraceProgramFlow();

            return l2Defined.GetHashCode() ^ l3Defined.GetHashCode() ^ dscp.GetHashCode() ^ up.GetHashCode() ^ vlanId.GetHashCode();
        }

        public Object Clone()
        {
            QosConfig qos = new QosConfig();

            Diag.TraceProgramFlow();

            qos.dscp = dscp;
            qos.l2Defined = l2Defined;
            qos.l3Defined = l3Defined;
            qos.up = up;
            qos.vlanId = vlanId;

            return qos;
        }

        /// <summary>
        /// Tests only for equality. It returns 0 when all five fields match, otherwise 1; a null
        /// other is passed to Diag.ExceptAndThrow.
        /// </summary>
        public int CompareTo(QosConfig other)
        {
            int retVal = -1;

            Diag.TraceProgramFlow();

            if (other != null)
            {
                //  Compare the values
                if (l2Defined == other.l2Defined && l3Defined == other.l3Defined && dscp == other.dscp
                    && up == other.up && vlanId == other.vlanId)
                    retVal = 0;
                else
                    retVal = 1;

            }
            else
                Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));

            return retVal;
        }

        public void Initialize()
        {
            Diag.TraceProgramFlow();

            l2Defined = false;
            l3Defined = false;
            dscp = 46;
            up = 0;
            vlanId = 0;
        }

        /// <summary>
        /// Does nothing when the section is absent, so the fields keep their earlier values; call
        /// Initialize first to get defaults. InputFile.ToInt is given int.MinValue as its fallback,
        /// and getting that value back is taken to mean the key has no usable value.
        /// </summary>
        public void ReadSection(InputFile inputFile)
        {
            if (inputFile != null)
            {
                if (inputFile.SectionPresent(QosConfig.SectionQos))
                {
                    int intVal = InputFile.ToInt(inputFile.ReadIniSettings(SectionQos, "DSCP"), int.MinValue);
                    if (intVal != int.MinValue)
                    {
                        l3Defined = true;
                        dscp = intVal;
                    }
                    else
                    {
                        // A section without a DSCP key still counts as L3-defined, with the
                        // default 46, so WriteSection will write DSCP=46.
                        l3Defined = true;
                        dscp = 46;
                    }

                    intVal = InputFile.ToInt(inputFile.ReadIniSettings(SectionQos, "UP"), int.MinValue);
                    if (intVal != int.MinValue)
                    {
                        l2Defined = true;
                        up = intVal;
                    }
                    else
                    {
                        // A missing UP key clears L2 and UP here, but the VID check below runs
                        // afterwards and can set L2 again.
                        l2Defined = false;
                        up = 0;
                    }

                    intVal = InputFile.ToInt(inputFile.ReadIniSettings(SectionQos, "VID"), int.MinValue);
                    if (intVal != int.MinValue)
                    {
                        // VID alone also turns L2 on. For example, UP missing and VID=5 gives
                        // l2Defined true, up 0 and vlanId 5, and WriteSection then writes UP=0 and
                        // VID=5.
                        l2Defined = true;
                        vlanId = intVal;
                    }
                    else
                    {
                        // vlanId is reset here, but l2Defined is left as the UP check set it.
                        vlanId = 0;
                    }
                }
            }
            else
                throw new ArgumentNullException("inputFile");

        }

        /// <summary>
        /// Writes nothing when both flags are off. Otherwise it writes a blank line and the section
        /// header, then DSCP if L3 is set, then UP and VID together if L2 is set, with numbers in
        /// the invariant culture.
        /// </summary>
        public void WriteSection(TextWriter tw)
        {
            Diag.TraceProgramFlow();

            if (tw != null)
            {
                if (l2Defined || l3Defined)
                {
                    tw.WriteLine(string.Empty);
                    tw.WriteLine(FileHelper.FormatSection(SectionQos, "Start of QOS section"));

                    if (l3Defined)
                        tw.WriteLine("DSCP=" + dscp.ToString(CultureInfo.InvariantCulture));

                    if (l2Defined)
                    {
                        tw.WriteLine("UP=" + up.ToString(CultureInfo.InvariantCulture));
                        tw.WriteLine("VID=" + vlanId.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            else
                throw new ArgumentNullException("tw");
        }
    }
}
