using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.SessionState;
using System.Web.UI;
using System.IO;

namespace FENVAVEL
{
    public class IniFile
    {
        //File name of the ini file

        const string DCCONFIG_FILENAME = "dc_config.ini";

        //Size of the buffer to be allocated to storethe key values after the read operation
        const int BUFFER_SIZE = 1000;    
        
        /// <summary>
        ///  Key names specified in the .ini file. <para>

        /// The contxtual meaning of the keyname is implemented in the<para>

        /// functions</para>
        /// </summary>
        internal enum INIKey
        {
            NAME,
            PRODUCTNAME
        };

       /// <summary>
       /// Groups under which the key names are organized in the .ini file
       /// <para>The contextual meaning of the keys is handled in the functions</para>
       /// </summary>
        internal enum INISection
        {
            OEM,
        };

        //file name with complete path of the ini file
        string m_filePath;

        /// <summary>
        /// Connects the application to the Win32 API KERNEL32.DLL function GetPrivateProfileString
        /// </summary>

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
        static extern int GetPrivateProfileString(string sectionName,string keyName,string defaultValue,StringBuilder buffer,int bufferSize,string fileName);

        /// <summary>
        /// Connects the application to the Win32 API KERNEL32.DLL function WritePrivateProfileString
        /// </summary>
 
        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringA", CharSet = CharSet.Ansi)]
        static extern int WritePrivateProfileString(string sectionName, string keyName, string keyValue, string fileName);


        /// <summary>
        /// Gets the full path of the default dc_config.ini file for reading and writing values.
        /// </summary>
        public static string DefaultIniFileLocation
        {
            get
            {
                // GetIniFilesDir is joined with a single backslash, so it is expected without a
                // trailing separator.
                return (Data.Instance().GetIniFilesDir() + @"\" + DCCONFIG_FILENAME);
            }
        }

        /// <summary>
        /// Reads an integer value from the .ini file
        /// </summary>
        /// <param name="sectionName">The group under which the key is specified</param>
        /// <param name="keyName">The function key to be read</param>
        /// <param name="defaultValue">the default if the specified key is not present in the file</param>
        public int ReadInt32(string sectionName,string keyName,int defaultValue)
        {
            StringBuilder buffer = new StringBuilder(BUFFER_SIZE);

            // The default is also passed to the API, so a missing key returns its text. A key
            // present with an empty value copies 0 characters and gives defaultValue. Non-numeric
            // text makes Int32.Parse throw, and parsing uses the current thread culture.
            int bytesCopied = GetPrivateProfileString(sectionName, keyName, defaultValue.ToString(), buffer, BUFFER_SIZE, this.m_filePath);

            if(bytesCopied <= 0)
            return defaultValue;
            else
            return Int32.Parse(buffer.ToString());
            
            
        }

        /// <summary>
        /// Reads a string value from the .ini file
        /// </summary>
        /// <param name="sectionName">The group under which the key is specified</param>
        /// <param name="keyName">The function key to be read</param>
        /// <param name="defaultValue">the default string if the specified key is not present </param>

        public string ReadString(string sectionName, string keyName, string defaultValue)
        {
            StringBuilder buffer = new StringBuilder(BUFFER_SIZE);

            // A null defaultValue throws here. An empty value in the file returns defaultValue.
            int bytesCopied = GetPrivateProfileString(sectionName,keyName,defaultValue.ToString(),buffer, BUFFER_SIZE,this.m_filePath);

            if (bytesCopied <= 0)
                return defaultValue;
            else
                return buffer.ToString();
        }

        /// <summary>
        /// Writes a string value to the .ini file in the section and key specified
        /// </summary>
        /// <param name="sectionName">The group under which the key is to be written</param>
        /// <param name="keyName">The function keyname</param>
        /// <param name="keyValue">The string to be written</param>
       public bool WriteString(string sectionName, string keyName, string keyValue)
        {
            // A zero return from WritePrivateProfileString means failure. A null keyValue deletes
            // the key instead of writing it.
            int status = WritePrivateProfileString(sectionName,keyName, keyValue,this.m_filePath);

            if (status <= 0)
                return false;
            else
                return true;
        }

       /// <summary>
       /// Writes an integer value to the .ini file in the section and key specified
       /// </summary>
       /// <param name="sectionName">The group under which the key is to be written</param>
       /// <param name="keyName">The function keyname</param>
       /// <param name="keyValue">The Integer to be written</param>
       
       public bool WriteInt32(string sectionName, string keyName, int keyValue)
        {
            int status = WritePrivateProfileString(sectionName, keyName, keyValue.ToString(), this.m_filePath);

            if (status <= 0)
                return false;
            else
                return true;
        }
 
        /// <summary>
        /// Constructor for the IniFile class
        /// </summary>
        /// <param name="filePath">FUll path of the .ini file to be used</param>

        public IniFile(string filePath)
       {
           // The path is not checked here. If the file is missing, reads return their defaults.
           this.m_filePath = filePath;
       }
    }
}
