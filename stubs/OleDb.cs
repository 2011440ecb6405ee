// Stand-in for System.Data.OleDb, whose provider (Microsoft.Ace.OLEDB.12.0) works on Windows only:
// the file that the connection string's Data Source names is an SQLite database file, reached
// through Microsoft.Data.Sqlite. Only the members that DataLoader calls.
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection : IDisposable
	{
		internal SqliteConnection Connection;

		/// <summary>
		/// Only Data Source is taken; the file is opened read-write, and a missing file throws at
		/// Open rather than being created.
		/// </summary>
		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
			sqlite.DataSource = Convert.ToString(builder["Data Source"]);
			sqlite.Mode = SqliteOpenMode.ReadWrite;
			Connection = new SqliteConnection(sqlite.ToString());
		}

		public void Open()
		{
			Connection.Open();
		}

		public void Dispose()
		{
			Connection.Dispose();
		}
	}

	public class OleDbCommand : IDisposable
	{
		private SqliteCommand command;

		/// <summary>
		/// A date literal of the OLE DB dialect, # + the date in the current culture + #, is handed
		/// to SQLite as the text 'yyyy-MM-dd HH:mm:ss'.
		/// </summary>
		public OleDbCommand(string sql, OleDbConnection conn)
		{
			string sqliteSql = Regex.Replace(sql, "#([^#]*)#", match => "'" + DateTime.Parse(match.Groups[1].Value, CultureInfo.CurrentCulture)
				.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'");
			command = new SqliteCommand(sqliteSql, conn.Connection);
		}

		public int ExecuteNonQuery()
		{
			return command.ExecuteNonQuery();
		}

		public OleDbDataReader ExecuteReader()
		{
			DataTable table = new DataTable();
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				table.Load(reader);
			}
			return new OleDbDataReader(table.CreateDataReader());
		}

		public void Dispose()
		{
			command.Dispose();
		}
	}

	/// <summary>
	/// The query's rows, already read into a DataTable, so that the reader outlives its command and
	/// column names are looked up regardless of case ("AN" and "an"). DataTableReader is sealed,
	/// so this hands each member on to one.
	/// </summary>
	public class OleDbDataReader : DbDataReader
	{
		private DataTableReader rows;

		internal OleDbDataReader(DataTableReader rows)
		{
			this.rows = rows;
		}

		public override object this[int ordinal] => rows[ordinal];
		public override object this[string name] => rows[name];
		public override int Depth => rows.Depth;
		public override int FieldCount => rows.FieldCount;
		public override bool HasRows => rows.HasRows;
		public override bool IsClosed => rows.IsClosed;
		public override int RecordsAffected => rows.RecordsAffected;
		public override bool Read() => rows.Read();
		public override bool NextResult() => rows.NextResult();
		public override Collections.IEnumerator GetEnumerator() => rows.GetEnumerator();
		public override string GetName(int ordinal) => rows.GetName(ordinal);
		public override int GetOrdinal(string name) => rows.GetOrdinal(name);
		public override string GetDataTypeName(int ordinal) => rows.GetDataTypeName(ordinal);
		public override Type GetFieldType(int ordinal) => rows.GetFieldType(ordinal);
		public override object GetValue(int ordinal) => rows.GetValue(ordinal);
		public override int GetValues(object[] values) => rows.GetValues(values);
		public override bool IsDBNull(int ordinal) => rows.IsDBNull(ordinal);
		public override bool GetBoolean(int ordinal) => rows.GetBoolean(ordinal);
		public override byte GetByte(int ordinal) => rows.GetByte(ordinal);
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => rows.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		public override char GetChar(int ordinal) => rows.GetChar(ordinal);
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => rows.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		public override DateTime GetDateTime(int ordinal) => rows.GetDateTime(ordinal);
		public override decimal GetDecimal(int ordinal) => rows.GetDecimal(ordinal);
		public override double GetDouble(int ordinal) => rows.GetDouble(ordinal);
		public override float GetFloat(int ordinal) => rows.GetFloat(ordinal);
		public override Guid GetGuid(int ordinal) => rows.GetGuid(ordinal);
		public override short GetInt16(int ordinal) => rows.GetInt16(ordinal);
		public override int GetInt32(int ordinal) => rows.GetInt32(ordinal);
		public override long GetInt64(int ordinal) => rows.GetInt64(ordinal);
		public override string GetString(int ordinal) => rows.GetString(ordinal);
	}
}
