/*
 * Reads seven tables from a database file over one OLE DB connection and turns each row into a
 * plain object with public fields. LoadData opens the connection, then calls each row class's
 * static Load in turn. Each Load runs a "select *" through QueryCommand and builds one object per
 * row in its constructor. The constructors use the static Convert helpers to map DBNull to 0 or
 * null. The lists left in the public fields are what the document builder reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace ZalriTra.Kamui.Kouteizu.DataAccess
{
	public class DataLoader
	{

		/// <summary>
		/// The three pieces are joined by GetConnectionString, and the path is wrapped in double
		/// quotes so that a path with spaces stays one value.
		/// </summary>
		private const string ProviderString = "Provider=Microsoft.Ace.OLEDB.12.0;";
		private const string DataSourcePreString = "Data Source=\"";
		private const string DataSourcePostString = "\"";

		/// <summary>
		/// Each list stays null until LoadData assigns it. Once set, it keeps the table's row order
		/// as the reader returned it.
		/// </summary>
		public List<KZDActivity> Activitys;
		public List<KZDAvailabirity> Availabirity;
		public List<KZDRequirement> Requirement;
		public List<KZDResource> Resource;
		public List<KZDWpn> Wpn;
		public List<KZDWpnDef> WpnDef;
		public List<KZDConstraint> Constraint;

		/// <summary>
		/// For a path such as C:\a b\x.accdb this returns the provider string followed by Data
		/// Source="C:\a b\x.accdb".
		/// </summary>
		public static string GetConnectionString(string dBPath)
		{
			return ProviderString + DataSourcePreString + dBPath + DataSourcePostString;
		}

		/// <summary>
		/// Runs a statement on an already open connection and discards the affected-row count.
		/// </summary>
		public static void ExecuteCommand(string sql, OleDbConnection conn)
		{
			using (OleDbCommand command = new OleDbCommand(sql, conn))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The connection must already be open. The caller owns the returned reader and must
		/// dispose it; the Load methods do this with a using block.
		/// </summary>
		public static IDataReader QueryCommand(string sql, OleDbConnection conn)
		{
			using (OleDbCommand command = new OleDbCommand(sql, conn))
			{
				return command.ExecuteReader();
			}
		}

		/// <summary>
		/// The seven tables are read one after another on the same connection, and each reader is
		/// disposed before the next query starts. If a Load throws, the fields already assigned
		/// keep their new lists, while the later fields keep whatever they held before. The
		/// connection is closed when the using block ends, but the lists stay usable.
		/// </summary>
		public void LoadData(string dBPath)
		{
			string connectionString = GetConnectionString(dBPath);
			using (OleDbConnection conn = new OleDbConnection(connectionString))
			{
				conn.Open();
				this.Activitys = KZDActivity.Load(conn);
				this.Availabirity = KZDAvailabirity.Load(conn);
				this.Requirement = KZDRequirement.Load(conn);
				this.Resource = KZDResource.Load(conn);
				this.Wpn = KZDWpn.Load(conn);
				this.WpnDef = KZDWpnDef.Load(conn);
				this.Constraint= KZDConstraint.Load(conn);
            }
		}

		#region convert

		/// <summary>
		/// DBNull becomes 0, so a missing value cannot be told apart from a stored zero.
		/// </summary>
		public static Decimal ConvertToDecimal(object source)
		{
			return source is DBNull ? 0 : Convert.ToDecimal(source);
		}

		/// <summary>
		/// Unlike the numeric helpers, DBNull maps to null here, so callers can see that the value
		/// is missing.
		/// </summary>
		public static DateTime? ConvertToDateTime(object source)
		{
			return source is DBNull ? null : Convert.ToDateTime(source);
		}

		public static int ConvertToInt(object source)
		{
			return source is DBNull ? 0 : Convert.ToInt32(source);
		}

		/// <summary>
		/// The stored number is taken as minutes, so 90 becomes a TimeSpan of 1 hour 30 minutes.
		/// </summary>
		public static TimeSpan? ConvertToTimeSpan(object source)
		{
			return source is DBNull ? null : new TimeSpan(0, Convert.ToInt32(source), 0);
		}

		/// <summary>
		/// Builds an SQL date literal between # signs from DateTime.ToString(), so its format
		/// follows the current culture; a null value yields the bare word null.
		/// </summary>
		public static string ConvertDateTimeToSQL(DateTime? value)
		{
			return value == null ? "null" : "#" + value.Value.ToString() + "#";
		}
		#endregion
		
	}

	#region classes 

	/// <summary>
	/// One row of the "activity" table. Columns are read by name, so a renamed or missing column
	/// makes the constructor throw.
	/// </summary>
	public class KZDActivity
	{

		private const string TableName = "activity";

		public string An;
		public string Category;
		public string Name;
		public string Des;
		public int Du;
		public string Wpn;
		public DateTime? Es;
		public DateTime? Ef;
		public DateTime? Ls;
		public DateTime? Lf;
		public DateTime? Ess;
		public DateTime? Efs;
		public DateTime? Tse;
		public DateTime? Tfe;
		public DateTime? Tsl;
		public DateTime? Tfl;
		public DateTime? Csd;
		public DateTime? Cfd;
  

		public int Pc;
		public int Wdu;
		public int Rdu;
		public int Direction;
		public bool Fixed;

		/// <summary>
		/// Text columns go through Convert.ToString, which turns DBNull into an empty string.
		/// </summary>
		public KZDActivity(IDataReader reader)
		{
			An = Convert.ToString(reader["AN"]);
			Category = Convert.ToString(reader["Category"]);
			Name = Convert.ToString(reader["Name"]);
			Des = Convert.ToString(reader["Des"]);
			Du = DataLoader.ConvertToInt(reader["Du"]);
			Wpn = Convert.ToString(reader["WPN"]);
			Es = DataLoader.ConvertToDateTime(reader["ES"]);
			Ef = DataLoader.ConvertToDateTime(reader["EF"]);
			Ls = DataLoader.ConvertToDateTime(reader["LS"]);
			Lf = DataLoader.ConvertToDateTime(reader["LF"]);
			Ess = DataLoader.ConvertToDateTime(reader["ESS"]);
			Efs = DataLoader.ConvertToDateTime(reader["EFS"]);
			Tse = DataLoader.ConvertToDateTime(reader["TSE"]);
			Tfe = DataLoader.ConvertToDateTime(reader["TFE"]);
			Tsl = DataLoader.ConvertToDateTime(reader["TSL"]);
			Tfl = DataLoader.ConvertToDateTime(reader["TFL"]);
			Csd = DataLoader.ConvertToDateTime(reader["CSD"]);
			Cfd = DataLoader.ConvertToDateTime(reader["CFD"]);
			Pc = DataLoader.ConvertToInt(reader["PC"]);
			Wdu = DataLoader.ConvertToInt(reader["Wdu"]);
			Rdu = DataLoader.ConvertToInt(reader["Rdu"]);
			// Direction and Fixed are converted directly rather than through the DBNull-tolerant
			// helpers, so these columns must hold a value.
			Direction = Convert.ToInt32(reader["Direction"]);
			// Only the value 1 gives true. A 0, a 2 or any other number gives false.
			Fixed = Convert.ToInt32(reader["Fixed"]) == 1;
        }

		/// <summary>
		/// Reads the whole table and returns one object per row in reader order. An empty table
		/// gives an empty list, never null.
		/// </summary>
		public static List<KZDActivity> Load(OleDbConnection conn)
		{
			List<KZDActivity> activity = new List<KZDActivity>();
			String sql = "select * from " + TableName;
			using (IDataReader reader = DataLoader.QueryCommand(sql, conn))
			{
				while (reader.Read())
				{
					activity.Add(new KZDActivity(reader));
				}
			}
			return activity;
		}

	}

	/// <summary>
	/// One row of "Availabirity". The two dates may be null, but qtya is converted directly and so
	/// must be present.
	/// </summary>
	public class KZDAvailabirity
	{
		private const string TableName = "Availabirity";
		public string ResCode;
		public DateTime? Dfra;
		public DateTime? Dtoa;
		public string Wpn;
		public int Qtya;

		public KZDAvailabirity(IDataReader reader)
		{
			ResCode = Convert.ToString(reader["res_code"]);
			Dfra = DataLoader.ConvertToDateTime(reader["Dfra"]);
			Dtoa = DataLoader.ConvertToDateTime(reader["Dtoa"]);
			Wpn = Convert.ToString(reader["wpn"]);
			Qtya = Convert.ToInt32(reader["qtya"]);
		}

		public static List<KZDAvailabirity> Load(OleDbConnection conn)
		{
			List<KZDAvailabirity> Availabirity = new List<KZDAvailabirity>();
			String sql = "select * from " + TableName;
			using (IDataReader reader = DataLoader.QueryCommand(sql, conn))
			{
				while (reader.Read())
				{
					Availabirity.Add(new KZDAvailabirity(reader));
				}
			}
			return Availabirity;
		}

	}

	/// <summary>
	/// One row of the "Const" table, linking the activity codes in pan and san. Missing duc or wpnc
	/// values read as 0.
	/// </summary>
	public class KZDConstraint
	{
		private const string TableName = "Const";
		public string Pan;
		public string San;
		public int Duc;
		public int Wpnc;

		/// <summary>
		/// Keeps the raw typec text; the Typec property turns it into a number.
		/// </summary>
		public string Typec_;

		public KZDConstraint(IDataReader reader)
		{
			Pan = Convert.ToString(reader["pan"]);
			San = Convert.ToString(reader["san"]);
			Duc = DataLoader.ConvertToInt(reader["duc"]);
			Wpnc = DataLoader.ConvertToInt(reader["wpnc"]);
			Typec_ = Convert.ToString(reader["typec"]);
        }

		public static List<KZDConstraint> Load(OleDbConnection conn)
		{
			List<KZDConstraint> Constraint = new List<KZDConstraint>();
			String sql = "select * from " + TableName;
			using (IDataReader reader = DataLoader.QueryCommand(sql, conn))
			{
				while (reader.Read())
				{
					Constraint.Add(new KZDConstraint(reader));
				}
			}
			return Constraint;
		}

		/// <summary>
		/// Maps the text codes as "FF" to 1, "SS" to 2 and "SF" to 3. The match is exact and
		/// case-sensitive, so any other text, an empty string included, gives 0.
		/// </summary>
		public int Typec
		{
			get
			{
				switch (Typec_)
				{
					case "FF":
						return 1;
                    case "SS":
						return 2;
                    case "SF":
						return 3;
                }

				return 0;
			}
		}

    }

	/// <summary>
	/// One row of "Requirement". The an column is the activity code it is joined on, and a null
	/// qty, leadr or dur reads as 0.
	/// </summary>
	public class KZDRequirement
	{
		private const string TableName = "Requirement";
		public string An;
		public string ResCode;
		public string Protype;
		public int Qty;
		public int Leadr;
		public int Dur;

		public KZDRequirement(IDataReader reader)
		{

			An = Convert.ToString(reader["an"]);
			ResCode = Convert.ToString(reader["res_code"]);
			Protype = Convert.ToString(reader["protype"]);
			Qty = DataLoader.ConvertToInt( reader["qty"]);
			Leadr = DataLoader.ConvertToInt(reader["leadr"]);
			Dur = DataLoader.ConvertToInt(reader["dur"]);
		}

		public static List<KZDRequirement> Load(OleDbConnection conn)
		{
			List<KZDRequirement> Requirement = new List<KZDRequirement>();
			String sql = "select * from " + TableName;
			using (IDataReader reader = DataLoader.QueryCommand(sql, conn))
			{
				while (reader.Read())
				{
					Requirement.Add(new KZDRequirement(reader));
                }
			}
			return Requirement;
		}
    }

	/// <summary>
	/// One row of "resource". A null cost reads as 0.
	/// </summary>
	public class KZDResource
	{
		private const string TableName = "resource";
		public string ResCode;
		public string Name;
		public string ResType;
		public string LimitType;
		public int Cost;

		public KZDResource(IDataReader reader)
		{
			ResCode = Convert.ToString(reader["res_code"]);
			Name = Convert.ToString(reader["name"]);
			ResType = Convert.ToString(reader["res_type"]);
			LimitType = Convert.ToString(reader["limit_type"]);
			Cost =DataLoader.ConvertToInt(reader["cost"]);
		}

		public static List<KZDResource> Load(OleDbConnection conn)
		{
			List<KZDResource> Resource = new List<KZDResource>();
			String sql = "select * from " + TableName;
			using (IDataReader reader = DataLoader.QueryCommand(sql, conn))
			{
				while (reader.Read())
				{
					Resource.Add(new KZDResource(reader));
				}
			}
			return Resource;
		}

	}


	/// <summary>
	/// One row of the "calendar" table. Every column is kept as text with no date or time parsing,
	/// and a null value becomes an empty string.
	/// </summary>
	public class KZDWpn
	{
		private const string TableName = "calendar";
		public string Wnum;
		public string Dfr;
		public string Dto;
		public string Tfr;
		public string Tto;
		public string Dow;

		public KZDWpn(IDataReader reader)
		{
			Wnum = Convert.ToString(reader["Wnum"]);
			Dfr = Convert.ToString(reader["Dfr"]);
			Dto = Convert.ToString(reader["Dto"]);
			Tfr = Convert.ToString(reader["Tfr"]);
			Tto = Convert.ToString(reader["Tto"]);
			Dow = Convert.ToString(reader["Dow"]);
		}

		public static List<KZDWpn> Load(OleDbConnection conn)
		{
			List<KZDWpn> Wpn = new List<KZDWpn>();
			String sql = "select * from " + TableName;
			using (IDataReader reader = DataLoader.QueryCommand(sql, conn))
			{
				while (reader.Read())
				{
					Wpn.Add(new KZDWpn(reader));
                }
			}
			return Wpn;
		}
	}


	/// <summary>
	/// One row of "calendar_header", pairing a calendar number with its name.
	/// </summary>
	public class KZDWpnDef
	{
		private const string TableName = "calendar_header";

		public string wnum;
		public string name;

		public KZDWpnDef(IDataReader reader)
		{
			wnum = Convert.ToString(reader["wnum"]);
            name = Convert.ToString(reader["name"]);
        }

		public static List<KZDWpnDef> Load(OleDbConnection conn)
		{
			List<KZDWpnDef> WpnDef = new List<KZDWpnDef>();
			String sql = "select * from " + TableName;
			using (IDataReader reader = DataLoader.QueryCommand(sql, conn))
			{
				while (reader.Read())
				{
					WpnDef.Add(new KZDWpnDef(reader));
				}
			}
			return WpnDef;
		}
	}

	#endregion

}
