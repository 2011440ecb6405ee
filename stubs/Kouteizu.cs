// Stand-in for the chart document library (Kouteizu.DataType, Kouteizu.IO, Kouteizu.Network,
// Kouteizu.NetworkCommand), whose documents are opened by a chart program that isn't here. It
// builds the document in memory with only the members that KZDCreator calls, and saves it as
// text: one line to a table row, node, bar, resource bar or link.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Kouteizu.DataType;

namespace Kouteizu.DataType
{
	public class UPString
	{
		private string text;

		public UPString() : this(string.Empty)
		{
		}

		public UPString(string text)
		{
			this.text = text;
		}

		public static explicit operator string(UPString value)
		{
			return value.text;
		}

		public override string ToString()
		{
			return text;
		}
	}
}

namespace Kouteizu.IO
{
	public class StorageIOKzd
	{
		public Encoding Encoding;

		public StorageIOKzd(Encoding encoding)
		{
			Encoding = encoding;
		}
	}
}

namespace Kouteizu.Network
{
	public enum NODESTATUS
	{
		COMPLETE
	}

	public class KZDocument
	{
		public DataSet KZDataSet;
		public List<KzTreeNode> RootNodes;
		public List<Constraint> Constraints;
	}

	public class KzTreeNode
	{
		public UPString S_CODE = new UPString();
		public string S_DES = string.Empty;
		public NODESTATUS S_STATUS;
		public int S_EXPAND_NORM;
		public bool Flag;
		public List<KzTreeNode> Nodes = new List<KzTreeNode>();
		public List<ActivityBar> Bars = new List<ActivityBar>();
	}

	public class ActivityBar
	{
		public int Number;
		public KzTreeNode Node;
		public string S_DES = string.Empty;
		public UPString S_CODE = new UPString();
		public DateTime[] S_ES = new DateTime[2];
		public DateTime[] S_EF = new DateTime[2];
		public int[] S_CSYM = new int[2];
		public int[] S_CCOL = new int[2];
		public int S_DU;
		public string[] S_NOTE = new string[5];
		public List<ResourceBar> ResourceBars = new List<ResourceBar>();
	}

	public class ResourceBar
	{
		public UPString S_CODE;
		public double S_QTY;
	}

	public class Constraint
	{
		public ActivityBar Preceding;
		public ActivityBar Succeeding;
		public int S_TYPEC;
	}
}

namespace Kouteizu.NetworkCommand
{
	using Kouteizu.IO;
	using Kouteizu.Network;

	public class KZCommand
	{
		private const string ResourceMasterTable = "A_RES";

		public KZDocument Document;
		private int barCount;

		public KZCommand(KZDocument document)
		{
			Document = document;
		}

		/// <summary>
		/// A blank document: the tables that a chart is written into, with the one A_ODOC row and
		/// the two A_OBLY1 rows that are edited in place, and two root nodes. The availability dates
		/// are typed, so a cell takes a date or DBNull.
		/// </summary>
		public void InitializeDocument()
		{
			Document.KZDataSet = new DataSet();
			AddTable("A_ODOC", "PROTTL_TITLE", "EDIT_FROM", "EDIT_UNTIL", "PRJ_START").Rows.Add();
			AddTable("A_OVIEW", "VIEWID", "ISDISPLAY");
			DataTable barLayout = AddTable("A_OBLY1", "nBarType", "nTextType1", "nTextType2");
			barLayout.Rows.Add();
			barLayout.Rows.Add();
			AddTable(ResourceMasterTable, "CODE", "NAME", "AGG_FORCE");
			DataTable availability = AddTable("a_av", "S_CODE", "S_DFRA", "S_DTOA", "S_QTYA");
			availability.Columns["S_DFRA"].DataType = typeof(DateTime);
			availability.Columns["S_DTOA"].DataType = typeof(DateTime);
			AddTable("a_wpndef", "wnum", "wdes");
			AddTable("a_wpn", "WNUM", "dateFrom", "dateUntil", "timeFrom", "timeUntil", "szDayOfWeek");
			Document.RootNodes = new List<KzTreeNode> { new KzTreeNode(), new KzTreeNode() };
			Document.Constraints = new List<Constraint>();
			barCount = 0;
		}

		private DataTable AddTable(string name, params string[] columns)
		{
			DataTable table = Document.KZDataSet.Tables.Add(name);
			foreach (string column in columns)
			{
				table.Columns.Add(column, typeof(object));
			}
			return table;
		}

		public KzTreeNode InsertNode(KzTreeNode parent, int index, bool flag)
		{
			KzTreeNode node = new KzTreeNode();
			node.Flag = flag;
			parent.Nodes.Insert(index < 0 ? parent.Nodes.Count : index, node);
			return node;
		}

		public ActivityBar CreateActivityBar(bool flag)
		{
			ActivityBar bar = new ActivityBar();
			bar.Number = ++barCount;
			return bar;
		}

		public void MoveBar(ActivityBar bar, KzTreeNode node)
		{
			if (bar.Node != null)
			{
				bar.Node.Bars.Remove(bar);
			}
			node.Bars.Add(bar);
			bar.Node = node;
		}

		public ResourceBar InsertResourceBar(ActivityBar bar, int index, UPString code)
		{
			ResourceBar resourceBar = new ResourceBar();
			resourceBar.S_CODE = code;
			bar.ResourceBars.Insert(index < 0 ? bar.ResourceBars.Count : index, resourceBar);
			return resourceBar;
		}

		public Constraint CreateConstraint(ActivityBar pre, ActivityBar succ)
		{
			Constraint constraint = new Constraint();
			constraint.Preceding = pre;
			constraint.Succeeding = succ;
			Document.Constraints.Add(constraint);
			return constraint;
		}

		public DataRow InsertNewResourceMaster(UPString code, string name, int index)
		{
			DataTable table = Document.KZDataSet.Tables[ResourceMasterTable];
			DataRow row = table.NewRow();
			row["CODE"] = code;
			row["NAME"] = name;
			table.Rows.InsertAt(row, index < 0 ? table.Rows.Count : index);
			return row;
		}

		/// <summary>
		/// Writes every table row, the node tree (each node named by its path of positions, 1.2 being
		/// the second child of the first root) with its bars and their resource bars, and the links by
		/// their bars' numbers. The four flags change nothing here.
		/// </summary>
		public void SaveDocument2(StorageIOKzd io, string path, bool flag1, bool flag2, bool flag3, bool flag4)
		{
			StringBuilder text = new StringBuilder();
			foreach (DataTable table in Document.KZDataSet.Tables)
			{
				foreach (DataRow row in table.Rows)
				{
					text.AppendLine(table.TableName + " " + string.Join(" | ", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName + "=" + Format(row[column]))));
				}
			}
			for (int i = 0; i < Document.RootNodes.Count; i++)
			{
				SaveNode(text, Document.RootNodes[i], (i + 1).ToString());
			}
			foreach (Constraint constraint in Document.Constraints)
			{
				text.AppendLine("link " + constraint.Preceding.Number + " " + constraint.Succeeding.Number + " S_TYPEC=" + constraint.S_TYPEC);
			}
			File.WriteAllText(path, text.ToString(), io.Encoding);
		}

		private static void SaveNode(StringBuilder text, KzTreeNode node, string position)
		{
			text.AppendLine("node " + position + " S_CODE=" + node.S_CODE + " | S_DES=" + node.S_DES + " | S_STATUS=" + node.S_STATUS
				+ " | S_EXPAND_NORM=" + node.S_EXPAND_NORM + " | flag=" + node.Flag);
			foreach (ActivityBar bar in node.Bars)
			{
				text.AppendLine("bar " + bar.Number + " node=" + position + " S_CODE=" + bar.S_CODE + " | S_DES=" + bar.S_DES
					+ " | S_ES=" + Format(bar.S_ES) + " | S_EF=" + Format(bar.S_EF) + " | S_CSYM=" + Format(bar.S_CSYM)
					+ " | S_CCOL=" + Format(bar.S_CCOL) + " | S_DU=" + bar.S_DU + " | S_NOTE=" + Format(bar.S_NOTE));
				foreach (ResourceBar resourceBar in bar.ResourceBars)
				{
					text.AppendLine("resource bar=" + bar.Number + " S_CODE=" + resourceBar.S_CODE + " | S_QTY=" + Format(resourceBar.S_QTY));
				}
			}
			for (int i = 0; i < node.Nodes.Count; i++)
			{
				SaveNode(text, node.Nodes[i], position + "." + (i + 1));
			}
		}

		private static string Format(object value)
		{
			if (value is DateTime date)
			{
				return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			}
			if (value is Array values)
			{
				return string.Join(",", values.Cast<object>().Select(Format));
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
