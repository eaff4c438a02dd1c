using System.IO;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Keeps the previous copy of a data file before it is written: "name.ext" becomes
    /// "name.ext.orig".
    /// </summary>
    public sealed class FileHandler
    {
        private const string OldExtension = ".orig";

        private FileHandler()
        {
        }

        /// <summary>
        /// Result of reading a data file.
        /// </summary>
        public enum FileResult
        {
            NoFile,
            Invalid,
            BadName,
            Ok,
            Warnings
        }

        /// <summary>
        /// Copies the file to its old name; the file itself stays.
        /// </summary>
        public static void CopyCurrentFileToOld(string fullPath)
        {
            Diag.TraceProgramFlow(fullPath);
            if (File.Exists(fullPath))
            {
                File.Copy(fullPath, fullPath + OldExtension, true);
            }
        }

        /// <summary>
        /// Renames the file to its old name, replacing an older copy.
        /// </summary>
        public static void RenameCurrentFileToOld(string fullPath)
        {
            Diag.TraceProgramFlow(fullPath);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath + OldExtension);
                File.Move(fullPath, fullPath + OldExtension);
            }
        }
    }
}
