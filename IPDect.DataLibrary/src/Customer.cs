/*
 * Holds one customer's contact details in six string fields and moves them between memory and two
 * file formats. ReadFile picks the reader from the path. A path ending in system.ini is parsed as
 * INI settings from the [CUSTOMER] section, and any other path is read as AppConfig key/value
 * pairs. SaveFile writes only the AppConfig form. Multi-line address and comment text is stored on
 * one line, with '|' marking each break, and is turned back into Environment.NewLine when read.
 * Clone and CompareTo work field by field, and Initialize returns every field to an empty string.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    /// <summary>
    /// Class for the customer information handling.
    /// </summary>
    public class Customer : IComparable<Customer>, ICloneable
    {
        // ================= MEMBERS ================= //
        private const string KeyAddress = "Address";
        private const string KeyComments = "Comments";
        private const string KeyContactPerson = "ContactPerson";
        private const string KeyCustomer = "Customer";
        private const string KeyEmail = "Email";
        private const string KeyHashCode = "HashCode";
        private const string KeyName = "Name";
        private const string KeyPhone = "Phone";
        private const string KeySystemName = "SystemName";
        private const string SectionCustomer = "[CUSTOMER]";
        // members
        private string address = string.Empty;
        private string comments = string.Empty;
        private string contactPerson = string.Empty;
        private string customerName = string.Empty;
        private string emailAddress = string.Empty;
        private string phoneNumber = string.Empty;

        // ================= PROPERTIES ================= //
        /// <summary>
        /// The customer address property.
        /// </summary>
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// The customer comments property.
        /// </summary>
        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        /// <summary>
        /// The customer contact.
        /// </summary>
        public string ContactPerson
        {
            get { return contactPerson; }
            set { contactPerson = value; }
        }

        /// <summary>
        /// The customer property.
        /// </summary>
        public string CustomerName
        {
            get { return customerName; }
            set { customerName = value; }
        }

        /// <summary>
        /// The customer email address.
        /// </summary>
        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }

        /// <summary>
        /// The customer phone number property.
        /// </summary>
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }

        // ================= METHODS ================= //
        public Customer()
        {
        }

        /// <summary>
        /// To allow object cloning.
        /// </summary>
        /// <returns>A cloned item.</returns>
        public object Clone()
        {
            // Builds a separate instance and copies all six fields. Strings are immutable, so the
            // two objects can share them without a change to one showing in the other.
            Customer customer = new Customer();

            Diag.TraceProgramFlow();
            // members
            customer.address = address;
            customer.comments = comments;
            customer.contactPerson = contactPerson;
            customer.customerName = customerName;
            customer.emailAddress = emailAddress;
            customer.phoneNumber = phoneNumber;

            return customer;
        }

        /// <summary>
        /// Tests equality rather than order: for a non-null argument it returns 0 when all six
        /// fields match and 1 otherwise, never a negative value. The phone number is compared
        /// ignoring case under the invariant culture. The other fields are compared exactly under
        /// the current culture. A null argument is passed to Diag.ExceptAndThrow.
        /// </summary>
        public int CompareTo(Customer other)
        {
            int rc = -1;
            Diag.TraceProgramFlow();

            if (other != null)
            {
                if (   address.Equals(other.address, StringComparison.CurrentCulture)
                    && comments.Equals(other.comments, StringComparison.CurrentCulture)
                    && contactPerson.Equals(other.contactPerson, StringComparison.CurrentCulture)
                    && customerName.Equals(other.customerName, StringComparison.CurrentCulture)
                    && emailAddress.Equals(other.emailAddress, StringComparison.CurrentCulture)
                    && phoneNumber.Equals(other.phoneNumber, StringComparison.InvariantCultureIgnoreCase))
                {
                    rc = 0;
                }
                else
                {
                    rc = 1;
                }
            }
            else
            {
                Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
            }

            return rc;
        }

        /// <summary>
        /// Reset all the properites.
        /// </summary>
        public void Initialize()
        {
            // Fields go back to empty strings rather than null, so CompareTo and SaveFile can
            // still call string methods on them.
            Diag.TraceProgramFlow();
            address = string.Empty;
            comments = string.Empty;
            contactPerson = string.Empty;
            customerName = string.Empty;
            emailAddress = string.Empty;
            phoneNumber = string.Empty;
        }

        /// <summary>
        /// Returns false for a null or empty path without touching any field; otherwise it returns
        /// whatever the chosen reader returns. The suffix test ignores case, so C:\cfg\SYSTEM.INI
        /// also goes to the INI reader.
        /// </summary>
        public bool ReadFile(string fullPath)
        {
            bool rc = false;
            Diag.TraceProgramFlow(System.IO.Path.GetFileName(fullPath));

            if (!string.IsNullOrEmpty(fullPath))
            {
                if (fullPath.EndsWith("system.ini", StringComparison.InvariantCultureIgnoreCase))
                {
                    rc = ReadFromSystemIniFile(fullPath);
                }
                else
                {
                    rc = ReadFromCustomerXmlFile(fullPath);
                }
            }

            return rc;
        }

        public bool SaveFile(string fullPath, string systemName)
        {
            bool rc = false;

            Diag.TraceProgramFlow();
            // The existing file goes to FileHandler.RenameCurrentFileToOld before anything is
            // written. This call sits outside the try block, so an exception from it reaches the
            // caller instead of becoming a false result.
            CommonLibrary.FileHandler.RenameCurrentFileToOld(fullPath);
            try
            {
                AppConfig xml = new AppConfig();
                xml.CfgFile = fullPath;
                xml.MandatoryFile = false;
                // The systemName argument is stored under its own key, but neither reader loads it
                // back into this class.
                xml.SetValue(KeySystemName, systemName);
                // Line breaks become '|' so each value fits on one line; 'Main St' + NewLine +
                // 'Town' is saved as 'Main St|Town'. Contact, e-mail, name and phone are written
                // unchanged.
                xml.SetValue(KeyAddress, this.address.Replace(Environment.NewLine, "|"));
                xml.SetValue(KeyComments, this.comments.Replace(Environment.NewLine, "|"));
                xml.SetValue(KeyContactPerson, this.contactPerson);
                xml.SetValue(KeyEmail, this.emailAddress);
                xml.SetValue(KeyName, this.customerName);
                xml.SetValue(KeyPhone, this.phoneNumber);
                // True means every SetValue call returned. Any exception goes to Diag.Except and
                // leaves the result false.
                rc = true;
            }
            catch (Exception ex)
            {
                Diag.Except(ex);
            }

            return rc;
        }

        // ================= HELPER METHODS ================= //
        private bool ReadFromCustomerXmlFile(string fullPath)
        {
            AppConfig xml = new AppConfig();
            bool rc = false;

            Diag.TraceProgramFlow();
            xml.CfgFile = fullPath;
            // When AppConfig.FileExists reports no file, the method returns false without changing
            // any field.
            if (xml.FileExists())
            {
                try
                {
                    // Reverses the encoding used by SaveFile. After trimming, each '|' and each
                    // bare '\n' becomes Environment.NewLine, so 'Main St|Town' reads back as two
                    // lines.
                    this.address = Regex.Replace(xml.GetValue(KeyAddress).Trim(), @"[|\n]", Environment.NewLine);
                    this.comments = Regex.Replace(xml.GetValue(KeyComments).Trim(), @"[|\n]", Environment.NewLine);
                    this.contactPerson = xml.GetValue(KeyContactPerson);
                    this.customerName = xml.GetValue(KeyName);
                    this.emailAddress = xml.GetValue(KeyEmail);
                    this.phoneNumber = xml.GetValue(KeyPhone);
                    rc = true;
                }
                catch (ConfigException ce)
                {
                    Diag.Trace(Diag.TraceLevels.Error, ce.Message);
                }
                catch (Exception ex)
                {
                    Diag.Except(ex);
                }
            }

            return rc;
        }

        private bool ReadFromSystemIniFile(string fullPath)
        {
            string items = string.Empty;
            InputFile iniFile = new InputFile();
            bool rc = false;

            Diag.TraceProgramFlow();
            iniFile.FullPath = fullPath;
            if (iniFile.FileExists)
            {
                try
                {
                    StringBuilder itemstr = new StringBuilder();
                    // The address is spread over the keys ADDRESS-1 to ADDRESS-4, which are
                    // appended with no separator, so line breaks must be marked by '|' inside the
                    // values. For example, ADDRESS-1 'Main St|' and ADDRESS-2 'Town' give 'Main
                    // St' + NewLine + 'Town'.
                    for (int index = 1; index <= 4; ++index)
                    {
                        itemstr.Append(InputFile.ToStr(iniFile.ReadIniSettings(SectionCustomer, "ADDRESS-" + index.ToString(CultureInfo.InvariantCulture)), items));
                    }
                    this.address = itemstr.ToString().Trim().Replace("|", Environment.NewLine);

                    itemstr = new StringBuilder();
                    // Comments follow the same scheme with five keys, COMMENT-1 to COMMENT-5.
                    for (int index = 1; index <= 5; ++index)
                    {
                        itemstr.Append(InputFile.ToStr(iniFile.ReadIniSettings(SectionCustomer, "COMMENT-" + index.ToString(CultureInfo.InvariantCulture)), items));
                    }
                    this.comments = itemstr.ToString().Trim().Replace("|", Environment.NewLine);

                    // Single-value keys are kept as read, with no trimming and no '|' conversion.
                    this.contactPerson = InputFile.ToStr(iniFile.ReadIniSettings(SectionCustomer, "CONTACT"), items);
                    this.customerName = InputFile.ToStr(iniFile.ReadIniSettings(SectionCustomer, "NAME"), items);
                    this.emailAddress = InputFile.ToStr(iniFile.ReadIniSettings(SectionCustomer, "EMAIL"), items);
                    this.phoneNumber = InputFile.ToStr(iniFile.ReadIniSettings(SectionCustomer, "PHONE"), items);
                    rc = true;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and yields false. Fields already assigned in the try
                    // block are not rolled back.
                    Diag.Except(ex);
                }
            }

            return rc;
        }
    }
}
