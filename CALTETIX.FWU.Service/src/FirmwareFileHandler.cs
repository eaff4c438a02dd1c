/*
 * Serves slices of one firmware image held in a file named fileName inside the location folder.
 * The whole file is read into a buffer on the first GetData call and kept; setting FileName drops
 * the buffer so the next call reloads it. FileLength checks the file on disk each time instead of
 * using the buffer.
 */
using System;
using System.IO;

namespace CALTETIX.FWU.Service {
    public class FirmwareFileHandler : MarshalByRefObject {

        private byte[] buffer;

        private string fileName = string.Empty;
        private string location = string.Empty;

        private Diag diag;
        private int nbrOfBytesToUpload;

        public FirmwareFileHandler(string location, string fileName)
        {
            this.location = location;
            this.fileName = fileName;
            diag = Diag.Instance();
        }

        public int FileLength
        {
            get
            {
                String fullPath = Path.Combine(location, fileName);
                // Returns 0 when either path part is empty or the file is missing, rather than
                // throwing.
                if(fileName.Length == 0 || location.Length == 0 || !File.Exists(fullPath))
                    return 0;
                FileInfo fileInfo = new FileInfo(fullPath);
                return (int)fileInfo.Length;
            }
        }    
        
        public string FileName
        {
            get
            {
                return fileName;
            }
            
            set
            {
                buffer   = null;
                fileName = value;
            }
        }

        public int NbrOfBytesToUpload
        {
            get
            {
                return nbrOfBytesToUpload;
            }
            set
            {
                nbrOfBytesToUpload = value;
            }
        }

        
        /// <summary>
        /// Returns null when the range runs past the end. Example: with a 1000-byte image, index
        /// 990 and length 10 copies the last 10 bytes, while length 11 gives null.
        /// </summary>
        public byte[] GetData(int index, int length)
        {
            if(buffer == null)
                LoadFirmwareFile();

            if(index + length <= buffer.Length)
            {
                byte[] data = new byte[length];
                Array.Copy(buffer, index, data, 0 ,length);
                return data;
            }
            return null; //trying to get data out of memory bounds
        }

        private void LoadFirmwareFile()
        {
            String fullPath = Path.Combine(location, fileName);
            if(File.Exists(fullPath))
            {
                try
                {
                    FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    buffer = new byte[fileStream.Length];
                    fileStream.Read(buffer, 0, buffer.Length);
                    fileStream.Close();
                }
                catch(IOException ex)
                {
                    diag.Exception(ex.Message);
                    buffer = null;
                }
            }
            else
            {
                diag.Exception(fileName + " firmware file is missing");
                // An empty buffer is also kept, so a missing file is not checked again until
                // FileName is set, and every request with a positive length returns null.
                buffer = new byte[0];
            }
        }
    }
}
