/*
 * Builds and reads subscription export files as ADO recordsets persisted in XML. The constructor
 * opens ExportSchema.xml from the application directory as an empty template. AddSubscription
 * appends rows to it and Save writes the result to a file. Load instead swaps in a recordset read
 * from a file, and GetData copies whichever recordset is current into a DataSet table named
 * "Subs".
 */
using System;
using System.IO;
using ADODB;
using System.Data;
using OleDbDataAdapter = ADODB.OleDbDataAdapter;

namespace FENVAVEL
{
	public class ExportFile
	{
		public const string TABLE_NAME = "Subs";

		/// <summary>
		/// Field positions within a row. AddSubscription writes fields 0 to 9 in this same order.
		/// </summary>
		public const int COLUMN_DNR = 0;
		public const int COLUMN_IPUI = 1;
		public const int COLUMN_PARK = 2;
		public const int COLUMN_AC = 3;
		public const int COLUMN_IPEI = 4;
		public const int COLUMN_UAK = 5;
		public const int COLUMN_BOARD = 6;
		public const int COLUMN_CIRCUIT = 7;
		public const int COLUMN_STATUS = 8;
		public const int COLUMN_PPTYPE = 9;

		private _Recordset m_rs;
		protected Diag m_Diag;

		public ExportFile()
		{
			m_Diag = Global.GetDiag();
			m_rs = new RecordsetClass();

			String fileName = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "ExportSchema.xml");
			m_rs.Open(fileName,"Provider=MSPersist;",CursorTypeEnum.adOpenUnspecified,LockTypeEnum.adLockOptimistic,00);
		}

		public void Load( string fileName )
		{
			// Replaces the current recordset, so rows added before Load are no longer reachable
			// through this object.
			m_rs = new RecordsetClass();
			m_rs.Open( fileName, "Provider=MSPersist;",CursorTypeEnum.adOpenStatic,LockTypeEnum.adLockBatchOptimistic,00);

		}
		
		public DataSet GetData()
		{
			OleDbDataAdapter da = new OleDbDataAdapter();
			DataSet ds = new DataSet();
			
			da.Fill(ds, m_rs, TABLE_NAME );
			
			return ds;
		}

		public void Save( string fileName )
		{
			// Any existing file is deleted first, so the recordset is written to a new file at
			// that path.
			if(File.Exists(fileName))
				File.Delete(fileName);
			m_rs.Save(fileName, PersistFormatEnum.adPersistXML);
		}

		public void AddSubscription( string number, string ipui, string park, 
			string uak, int board, int circuit )
		{
			const int SUBSCRIBED = 4;
			const int PP_OTA = 1;

			// AddNew creates the row with field 0, the number, already set. The remaining fields
			// are filled by index; access code, IPEI, status and PP type get fixed values.
			m_rs.AddNew(0, number);
			m_rs.Fields[1].Value = ipui;
			m_rs.Fields[2].Value = park;
			m_rs.Fields[3].Value = "0000";
			m_rs.Fields[4].Value = "0000000000";
			m_rs.Fields[5].Value = uak;
			m_rs.Fields[6].Value = board;
			m_rs.Fields[7].Value = circuit;
			m_rs.Fields[8].Value = SUBSCRIBED;
			m_rs.Fields[9].Value = PP_OTA;
		}

	}
}
