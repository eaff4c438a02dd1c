// Stand-in for ADODB (the ADO Recordset interop with the MSPersist provider), which can't be had here,
// and for the OleDbDataAdapter.Fill(DataSet, recordset, table) that reads a recordset into a DataSet
// (not implemented on Mono). The recordset opens, fills and saves ADO's persisted rowset XML
// (adPersistXML: an s:Schema of attribute types and rs:data with one z:row per record).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;

namespace ADODB
{
    public enum CursorTypeEnum
    {
        adOpenUnspecified = -1,
        adOpenForwardOnly = 0,
        adOpenKeyset = 1,
        adOpenDynamic = 2,
        adOpenStatic = 3
    }

    public enum LockTypeEnum
    {
        adLockUnspecified = -1,
        adLockReadOnly = 1,
        adLockPessimistic = 2,
        adLockOptimistic = 3,
        adLockBatchOptimistic = 4
    }

    public enum PersistFormatEnum
    {
        adPersistADTG = 0,
        adPersistXML = 1
    }

    public interface _Recordset
    {
        Fields Fields { get; }
        void Open(object source, object activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType, int options);
        void AddNew(object fieldList, object values);
        void Save(object destination, PersistFormatEnum persistFormat);
    }

    public class Field
    {
        internal Field(string name, string dataType, int index)
        {
            Name = name;
            DataType = dataType;
            Index = index;
        }

        public string Name { get; private set; }

        internal string DataType { get; private set; }

        internal int Index { get; private set; }

        internal Recordset Owner { get; set; }

        public object Value
        {
            get { return Owner.Current[Index]; }
            set { Owner.Current[Index] = value; }
        }
    }

    public class Fields
    {
        internal readonly List<Field> List = new List<Field>();

        public Field this[object index]
        {
            // A name that is not found gives null here, unlike ADO, which raises an error.
            get { return index is string ? List.Find(f => f.Name == (string)index) : List[Convert.ToInt32(index, CultureInfo.InvariantCulture)]; }
        }

        public int Count
        {
            get { return List.Count; }
        }
    }

    public class Recordset : _Recordset
    {
        private const string SchemaNs = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882";
        private const string DataTypeNs = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882";
        private const string RowsetNs = "urn:schemas-microsoft-com:rowset";
        private const string RowNs = "#RowsetSchema";

        private readonly Fields fields = new Fields();
        internal readonly List<object[]> Rows = new List<object[]>();
        internal object[] Current;

        public Fields Fields
        {
            get { return fields; }
        }

        /// <summary>Reads the persisted rowset XML in the file named by source.</summary>
        public void Open(object source, object activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType, int options)
        {
            // The connection, cursor type, lock type and options are ignored, and all records are
            // read into memory. Opening again reloads the data, unlike ADO, which refuses to open
            // a recordset that is already open.
            XmlDocument doc = new XmlDocument();
            doc.Load((string)source);
            XmlNamespaceManager ns = Namespaces(doc);
            fields.List.Clear();
            Rows.Clear();
            foreach (XmlElement attribute in doc.SelectNodes("//s:Schema/s:ElementType/s:AttributeType", ns))
            {
                XmlElement type = (XmlElement)attribute.SelectSingleNode("s:datatype", ns);
                string dataType = type == null ? "string" : type.GetAttribute("type", DataTypeNs);
                fields.List.Add(new Field(attribute.GetAttribute("name"), dataType, fields.Count) { Owner = this });
            }

            foreach (XmlElement row in doc.SelectNodes("//rs:data/z:row", ns))
            {
                object[] values = new object[fields.Count];
                foreach (Field field in fields.List)
                {
                    if (row.HasAttribute(field.Name))
                    {
                        values[field.Index] = Convert.ChangeType(row.GetAttribute(field.Name), ClrType(field.DataType), CultureInfo.InvariantCulture);
                    }
                }

                Rows.Add(values);
            }

            Current = Rows.Count > 0 ? Rows[0] : null;
        }

        /// <summary>Adds a record and makes it current; the first field gets the value.</summary>
        public void AddNew(object fieldList, object values)
        {
            Current = new object[fields.Count];
            Rows.Add(Current);
            // ADO's AddNew also takes arrays of names and values. Here fieldList picks one field
            // by name or index, and values is stored in it as given.
            fields[fieldList].Value = values;
        }

        /// <summary>Writes the schema and the records as persisted rowset XML to the file named by destination.</summary>
        public void Save(object destination, PersistFormatEnum persistFormat)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            // persistFormat is ignored, so ADTG is written as XML too. An existing file is
            // overwritten, unlike ADO's Save, which fails on one.
            using (XmlWriter writer = XmlWriter.Create((string)destination, settings))
            {
                writer.WriteStartElement("xml");
                writer.WriteAttributeString("xmlns", "s", null, SchemaNs);
                writer.WriteAttributeString("xmlns", "dt", null, DataTypeNs);
                writer.WriteAttributeString("xmlns", "rs", null, RowsetNs);
                writer.WriteAttributeString("xmlns", "z", null, RowNs);
                writer.WriteStartElement("Schema", SchemaNs);
                writer.WriteAttributeString("id", "RowsetSchema");
                writer.WriteStartElement("ElementType", SchemaNs);
                writer.WriteAttributeString("name", "row");
                writer.WriteAttributeString("content", "eltOnly");
                foreach (Field field in fields.List)
                {
                    writer.WriteStartElement("AttributeType", SchemaNs);
                    writer.WriteAttributeString("name", field.Name);
                    writer.WriteAttributeString("number", RowsetNs, (field.Index + 1).ToString(CultureInfo.InvariantCulture));
                    writer.WriteStartElement("datatype", SchemaNs);
                    writer.WriteAttributeString("type", DataTypeNs, field.DataType);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("extends", SchemaNs);
                writer.WriteAttributeString("type", "rs:rowbase");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("data", RowsetNs);
                foreach (object[] row in Rows)
                {
                    writer.WriteStartElement("row", RowNs);
                    foreach (Field field in fields.List)
                    {
                        if (row[field.Index] != null)
                        {
                            writer.WriteAttributeString(field.Name, Convert.ToString(row[field.Index], CultureInfo.InvariantCulture));
                        }
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        internal static Type ClrType(string dataType)
        {
            // Type names other than these, dateTime and float among them, become strings here,
            // unlike ADO.
            switch (dataType)
            {
                case "int":
                case "i4":
                    return typeof(int);
                case "i2":
                    return typeof(short);
                case "ui1":
                    return typeof(byte);
                case "boolean":
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }

        private static XmlNamespaceManager Namespaces(XmlDocument doc)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", SchemaNs);
            ns.AddNamespace("dt", DataTypeNs);
            ns.AddNamespace("rs", RowsetNs);
            ns.AddNamespace("z", RowNs);
            return ns;
        }
    }

    public class RecordsetClass : Recordset
    {
    }

    /// <summary>Reads a recordset's fields and records into a table of a DataSet.</summary>
    public class OleDbDataAdapter
    {
        public int Fill(DataSet dataSet, object adodbRecordSet, string srcTable)
        {
            Recordset recordset = (Recordset)adodbRecordSet;
            // Tables.Add throws if the DataSet already has a table of that name, unlike the
            // library's Fill, which adds the rows to it.
            DataTable table = dataSet.Tables.Add(srcTable);
            foreach (Field field in recordset.Fields.List)
            {
                table.Columns.Add(field.Name, Recordset.ClrType(field.DataType));
            }

            foreach (object[] row in recordset.Rows)
            {
                table.Rows.Add(Array.ConvertAll(row, v => v ?? DBNull.Value));
            }

            return recordset.Rows.Count;
        }
    }
}
