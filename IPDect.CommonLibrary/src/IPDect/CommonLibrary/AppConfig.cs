/*
 * Reads and writes appSettings-style values and element attributes in an XML configuration file.
 * Each call loads the file afresh through Load and finds nodes by XPath under
 * /configuration/{section}; the writing calls save the whole document straight back. Between calls
 * only the path, the section name and the mandatory flag are kept, with no cached document. Reads
 * throw ConfigException for a missing key or attribute, and writes create the section and elements
 * they need.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Reads and writes the settings of a .NET configuration file
    /// (&lt;configuration&gt;&lt;appSettings&gt;&lt;add key=".." value=".."/&gt;), by default those of
    /// the running program's own .config file. Each SetValue saves the file.
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// By default the running AppDomain's configuration file; CfgFile can point the calls at
        /// any other file.
        /// </summary>
        private string cfgFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        /// <summary>
        /// True makes Load throw ConfigException for a missing file on reads and writes alike. With
        /// false a missing file loads as an empty configuration element, so reads then fail with a
        /// missing key.
        /// </summary>
        private bool mandatoryFile = true;
        private string section = "appSettings";

        public string CfgFile
        {
            get { return cfgFile; }
            set { cfgFile = value; }
        }

        /// <summary>
        /// False: SetValue creates the file when it is missing.
        /// </summary>
        public bool MandatoryFile
        {
            get { return mandatoryFile; }
            set { mandatoryFile = value; }
        }

        /// <summary>
        /// The element under &lt;configuration&gt; that the calls work on.
        /// </summary>
        public string Section
        {
            get { return section; }
            set { section = value; }
        }

        public bool FileExists()
        {
            return File.Exists(cfgFile);
        }

        public object GetAttribute(string element, string attribute, Type type)
        {
            // element is an XPath step below the section, and the first match is used; section
            // "appSettings", element "log" and attribute "level" read
            // /configuration/appSettings/log/@level.
            XmlElement node = Load().SelectSingleNode(General.Format("/configuration/{0}/{1}", section, element)) as XmlElement;

            if (node == null || !node.HasAttribute(attribute))
            {
                throw new ConfigException(General.Format("Attribute {0}/{1}/@{2} missing in {3}", section, element, attribute, Path.GetFileName(cfgFile)));
            }

            // The invariant culture makes "1.5" convert to a double whatever the thread culture
            // is; text that does not convert throws Convert's own exception, not ConfigException.
            return Convert.ChangeType(node.GetAttribute(attribute), type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the value of a key; throws ConfigException when the key is missing.
        /// </summary>
        public string GetValue(string key)
        {
            XmlElement node = FindKey(Load(), key);

            if (node == null)
            {
                throw new ConfigException(General.Format("Key {0} missing in {1}", key, Path.GetFileName(cfgFile)));
            }

            // An add element without a value attribute yields an empty string.
            return node.GetAttribute("value");
        }

        public object GetValue(string key, Type type)
        {
            return Convert.ChangeType(GetValue(key), type, CultureInfo.InvariantCulture);
        }

        public void RemoveElement(string key)
        {
            XmlDocument doc = Load();
            XmlElement node = FindKey(doc, key);

            // A missing key saves nothing and raises no error, though Load still throws for a
            // missing mandatory file.
            if (node != null)
            {
                node.ParentNode.RemoveChild(node);
                doc.Save(cfgFile);
            }
        }

        public void SaveAttribute(string element, string attribute, string value)
        {
            XmlDocument doc = Load();

            // The section and the element are created when absent; with MandatoryFile false this
            // also creates a missing file.
            Element(doc, SectionElement(doc), element).SetAttribute(attribute, value);
            doc.Save(cfgFile);
        }

        public void SetValue(string key, object value)
        {
            XmlDocument doc = Load();
            XmlElement node = FindKey(doc, key);

            if (node == null)
            {
                // A new key is appended at the end of the section.
                node = doc.CreateElement("add");
                node.SetAttribute("key", key);
                SectionElement(doc).AppendChild(node);
            }

            // Written with the invariant culture so that GetValue reads it back the same way; a
            // null value is stored as an empty string.
            node.SetAttribute("value", Convert.ToString(value, CultureInfo.InvariantCulture));
            doc.Save(cfgFile);
        }

        private static XmlElement Element(XmlDocument doc, XmlElement parent, string name)
        {
            // name is evaluated as XPath relative to parent, and the first match is reused before
            // any new child is appended.
            XmlElement node = parent.SelectSingleNode(name) as XmlElement;

            if (node == null)
            {
                node = (XmlElement)parent.AppendChild(doc.CreateElement(name));
            }

            return node;
        }

        private XmlElement FindKey(XmlDocument doc, string key)
        {
            foreach (XmlElement node in doc.SelectNodes(General.Format("/configuration/{0}/add", section)))
            {
                // Keys are compared case-sensitively; with duplicate keys the first in document
                // order is the one read, set or removed.
                if (node.GetAttribute("key") == key)
                {
                    return node;
                }
            }

            return null;
        }

        private XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();

            if (FileExists())
            {
                // A file that exists but is not well-formed XML throws XmlException here.
                doc.Load(cfgFile);
            }
            else if (mandatoryFile)
            {
                throw new ConfigException(General.Format("Configuration file {0} not found", cfgFile));
            }
            else
            {
                doc.AppendChild(doc.CreateElement("configuration"));
            }

            return doc;
        }

        private XmlElement SectionElement(XmlDocument doc)
        {
            return Element(doc, doc.DocumentElement, section);
        }
    }

    /// <summary>
    /// A configuration file or one of its settings is missing.
    /// </summary>
    [Serializable]
    public class ConfigException : Exception
    {
        public ConfigException(string message) : base(message)
        {
        }
    }
}
