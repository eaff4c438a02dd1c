/*
 * Reads lines of a delimited text file one at a time into DataRow objects of a single DataTable,
 * creating unnamed columns as wider lines appear. The constructor opens the StreamReader and, when
 * a header is requested, consumes the first line through ReadHeader to name the columns. ReadLine
 * and ReadToEnd then share that open reader and table, so each one continues from wherever the
 * other stopped. Failures while building the schema or the rows are logged through Diag and
 * rethrown as FormatException.
 */
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Reads delimited text files into a DataTable.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private DataTable dt;
        private string file;
        private bool header;
        private char separationChar;
        private StreamReader sr;

        /// <summary>
        /// The reader is opened right away, so a missing file throws here. When headerPresent is
        /// true, the first line is consumed as column names before any record is read.
        /// </summary>
        public CsvReader(string filePath, bool headerPresent, char separationCharacter)
        {
            // define the column separation Character
            this.separationChar = separationCharacter;

            // initialize the table
            if (dt == null)
            {
                this.dt = new DataTable();
                this.dt.Locale = CultureInfo.InvariantCulture;
            }
            //creates the columns if header present
            //else no columns are made. Columns are
            //created when records are read if needed.

            header = headerPresent;
            file = filePath;

            sr = new StreamReader(file);

            // read header if requested
            if (header)
            {
                ReadHeader();
            }
        }

        /// <summary>
        /// Uses a comma as the separator.
        /// </summary>
        public CsvReader(string filePath, bool headerPresent) : this(filePath, headerPresent, ',')
        {
        }

        /// <summary>
        /// Uses a comma as the separator and treats the first line as data.
        /// </summary>
        public CsvReader(string filePath) : this(filePath, false, ',')
        {
        }

        /// <summary>
        /// Chains with headerPresent false, then swaps in the caller's table and clears only its
        /// rows. This keeps its columns, so values go into them by position, and lines wider than
        /// the schema get extra unnamed columns.
        /// </summary>
        public CsvReader(string filePath, DataTable schemaTable, char separationCharacter) : this(filePath, false, separationCharacter)
        {
            if (schemaTable != null)
            {
                this.dt = schemaTable;
                this.dt.Rows.Clear();
            }
        }

        /// <summary>
        /// A new value affects only lines split after the change.
        /// </summary>
        public char SeparationCharacter
        {
            [DebuggerStepThrough]
            get { return separationChar; }
            [DebuggerStepThrough]
            set { separationChar = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Returns a row built against the table's columns but not added to its Rows, or null at
        /// end of file. Splitting has no quote handling, so every separator starts a new field. For
        /// example, "a,b,c" read into a two-column table first adds a third column.
        /// </summary>
        public DataRow ReadLine()
        {
            Diag.TraceProgramFlow();

            if (dt == null)
            {
                dt = new DataTable();
                dt.Locale = CultureInfo.InvariantCulture;
            }

            if (sr == null)
            {
                sr = new StreamReader(file);
            }
            string line;
            if ((line = sr.ReadLine()) != null)
            {
                string[] columns = line.Split(SeparationCharacter);

                while (columns.Length > dt.Columns.Count)
                {
                    dt.Columns.Add();
                }

                DataRow dr = dt.NewRow();

                int cnt = 0;
                foreach (string s in columns)
                {
                    dr[cnt] = s;
                    cnt++;
                }
                return dr;
            }
            return null;
        }


        /// <summary>
        /// Adds every remaining line to the table and returns it. A reader that is still open
        /// continues from its current position. Otherwise the file is reopened and the header line
        /// is skipped when one was requested.
        /// </summary>
        public DataTable ReadToEnd()
        {
            Diag.TraceProgramFlow();
            string line;
            try
            {
                if (sr == null)
                {
                    sr = new StreamReader(file);

                    if (header == true)
                    {
                        // read header
                        sr.ReadLine();
                    }
                }

                while ((line = sr.ReadLine()) != null)
                {
                    string[] columns = line.Split(SeparationCharacter);

                    // Columns grow to the widest line seen so far, and shorter lines leave their
                    // trailing cells unset.
                    while (columns.Length > dt.Columns.Count)
                    {
                        dt.Columns.Add();
                    }

                    DataRow dr = dt.NewRow();

                    int cnt = 0;
                    foreach (string s in columns)
                    {
                        dr[cnt] = s;
                        cnt++;
                    }
                    dt.Rows.Add(dr);
                }

                return dt;
            }
            catch (DataException ex)
            {
                Diag.Except(ex);
                throw new FormatException("CSV file does not confirm to schema");
            }
            catch (IndexOutOfRangeException ex)
            {
                Diag.Except(ex);
                throw new FormatException("CSV file does not confirm to schema");
            }
            catch (ArgumentException ex)
            {
                Diag.Except(ex);
                // Only this failure path also disposes the table before rethrowing.
                sr.Close();
                dt.Dispose();
                throw new FormatException("CSV file does not confirm to schema");
            }
            finally
            {
                // The reader is closed on success and on failure alike.
                sr.Close();
            }
        }

        /// <summary>
        /// Closes the reader and disposes the table only when called through Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Diag.TraceProgramFlow();
            if (disposing)
            {
                if (sr != null) { sr.Close(); }
                if (dt != null) { dt.Dispose(); }
            }
        }

        /// <summary>
        /// Requires at least one separator in the first line, so an empty file or a single-column
        /// header is rejected as a wrong separator. Empty or duplicate names get a default
        /// generated column name instead, so the column count always equals the field count.
        /// </summary>
        private void ReadHeader()
        {
            string line = sr.ReadLine();

            Diag.TraceProgramFlow();

            try
            {
                if (line == null || line.IndexOf(separationChar) < 0)
                {
                    throw new ArgumentException("Wrong separation character");
                }

                string[] columns = line.Split(SeparationCharacter);

                foreach (string s in columns)
                {
                    if (header == true && s.Length > 0 && dt.Columns[s] == null)
                    {
                        dt.Columns.Add(s);
                    }
                    else
                    {
                        dt.Columns.Add();
                    }
                }
            }
            catch (DataException ex)
            {
                Diag.Except(ex);
                sr.Close();
                dt.Dispose();
                throw new FormatException("CSV Schema could not be read");
            }
            catch (IndexOutOfRangeException ex)
            {
                Diag.Except(ex);
                sr.Close();
                dt.Dispose();
                throw new FormatException("CSV Schema could not be read");
            }
            catch (ArgumentException ex)
            {
                Diag.Except(ex);
                sr.Close();
                dt.Dispose();
                throw new FormatException("CSV Schema could not be read");
            }
        }
    }
}
