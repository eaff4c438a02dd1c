/*
 * Loads handset records from an XML file into a collection and exposes the park value of the first
 * one. ReadFile finds the top-level "file" element and its first "data" child, and hands that to
 * ReadHandsetsData. ReadHandsetsData turns the comma-separated text of each "set" child into a
 * Handset. This class never clears the collection, so repeated ReadFile calls add to the same
 * list. Errors are traced rather than thrown, and ReadFile reports success only when the
 * collection holds at least one handset afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    public class SM
    {
        /// <summary>
        /// Field positions within a set's comma-separated text; everything from UserIndex onward
        /// forms the user name.
        /// </summary>
        const int DnrIndex = 2;
        const int IpeiIndex = 4;
        const int IpuiIndex = 0;
        const int ParkIndex = 1;
        const int StatusIndex = 6;
        const int TypeIndex = 5;
        const int UakIndex = 3;
        const int UserIndex = 7;

        Collection<Handset> handsetCollection = new Collection<Handset>();
        string pari = string.Empty;

        public SM()
        { }

        public Collection<Handset> HandsetCollection
        {
            get { return handsetCollection; }
        }

        public string Pari
        {
            get { return pari; }
        }

        /// <summary>
        /// Returns false at once when the file does not exist. It also returns false when loading
        /// or parsing fails, since every exception is caught and traced here. Handsets parsed
        /// before a failure stay in the collection.
        /// </summary>
        public bool ReadFile(string fullPath)
        {
            bool retVal = false;

            Diag.TraceProgramFlow(fullPath);

            if (File.Exists(fullPath))
            {
                XmlNode backUpNode = null;

                StreamReader srdr = null;
                XmlTextReader tr = null;

                try
                {
                    XmlDocument xdoc = new XmlDocument();

                    srdr = new StreamReader(fullPath);
                    tr = new XmlTextReader(srdr);
                    tr.WhitespaceHandling = WhitespaceHandling.Significant;

                    xdoc.Load(tr);

                    // Walks the top-level nodes of the document. backUpNode keeps the last one
                    // visited so the XmlException handler can trace it.
                    foreach (XmlNode node in xdoc)
                    {
                        backUpNode = node;

                        if (node.LocalName.Equals("file", StringComparison.InvariantCultureIgnoreCase))
                        {
                            foreach (XmlNode childNode in node.ChildNodes)
                            {
                                if (childNode.LocalName.Equals("data", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Only the first "data" child is read, and the outer loop ends
                                    // after the first "file" node either way. On success, Pari
                                    // comes from index 0, which is the first handset ever added to
                                    // this instance.
                                    if (this.ReadHandsetsData(childNode) <= 0)
                                        break;
                                    else
                                    {
                                        retVal = true;
                                        pari = handsetCollection[0].Park;
                                    }

                                    break;
                                }
                            }

                            break;
                        }
                    }
                }
                catch (System.Xml.XmlException ex)
                {
                    if (backUpNode != null)
                        Diag.Trace(Diag.TraceLevels.Error, backUpNode.ToString());

                    Diag.Trace(Diag.TraceLevels.Error, ex);
                }
                catch (Exception ex)
                {
                    Diag.Trace(Diag.TraceLevels.Error, ex);
                }
                finally
                {
                    // Closes the XML reader and then the stream, even after an exception.
                    if (tr != null)
                        tr.Close();

                    if (srdr != null)
                        srdr.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the total count of the collection, not the number added by this call. It stops
        /// at the first child not named "set" and at the first set with fewer than seven fields,
        /// keeping the handsets already added. Only XmlException is caught here; a non-numeric
        /// field or a missing RecNum attribute propagates to the catch in ReadFile.
        /// </summary>
        private int ReadHandsetsData(XmlNode node)
        {
            Diag.TraceProgramFlow();

            try
            {
                foreach (XmlNode subnode in node.ChildNodes)
                {
                    if (!subnode.LocalName.Equals("set", StringComparison.InvariantCultureIgnoreCase))
                        break;

                    string[] strParts = subnode.FirstChild.Value.Split(',');

                    // GetUpperBound(0) >= 6 means at least seven fields, indices 0 to 6, which
                    // covers every fixed position.
                    if (strParts.GetUpperBound(0) >= 6)
                    {
                        Handset handset = new Handset();

                        handset.Dnr = strParts[DnrIndex];
                        handset.Ipei = strParts[IpeiIndex];
                        handset.Ipui = strParts[IpuiIndex];
                        handset.Park = strParts[ParkIndex];
                        // Pmid comes from the RecNum attribute, not from the comma-separated text.
                        handset.Pmid = Int32.Parse(subnode.Attributes["RecNum"].Value, CultureInfo.InvariantCulture);
                        handset.Status = Int32.Parse(strParts[StatusIndex], CultureInfo.InvariantCulture);
                        handset.Type = Int32.Parse(strParts[TypeIndex], CultureInfo.InvariantCulture);
                        handset.Uak = strParts[UakIndex];

                        // Fields from index 7 onward are joined without the commas; for example,
                        // trailing fields "ab" and "cd" give UserName "abcd".
                        if (strParts.GetUpperBound(0) >= 7)
                        {
                            StringBuilder builder = new StringBuilder();
                            for (int i = 7; i <= strParts.GetUpperBound(0); i++)
                                builder.Append(strParts[i]);

                            handset.UserName = builder.ToString();
                        }

                        handsetCollection.Add(handset);
                    }
                    else
                    {
                        // After tracing, the loop stops, so later sets in the same data node are
                        // not read.
                        Diag.Trace(Diag.TraceLevels.Error, General.Format("Invalid entry ({0}) in sm.xml file", subnode.Value));
                        break;
                    }
                }
            }
            catch (System.Xml.XmlException ex)
            {
                if (node != null)
                    Diag.Trace(Diag.TraceLevels.Error, node.ToString());

                Diag.Trace(Diag.TraceLevels.Error, ex);
            }

            return handsetCollection.Count;
        }
    }
}
