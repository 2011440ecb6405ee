/*
 * Command-line entry point: given a database path and an output path, it loads the database into a
 * DataLoader, has KZDCreator write the chart document from that loader in UTF-8, and then prints
 * how many rows each loaded list holds.
 */
using System;
using System.Text;
using ZalriTra.Kamui.Kouteizu.DataAccess;
using ZalriTra.Kamui.Kouteizu.Kzdcreator;

namespace ZalriTra.Kamui.Kouteizu.Example
{
	/// <summary>
	/// Loads a schedule database and writes its chart document in UTF-8.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- <database file> <kzd file>");
				// Exit code 2 means the argument count was wrong; nothing here catches a failure
				// to load or write.
				return 2;
			}
			DataLoader loader = new DataLoader();
			loader.LoadData(args[0]);
			new KZDCreator().CreateKZD(loader, args[1], Encoding.UTF8);
			Console.WriteLine("wrote " + args[1] + ": " + loader.Activitys.Count + " activities, " + loader.Requirement.Count + " requirements, "
				+ loader.Constraint.Count + " links, " + loader.Resource.Count + " resources, " + loader.WpnDef.Count + " calendars, "
				+ loader.Wpn.Count + " calendar rows, " + loader.Availabirity.Count + " availability rows");
			return 0;
		}
	}
}
