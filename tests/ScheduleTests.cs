/*
 * Checks DataLoader and KZDCreator end to end. CreateDatabase builds an SQLite file from
 * schema.sql and the given insert rows, Load reads that file back through DataLoader, and Save
 * runs one KZDCreator call against a new path and returns the written document as UTF-8 lines.
 * CreateScheduler builds scheduler results in memory for the analysed and scheduled writers, which
 * need no database. Assertions compare whole saved lines, so any change to field order, separators
 * or date format shows up here. Every database and every chart gets its own temporary folder, so
 * no two tests share a file.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Xunit;
using ZalriTra.Kamui.Kouteizu.DataAccess;
using ZalriTra.Kamui.Kouteizu.Kzdcreator;

namespace ZalriTra.Kamui.Kouteizu.Tests
{
	public class ScheduleTests
	{
		/// <summary>
		/// Base time for every inserted row and every scheduler time; the expected lines below
		/// spell it out as 08:00, so changing it means rewriting those strings.
		/// </summary>
		private static readonly DateTime T0 = new DateTime(2026, 1, 5, 8, 0, 0);

		/// <summary>
		/// Each entry is an SQL statement followed by its values, which CreateDatabase binds in
		/// order as $0, $1 and so on. The calendar and Availabirity inserts name no columns, so
		/// their values must follow the column order in schema.sql. A Du of 480 matches the eight
		/// hours between ES and EF.
		/// </summary>
		private static readonly object[][] Rows =
		{
			new object[] { "insert into activity (AN, Des, Du, ES, EF, Direction, Fixed) values ($0, $1, $2, $3, $4, $5, $6)", "A1", "Dig", 480, T0, T0.AddHours(8), 0, 1 },
			new object[] { "insert into activity (AN, Des, Du, ES, EF, Direction, Fixed) values ($0, $1, $2, $3, $4, $5, $6)", "A2", "Pour", 240, T0.AddDays(1), T0.AddDays(1).AddHours(4), 1, 2 },
			new object[] { "insert into Requirement (an, res_code, qty) values ($0, $1, $2)", "A1", "CR", 2 },
			new object[] { "insert into Requirement (an, res_code, qty) values ($0, $1, $2)", "A2", "CR", 3 },
			new object[] { "insert into resource (res_code, name, cost) values ($0, $1, $2)", "CR", "Crane", 100 },
			new object[] { "insert into Const (pan, san, typec) values ($0, $1, $2)", "A1", "A2", "SS" },
			new object[] { "insert into calendar_header (wnum, name) values ($0, $1)", "1", "Weekdays" },
			new object[] { "insert into calendar values ($0, $1, $2, $3, $4, $5)", "1", "2026/01/01", "2026/12/31", "08:00", "17:00", "1111100" },
			new object[] { "insert into Availabirity values ($0, $1, $2, $3, $4)", "CR", T0, T0.AddDays(30), "1", 1 },
		};

		/// <summary>
		/// A database file in a temporary folder, made from schema.sql, with each row's values put in
		/// as parameters.
		/// </summary>
		private static string CreateDatabase(IEnumerable<object[]> rows)
		{
			// Each call creates a new temporary subfolder, so no two databases share a path.
			string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "schedule.db");
			using (SqliteConnection conn = new SqliteConnection("Data Source=" + path))
			{
				conn.Open();
				// The schema script is read from the DataAccess folder under the test output
				// directory and is run as a single command before any rows go in.
				new SqliteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataAccess", "schema.sql")), conn).ExecuteNonQuery();
				foreach (object[] row in rows)
				{
					SqliteCommand command = new SqliteCommand((string)row[0], conn);
					for (int i = 1; i < row.Length; i++)
					{
						// A null value is passed as DBNull.Value so that the column gets SQL NULL;
						// the null link type in the nulls test depends on this.
						command.Parameters.AddWithValue("$" + (i - 1), row[i] ?? DBNull.Value);
					}
					command.ExecuteNonQuery();
				}
			}
			return path;
		}

		private static DataLoader Load(IEnumerable<object[]> rows)
		{
			DataLoader loader = new DataLoader();
			loader.LoadData(CreateDatabase(rows));
			return loader;
		}

		/// <summary>
		/// The creator writes to a fresh path, and the lines are read back as UTF-8, which matches
		/// the encoding every test passes in.
		/// </summary>
		private static string[] Save(Action<KZDCreator, string> create)
		{
			string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "chart.kzd");
			create(new KZDCreator(), path);
			return File.ReadAllLines(path, Encoding.UTF8);
		}

		/// <summary>
		/// Two activities an hour long, the first needing one crane, linked start to start; the
		/// crane's quantities over the three hourly slots from T0 are 2, 2 and 3.
		/// </summary>
		private static KamuiScheduler CreateScheduler(ScheduleStatus secondStatus)
		{
			// The crane's availability is one slot per hour from T0. For example,
			// ConvDate2Index(T0 + 90 minutes) = 90/60 rounded down = 1, which is the second slot,
			// holding 2.
			Resource crane = new Resource { ResType = "Crane", Cost = 100, Workability = new Workability { Start = T0, TimeUnit = TimeSpan.FromHours(1), Qty = new List<decimal> { 2, 2, 3 } } };
			Activity dig = new Activity { Duration = TimeSpan.FromHours(1), Requirements = new List<Requirement> { new Requirement { Resource = crane, Qty = 1 } } };
			Activity pour = new Activity { Duration = TimeSpan.FromHours(1) };
			// Dig's Late times are one hour after its Early times, and its TotalFloat is one hour;
			// pour leaves TotalFloat at zero.
			AnalyzedActivity analyzedDig = new AnalyzedActivity { BaseActivity = dig, EarlyStart = T0, EarlyFinish = T0.AddHours(1), LateStart = T0.AddHours(1), LateFinish = T0.AddHours(2), TotalFloat = TimeSpan.FromHours(1), ScheduleOrder = 1 };
			AnalyzedActivity analyzedPour = new AnalyzedActivity { BaseActivity = pour, EarlyStart = T0.AddHours(1), EarlyFinish = T0.AddHours(2), LateStart = T0.AddHours(1), LateFinish = T0.AddHours(2), ScheduleOrder = 2 };
			// This is an SS link, which is enum value 2, so all three writer tests expect
			// S_TYPEC=2.
			AnalyzedConstraint link = new AnalyzedConstraint { BaseConstraint = new Constraint { PrecedingActivity = dig, SucceedingActivity = pour, ConstraintType = ConstraintType.SS } };
			return new KamuiScheduler
			{
				Start = T0,
				Finish = T0.AddHours(2),
				TimeUnit = TimeSpan.FromHours(1),
				Resources = new List<Resource> { crane },
				AnalyzedActivities = new List<AnalyzedActivity> { analyzedDig, analyzedPour },
				AnalyzedConstraints = new List<AnalyzedConstraint> { link },
				ScheduledActivities = new List<ScheduledActivity>
				{
					new ScheduledActivity { BaseActivity = analyzedDig, Status = ScheduleStatus.Scheduled, ScheduledStart = T0, ScheduledFinish = T0.AddHours(1), ScheduledDuration = TimeSpan.FromHours(1) },
					new ScheduledActivity { BaseActivity = analyzedPour, Status = secondStatus, ScheduledStart = T0.AddHours(2), ScheduledFinish = T0.AddHours(3), ScheduledDuration = TimeSpan.FromHours(1) },
				},
				ScheduledConstraints = new List<ScheduledConstraint> { new ScheduledConstraint { BaseConstraint = link } },
			};
		}

		[Fact]
		public void LoadDataFillsTheSevenLists()
		{
			DataLoader loader = Load(Rows);

			// Both activities are expected back in insert order, even though the column names in
			// Rows mix upper and lower case (AN, an).
			Assert.Equal(new[] { ("A1", "Dig", 480, T0, T0.AddHours(8)), ("A2", "Pour", 240, T0.AddDays(1), T0.AddDays(1).AddHours(4)) },
				loader.Activitys.Select(a => (a.An, a.Des, a.Du, a.Es.Value, a.Ef.Value)));
			Assert.Equal(new[] { ("A1", "CR", 2), ("A2", "CR", 3) }, loader.Requirement.Select(r => (r.An, r.ResCode, r.Qty)));
			Assert.Equal(("CR", "Crane", 100), (loader.Resource[0].ResCode, loader.Resource[0].Name, loader.Resource[0].Cost));
			Assert.Equal(("A1", "A2", "SS"), (loader.Constraint[0].Pan, loader.Constraint[0].San, loader.Constraint[0].Typec_));
			Assert.Equal(("1", "Weekdays"), (loader.WpnDef[0].wnum, loader.WpnDef[0].name));
			// Single also asserts that there is exactly one calendar row; its values come back as
			// the same text that was inserted.
			KZDWpn wpn = loader.Wpn.Single();
			Assert.Equal(("1", "2026/01/01", "2026/12/31", "08:00", "17:00", "1111100"), (wpn.Wnum, wpn.Dfr, wpn.Dto, wpn.Tfr, wpn.Tto, wpn.Dow));
			KZDAvailabirity ava = loader.Availabirity.Single();
			Assert.Equal(("CR", T0, T0.AddDays(30), "1", 1), (ava.ResCode, ava.Dfra.Value, ava.Dtoa.Value, ava.Wpn, ava.Qtya));
		}

		[Fact]
		public void ExecuteCommandWritesDatesAndNulls()
		{
			string path = CreateDatabase(Rows);
			using (OleDbConnection conn = new OleDbConnection(DataLoader.GetConnectionString(path)))
			{
				conn.Open();
				// Neither statement has a WHERE clause, so every activity gets LS = T0+2h, and
				// ConvertDateTimeToSQL(null) is expected to produce SQL that clears ES; the reload
				// below checks both values on all rows.
				DataLoader.ExecuteCommand("update activity set LS = " + DataLoader.ConvertDateTimeToSQL(T0.AddHours(2)) + ", ES = " + DataLoader.ConvertDateTimeToSQL(null), conn);
			}
			DataLoader loader = new DataLoader();
			loader.LoadData(path);

			Assert.All(loader.Activitys, a => Assert.Equal((T0.AddHours(2), (DateTime?)null), (a.Ls.Value, a.Es)));
		}

		[Fact]
		public void CreateKZDWritesBarsLinksMastersCalendarsAndAvailability()
		{
			// Appends an availability row that gives only a resource and a quantity; the last
			// assertion expects its two date cells to be written empty.
			DataLoader loader = Load(Rows.Append(new object[] { "insert into Availabirity (res_code, qtya) values ($0, $1)", "CR", 4 }));
			string[] kzd = Save((creator, path) => creator.CreateKZD(loader, path, Encoding.UTF8));

			// Both bars sit in node 2.1.1, the first child of the first child of the second root.
			// Only the first slot of S_ES, S_EF, S_CSYM and S_CCOL comes from the database row;
			// the second slot keeps its default, which prints as the minimum date or 0.
			Assert.Contains("bar 1 node=2.1.1 S_CODE=A1 | S_DES=Dig | S_ES=2026-01-05 08:00:00,0001-01-01 00:00:00 | S_EF=2026-01-05 16:00:00,0001-01-01 00:00:00 | S_CSYM=7,0 | S_CCOL=0,0 | S_DU=480 | S_NOTE=,,,,", kzd);
			Assert.Contains("bar 2 node=2.1.1 S_CODE=A2 | S_DES=Pour | S_ES=2026-01-06 08:00:00,0001-01-01 00:00:00 | S_EF=2026-01-06 12:00:00,0001-01-01 00:00:00 | S_CSYM=7,0 | S_CCOL=0,0 | S_DU=240 | S_NOTE=,,,,", kzd);
			Assert.Contains("resource bar=1 S_CODE=CR | S_QTY=2", kzd);
			Assert.Contains("resource bar=2 S_CODE=CR | S_QTY=3", kzd);
			Assert.Contains("link 1 2 S_TYPEC=2", kzd);
			Assert.Contains("A_RES CODE=CR | NAME=Crane | AGG_FORCE=2", kzd);
			Assert.Contains("a_wpndef wnum=1 | wdes=Weekdays", kzd);
			Assert.Contains("a_wpn WNUM=1 | dateFrom=2026/01/01 | dateUntil=2026/12/31 | timeFrom=08:00 | timeUntil=17:00 | szDayOfWeek=1111100", kzd);
			Assert.Contains("a_av S_CODE=CR | S_DFRA=2026-01-05 08:00:00 | S_DTOA=2026-02-04 08:00:00 | S_QTYA=1", kzd);
			Assert.Contains("a_av S_CODE=CR | S_DFRA= | S_DTOA= | S_QTYA=4", kzd);
		}

		[Fact]
		public void CreateAnalyzedKZDWritesEarlyAndLateTimes()
		{
			KamuiScheduler scheduler = CreateScheduler(ScheduleStatus.Scheduled);
			// The expected resource code joins ResType, Cost and the hash code of the resource
			// object, so it must be taken from this very instance; the A_RES NAME drops the hash
			// part.
			string code = "Crane/100/" + scheduler.Resources[0].GetHashCode();
			string[] kzd = Save((creator, path) => creator.CreateAnalyzedKZD(scheduler, path, Encoding.UTF8));

			// Worked example: dig's Early times (08:00 to 09:00) fill the first slot of S_ES and
			// S_EF, and its Late times (09:00 to 10:00) fill the second. The one-hour Duration
			// gives S_DU=60, and TotalFloat gives the 60 in the first note; pour has no float, so
			// its note shows 0.
			Assert.Contains("bar 1 node=2.1.1 S_CODE= | S_DES= | S_ES=2026-01-05 08:00:00,2026-01-05 09:00:00 | S_EF=2026-01-05 09:00:00,2026-01-05 10:00:00 | S_CSYM=7,1 | S_CCOL=3,13 | S_DU=60 | S_NOTE=総余裕期間：60 分,,,LateStart~LateFinish,EarlyStart~EarlyFinish", kzd);
			Assert.Contains("bar 2 node=2.1.1 S_CODE= | S_DES= | S_ES=2026-01-05 09:00:00,2026-01-05 09:00:00 | S_EF=2026-01-05 10:00:00,2026-01-05 10:00:00 | S_CSYM=7,1 | S_CCOL=3,13 | S_DU=60 | S_NOTE=総余裕期間：0 分,,,LateStart~LateFinish,EarlyStart~EarlyFinish", kzd);
			Assert.Contains("resource bar=1 S_CODE=" + code + " | S_QTY=1", kzd);
			Assert.Contains("A_RES CODE=" + code + " | NAME=Crane/100 | AGG_FORCE=2", kzd);
			Assert.Contains("link 1 2 S_TYPEC=2", kzd);
		}

		[Fact]
		public void CreateScheduledKZDWritesScheduledTimesOrderAndStatus()
		{
			KamuiScheduler scheduler = CreateScheduler(ScheduleStatus.OverLoaded);
			string[] kzd = Save((creator, path) => creator.CreateScheduledKZD(scheduler, path, Encoding.UTF8));

			// ScheduleOrder goes into S_CODE, and the scheduled times fill only the first slot.
			// Bar 2 starts at 10:00 because its ScheduledStart is T0+2h. The number in brackets in
			// the note is the ScheduleStatus value: 0 for Scheduled and 1 for OverLoaded.
			Assert.Contains("bar 1 node=2.1.1 S_CODE=順序: 1 | S_DES= | S_ES=2026-01-05 08:00:00,0001-01-01 00:00:00 | S_EF=2026-01-05 09:00:00,0001-01-01 00:00:00 | S_CSYM=8,0 | S_CCOL=7,0 | S_DU=60 | S_NOTE=ステータス：過負荷無しで配置(0),,,,", kzd);
			Assert.Contains("bar 2 node=2.1.1 S_CODE=順序: 2 | S_DES= | S_ES=2026-01-05 10:00:00,0001-01-01 00:00:00 | S_EF=2026-01-05 11:00:00,0001-01-01 00:00:00 | S_CSYM=8,0 | S_CCOL=7,0 | S_DU=60 | S_NOTE=ステータス：過負荷ありで配置(1),,,,", kzd);
			Assert.Contains("link 1 2 S_TYPEC=2", kzd);
		}

		[Fact]
		public void RowsReadNullsAsZeroOrNullAndMapFlagsAndLinkTypes()
		{
			// Keeps the two activities and adds five links from A1 with no successor, whose typec
			// values are FF, SS, SF, FS and null.
			DataLoader loader = Load(Rows.Take(2).Concat(new[] { "FF", "SS", "SF", "FS", null }.Select(typec => new object[] { "insert into Const (pan, typec) values ($0, $1)", "A1", typec })));

			// Fixed 1 is expected to read as true, and Fixed 2 as false.
			Assert.Equal(new[] { true, false }, loader.Activitys.Select(a => a.Fixed));
			Assert.Equal((0, 0, (DateTime?)null), (loader.Activitys[0].Pc, loader.Activitys[0].Wdu, loader.Activitys[0].Ls));
			// Link types follow ConstraintType's numbers (FF 1, SS 2, SF 3); FS and a null typec
			// both give 0.
			Assert.Equal(new[] { 1, 2, 3, 0, 0 }, loader.Constraint.Select(c => c.Typec));
			Assert.Equal(0, loader.Constraint[0].Duc);
			// Loading a path that does not exist must throw SqliteException rather than create an
			// empty database.
			Assert.ThrowsAny<SqliteException>(() => new DataLoader().LoadData(Path.Combine(Path.GetTempPath(), "missing.db")));
		}

		/// <summary>
		/// Each case appends one bad row. A requirement or a link that names the nonexistent
		/// activity A9 is expected to throw KeyNotFoundException, and an activity with no ES is
		/// expected to throw InvalidOperationException.
		/// </summary>
		[Theory]
		[InlineData(typeof(KeyNotFoundException), "insert into Requirement (an, res_code) values ($0, $1)", "A9", "CR")]
		[InlineData(typeof(KeyNotFoundException), "insert into Const (pan, san) values ($0, $1)", "A1", "A9")]
		[InlineData(typeof(InvalidOperationException), "insert into activity (AN, Direction, Fixed) values ($0, $1, $2)", "A3", 0, 0)]
		public void CreateKZDThrowsOnUnknownActivityOrMissingStart(Type expected, params object[] row)
		{
			DataLoader loader = Load(Rows.Append(row));

			// Load runs outside the assertion, so each bad row must load without error and fail
			// only when the chart is written.
			Assert.Throws(expected, () => Save((creator, path) => creator.CreateKZD(loader, path, Encoding.UTF8)));
		}

		[Fact]
		public void CreateScheduledKZDSkipsNotResolvedActivityAndItsLinks()
		{
			KamuiScheduler scheduler = CreateScheduler(ScheduleStatus.NotResolved);
			string[] kzd = Save((creator, path) => creator.CreateScheduledKZD(scheduler, path, Encoding.UTF8));

			// With pour NotResolved, only dig's bar may be written; comparing the first five
			// characters of every bar line means a second bar of any number would fail. The SS
			// link touches the skipped activity, so no link line may remain.
			Assert.Equal(new[] { "bar 1" }, kzd.Where(line => line.StartsWith("bar ")).Select(line => line.Substring(0, 5)));
			Assert.DoesNotContain(kzd, line => line.StartsWith("link "));
		}

		[Fact]
		public void CreateAvaMergesEqualSlotsUpToTheChange()
		{
			KamuiScheduler scheduler = CreateScheduler(ScheduleStatus.Scheduled);
			string[] kzd = Save((creator, path) => creator.CreateAnalyzedKZD(scheduler, path, Encoding.UTF8));

			// Worked example: the crane's slots hold 2, 2 and 3 from 08:00. The two equal slots
			// merge into one row from 08:00 to 10:00 with quantity 2, and the test expects that to
			// be the only a_av row, so the slot holding 3 gets no row.
			Assert.Equal(new[] { "a_av S_CODE=Crane/100/" + scheduler.Resources[0].GetHashCode() + " | S_DFRA=2026-01-05 08:00:00 | S_DTOA=2026-01-05 10:00:00 | S_QTYA=2" },
				kzd.Where(line => line.StartsWith("a_av ")));
		}
	}
}
