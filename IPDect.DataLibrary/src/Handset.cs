/*
 * Holds one handset registration as nine plain properties, each reading and writing its own
 * private field with no checks or conversion.
 */
namespace IPDect.DataLibrary
{
    /// <summary>
    /// One handset registration of sm.xml.
    /// </summary>
    public class Handset
    {
        /// <summary>
        /// The string fields start as empty strings, so a new Handset gives empty text rather than
        /// null until a setter stores something else, null included.
        /// </summary>
        private string dnr = string.Empty;
        private string ipei = string.Empty;
        private string ipui = string.Empty;
        private string park = string.Empty;
        /// <summary>
        /// The int fields start at 0.
        /// </summary>
        private int pmid;
        private int status;
        private int type;
        private string uak = string.Empty;
        private string userName = string.Empty;

        /// <summary>
        /// Leaves every field at its starting value; the caller fills the properties one at a time.
        /// </summary>
        public Handset()
        { }

        public string Dnr
        {
            get { return dnr; }
            set { dnr = value; }
        }

        public string Ipei
        {
            get { return ipei; }
            set { ipei = value; }
        }

        public string Ipui
        {
            get { return ipui; }
            set { ipui = value; }
        }

        public string Park
        {
            get { return park; }
            set { park = value; }
        }

        public int Pmid
        {
            get { return pmid; }
            set { pmid = value; }
        }

        public int Status
        {
            get { return status; }
            set { status = value; }
        }

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Uak
        {
            get { return uak; }
            set { uak = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
    }
}
