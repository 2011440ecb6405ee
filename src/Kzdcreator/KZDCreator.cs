/*
 * Builds a KZD schedule document and saves it to a file, through a KZCommand bound to one
 * KZDocument. Three entry points fill the document in the same order: document settings, a group
 * node, resource master rows with availability, activity bars, their resource bars, and finally
 * the constraints. Two of them take the analyzed or scheduled results of a KamuiScheduler, and the
 * third, CreateKZD, copies tables read by DataLoader. Constraints come last because each end is
 * looked up in a dictionary filled while the bars are created. Repeated calls on one instance keep
 * adding to the same document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Kouteizu.IO;
using Kouteizu.Network;
using Kouteizu.NetworkCommand;
using DataType = Kouteizu.DataType;

namespace ZalriTra.Kamui.Kouteizu.Kzdcreator
{
	public class KZDCreator
	{
		#region consts 
		/// <summary>
		/// Center symbol and color indexes written into bar slot 0. The scheduled pair is used for
		/// scheduled bars, and the analyzed symbol is also used by CreateKZD.
		/// </summary>
		private const int ANLYZED_ACTIVITY_CENTER_SIMBOL = 7;
		private const int ANLYZED_ACTIVITY_CENTER_COLOR = 3;
		private const int SCHEDULED_ACTIVITY_CENTER_SIMBOL = 8;
		private const int SCHEDULED_ACTIVITY_CENTER_COLOR =7;
		#endregion

		/// <summary>
		/// Set once in the constructor and shared by every method, so everything written goes into
		/// this one document.
		/// </summary>
		protected KZDocument Document { get; set; }
		protected KZCommand Command { get; set; }

		public KZDCreator()
		{
			Document = new KZDocument();
			Command = new KZCommand(Document);
			Command.InitializeDocument();

		}

		/// <summary>
		/// CreateResource runs before any requirement, so the resource codes that resource bars
		/// refer to already exist in the master.
		/// </summary>
		public void CreateAnalyzedKZD(KamuiScheduler scheduler, string kzdPath, Encoding encoding)
		{
			//create DOCUMENT part  
			this.CreateProjectDoc(scheduler, false);
			//create NETWORK part 
			KzTreeNode analyzedNode = this.CreateBasicGroupNode("Analyzed", "アナライズ結果");
			this.CreateResource(scheduler);

			// Maps each base Activity to its bar so that CreateConstraint can find both ends of a
			// link.
			Dictionary<Activity, ActivityBar> activityDic = new Dictionary<Activity, ActivityBar>();
			foreach (AnalyzedActivity analyzedActivity in scheduler.AnalyzedActivities)
			{
				ActivityBar actBar = this.CreateActivity(analyzedActivity);
				activityDic[analyzedActivity.BaseActivity] = actBar;
				//親に追加
				Command.MoveBar(actBar, analyzedNode);
				this.CreateRequirement(analyzedActivity.BaseActivity, actBar);
			}
			// This loop runs only after every bar exists. A constraint whose activity is not in
			// the dictionary makes the indexer throw.
			foreach (AnalyzedConstraint analyzedCnst in scheduler.AnalyzedConstraints)
			{
				this.CreateConstraint(analyzedCnst, activityDic);
			}

			//save 
			Command.SaveDocument2(new StorageIOKzd(encoding), kzdPath, false, false, false, false);
		}

		public void CreateScheduledKZD(KamuiScheduler scheduler, string kzdPath, Encoding encoding)
		{
			//create  DOCUMENT part  
			this.CreateProjectDoc(scheduler, true);
			//create  NETWORK part 
			KzTreeNode scheduledNode = this.CreateBasicGroupNode("Scheduled", "スケジューリング結果");
			this.CreateResource(scheduler);

			Dictionary<Activity, ActivityBar> activityDic = new Dictionary<Activity, ActivityBar>();
			foreach (ScheduledActivity scheduleActivity in scheduler.ScheduledActivities)
			{

				// A NotResolved activity gets no bar, but its key is still stored with a null
				// value. CreateConstraint then finds the key and skips the link, instead of
				// throwing KeyNotFoundException.
				if (scheduleActivity.Status != ScheduleStatus.NotResolved)
				{
					//非分析済かつ未解決でなければ、バーを作成

					//活動      
					ActivityBar actBar = this.CreateActivity(scheduleActivity);
					activityDic[scheduleActivity.BaseActivity.BaseActivity] = actBar;
					//テーブルに追加
					Command.MoveBar(actBar, scheduledNode);

					//要求資源
					this.CreateRequirement(scheduleActivity.BaseActivity.BaseActivity, actBar);
				}
				else
				{
					//非分析済前提活動から配置できない場合は、バーを作らない
					activityDic[scheduleActivity.BaseActivity.BaseActivity] = null;
				}
			}
			// Every ScheduledConstraint is passed on; the null check inside CreateConstraint
			// leaves out links to activities that got no bar.
			foreach (ScheduledConstraint scheduleCnst in scheduler.ScheduledConstraints)
			{
				//制約に対応する活動が作られている場合のみ 
				this.CreateConstraint(scheduleCnst.BaseConstraint, activityDic);
			}

			//save
			Command.SaveDocument2(new StorageIOKzd(encoding), kzdPath, false, false, false, false);
		}

		/// <summary>
		/// Writes the document header, makes sure the ABODY view is shown, and sets the bar and
		/// text display types of the first two A_OBLY1 rows.
		/// </summary>
		private void CreateProjectDoc(KamuiScheduler scheduler, bool scheduled)
		{
			DateTime start = scheduler.Start;
			DateTime finish = scheduler.Finish;

			//--------------Doc part 
			DataTable oDocTable = Command.Document.KZDataSet.Tables["A_ODOC"];
			// A_ODOC must already hold at least one row, and A_OBLY1 below needs at least two.
			DataRow oDoc = oDocTable.Rows[0];

			// The title is start and finish in the culture's full date/time pattern ("F"), joined
			// by a tilde.
			oDoc["PROTTL_TITLE"] = new DataType.UPString(start.ToString("F") + "~" + finish.ToString("F"));
			oDoc["EDIT_FROM"] = start;
			oDoc["EDIT_UNTIL"] = finish;
			oDoc["PRJ_START"] = start;


			DataTable oViews = Command.Document.KZDataSet.Tables["A_OVIEW"];
			bool bodyExist = false;
			// The ABODY view row is reused if it exists, otherwise it is added, so the view is
			// never listed twice.
			foreach (DataRow view in oViews.Rows)
			{
				DataType.UPString viewID = (DataType.UPString)view["VIEWID"];
				if ((string)viewID == "ABODY")
				{
					view["ISDISPLAY"] = 1;
					bodyExist = true;
					break;
				}
			}
			if (!bodyExist)
			{
				DataRow bodyDoc = oViews.NewRow();
				bodyDoc["VIEWID"] = new DataType.UPString("ABODY");
				bodyDoc["ISDISPLAY"] = 1;
				oViews.Rows.Add(bodyDoc);
			}


			DataTable barManageTable = Command.Document.KZDataSet.Tables["A_OBLY1"];
			if (scheduled)
			{
				//メインは通常表示        
				DataRow mainRow = barManageTable.Rows[0];
				mainRow["nBarType"] = 0;
				mainRow["nTextType1"] = 1;

				//活動テーブルは過負荷回避のみ
				DataRow subRow = barManageTable.Rows[1];
				subRow["nBarType"] = 1;
				subRow["nTextType1"] = 17;
			}
			else
			{
				//メインは過負荷回避のみ     
				DataRow mainRow = barManageTable.Rows[0];
				mainRow["nBarType"] = 2;
				mainRow["nTextType1"] = 20;

				//活動テーブルは早い開始時刻・遅い開始時刻のみ
				DataRow subRow = barManageTable.Rows[1];
				subRow["nBarType"] = 1;
				subRow["nTextType1"] = 21;
				subRow["nTextType2"] = 17;
			}
		}

		private KzTreeNode CreateBasicGroupNode(string code, string des)
		{
			// Inserts a group under RootNodes[1], then returns a child node created inside it.
			// Callers place their bars under that child, not under the group itself.
			KzTreeNode basicGroupNode = Command.InsertNode(Document.RootNodes[1], -1, true);
			basicGroupNode.S_CODE = new DataType.UPString(code);
			basicGroupNode.S_DES = des;
			basicGroupNode.S_STATUS = NODESTATUS.COMPLETE;

			//ガントチャートを開いたときに広がっているコード全体用のノード                  
			basicGroupNode.S_EXPAND_NORM = 1;
			return Command.InsertNode(basicGroupNode, -1, false);
		}

		/// <summary>
		/// Adds one resource bar per requirement. A null or empty list adds nothing.
		/// </summary>
		private void CreateRequirement(Activity activity, ActivityBar activityBar)
		{
			if (activity.Requirements == null || activity.Requirements.Count == 0)
			{
				return;
			}
			foreach (Requirement req in activity.Requirements)
			{
				// The resource code must match a master row written by CreateResource, so both are
				// built with the same formula.
				ResourceBar resBar = Command.InsertResourceBar(activityBar, -1, new DataType.UPString(this.CreateResourceCode(req.Resource)));
				resBar.S_QTY = (double)req.Qty;
			}
		}

		/// <summary>
		/// The result is ResType, Cost and GetHashCode joined by slashes. This must stay identical
		/// to the code built in CreateResource.
		/// </summary>
		private string CreateResourceCode(Resource resource)
		{
			return resource.ResType + "/" + resource.Cost + "/" + resource.GetHashCode();
		}

		/// <summary>
		/// Slot 0 of the bar holds the early dates and slot 1 the late dates. Each .Value throws if
		/// that date is null.
		/// </summary>
		private ActivityBar CreateActivity(AnalyzedActivity aa)
		{
			ActivityBar actBar = Command.CreateActivityBar(false);
			actBar.S_DES = string.Empty;
			actBar.S_CODE = new DataType.UPString();
			actBar.S_ES[0] = aa.EarlyStart.Value;
			actBar.S_EF[0] = aa.EarlyFinish.Value;
			actBar.S_ES[1] = aa.LateStart.Value;
			actBar.S_EF[1] = aa.LateFinish.Value;
			actBar.S_CSYM[0] = ANLYZED_ACTIVITY_CENTER_SIMBOL;
			actBar.S_CCOL[0] = ANLYZED_ACTIVITY_CENTER_COLOR;
			actBar.S_CSYM[1] = 1;
			actBar.S_CCOL[1] = 13;
			// Truncated to whole minutes, so a duration of 90.5 minutes gives 90.
			actBar.S_DU = (int)aa.BaseActivity.Duration.TotalMinutes;
			actBar.S_NOTE[0] = "総余裕期間：" + aa.TotalFloat.TotalMinutes + " 分";
			actBar.S_NOTE[3] = "LateStart~LateFinish";
			actBar.S_NOTE[4] = "EarlyStart~EarlyFinish";
			return actBar;
		}

		private ActivityBar CreateActivity(ScheduledActivity sa)
		{
			ActivityBar actBar = Command.CreateActivityBar(false);
			actBar.S_DES = string.Empty;
			// The bar code shows the activity's schedule order instead of a name.
			actBar.S_CODE = new DataType.UPString("順序: " + Convert.ToString(sa.BaseActivity.ScheduleOrder));

			actBar.S_ES[0] = sa.ScheduledStart.Value;
			actBar.S_EF[0] = sa.ScheduledFinish.Value;
			actBar.S_CSYM[0] = SCHEDULED_ACTIVITY_CENTER_SIMBOL;
			actBar.S_CCOL[0] = SCHEDULED_ACTIVITY_CENTER_COLOR;
			actBar.S_DU = (int)sa.ScheduledDuration.TotalMinutes;
			actBar.S_NOTE[0] = GetStatusString(sa.Status);
			return actBar;
		}

		/// <summary>
		/// A status outside the four cases gets only the prefix text.
		/// </summary>
		private string GetStatusString(ScheduleStatus status)
		{

			string statusStr = "ステータス：";
			switch (status)
			{
				case ScheduleStatus.Scheduled:
					statusStr += "過負荷無しで配置(0)";
					break;
				case ScheduleStatus.OverLoaded:
					statusStr += "過負荷ありで配置(1)";
					break;
				case ScheduleStatus.NotResolved:
					statusStr += "配置失敗(2)";
					break;
				case ScheduleStatus.NotScheduled:
					statusStr += "未配置(9)";
					break;
			}
			return statusStr;
		}

		/// <summary>
		/// Both activities must be keys in the dictionary. A key whose value is null means that
		/// activity has no bar, and then no link is made.
		/// </summary>
		private void CreateConstraint(AnalyzedConstraint constr, Dictionary<Activity, ActivityBar> activityDic)
		{
			Activity preActivity = constr.BaseConstraint.PrecedingActivity;
			ActivityBar preBar = activityDic[preActivity];
			Activity succActivity = constr.BaseConstraint.SucceedingActivity;
			ActivityBar succBar = activityDic[succActivity];
			//先行活動か後続活動が無い場合、作らない
			if (preBar != null && succBar != null)
			{
				global::Kouteizu.Network.Constraint cnst = Command.CreateConstraint(preBar, succBar);
				cnst.S_TYPEC = (int)constr.BaseConstraint.ConstraintType;
			}

		}

		/// <summary>
		/// Does nothing when Resources is null. Each master row gets the coded name with the hash
		/// as its code, and ResType/Cost without the hash as its description.
		/// </summary>
		private void CreateResource(KamuiScheduler scheduler)
		{
			if (scheduler.Resources == null)
			{
				return;
			}
			DataTable avaTable = Command.Document.KZDataSet.Tables["a_av"];
			foreach (Resource resource in scheduler.Resources)
			{
				string code = resource.ResType + "/" + resource.Cost + "/" + resource.GetHashCode();
				//Masterに追加
				DataRow row = Command.InsertNewResourceMaster(new DataType.UPString(code),
					resource.ResType + "/" + resource.Cost, -1);

				//必ずOver LOADを配置・・
				row["AGG_FORCE"] = 2;

				//Availabirityに追加
				CreateAva(scheduler, avaTable, resource, row);
			}


		}

		/// <summary>
		/// Turns the per-step quantities into rows, one per run of equal value, stepping from Start
		/// to Finish by TimeUnit. For example, with quantities [2,2,3] at 0h, 1h and 2h, where 2h
		/// is Finish, the value change at 2h writes one row from 0h to 2h with quantity 2.
		/// </summary>
		private static void CreateAva(KamuiScheduler scheduler, DataTable avaTable, Resource resource, DataRow resourceRow)
		{
			decimal val = resource.Workability.Qty[0];
			DateTime start = scheduler.Start;
			DateTime finish = scheduler.Finish;
			// 連続する同一稼働可能量の場合、同一ブロックとする。     

			for (DateTime current = scheduler.Start; current <= scheduler.Finish; current = current.Add(scheduler.TimeUnit))
			{
				int index = resource.Workability.ConvDate2Index(current);

				decimal newVal = resource.Workability.Qty[index];

				// A change seen at index 0 writes nothing. A closing row is written only when the
				// stepping lands exactly on Finish.
				if ((index != 0 && val != newVal) || current == finish)
				{      //終端または値が変わる
					DataRow dataRow = avaTable.NewRow();
					dataRow["S_CODE"] = resourceRow["CODE"]; //S_CODE 
					dataRow["S_DFRA"] = start;//S_DFRA
					dataRow["S_DTOA"] = current; //S_DTOA 
					dataRow["S_QTYA"] = val; //S_QTYA 
					avaTable.Rows.Add(dataRow);

					val = newVal;
					start = current;
				}
			}

		}

		public void CreateKZD(DataAccess.DataLoader loader, string kzdPath, Encoding encoding)
		{
			// Uses one group node with a fixed code and an empty description, and puts every bar
			// under its child node.
			KzTreeNode analyzedNode = this.Command.InsertNode(this.Document.RootNodes[1], -1, true);
			analyzedNode.S_CODE = new DataType.UPString("asdf");
			analyzedNode.S_DES = "";
			analyzedNode.S_STATUS = NODESTATUS.COMPLETE;

			KzTreeNode activityNode = this.Command.InsertNode(analyzedNode, -1, false);

			//Master
			foreach (var resource in loader.Resource)
			{
				var row = Command.InsertNewResourceMaster(new DataType.UPString(resource.ResCode),resource.Name, -1);

				//必ずOver LOADを配置・・
				row["AGG_FORCE"] = 2;
			}



			// Bars are keyed by activity code. A repeated code replaces the earlier entry, so
			// later requirements and constraints attach to the last bar with that code.
			Dictionary<string, ActivityBar> activityDic = new Dictionary<string, ActivityBar>();
			foreach (var activity in loader.Activitys)
			{
				ActivityBar actBar = Command.CreateActivityBar(false);
				actBar.S_DES = activity.Des;
				actBar.S_CODE = new DataType.UPString( activity.An);
				// Es and Ef must be set on every activity, because .Value throws on null.
				actBar.S_ES[0] = activity.Es.Value;
				actBar.S_EF[0] = activity.Ef.Value;
				actBar.S_CSYM[0] = ANLYZED_ACTIVITY_CENTER_SIMBOL;
				actBar.S_DU = activity.Du;

				Command.MoveBar(actBar, activityNode);
				activityDic[activity.An] = actBar;
			}



			// The an and res_code of each requirement are used as they are. An unknown activity
			// code makes the indexer throw.
			foreach (var rm in loader.Requirement)
			{
				ResourceBar resBar = Command.InsertResourceBar(activityDic[rm.An], -1, new DataType.UPString(rm.ResCode));
				resBar.S_QTY = rm.Qty;

			}

			foreach (var c in loader.Constraint)
			{
				// Both pan and san must name a loaded activity, or the lookup throws.
				ActivityBar apan = activityDic[c.Pan];
				ActivityBar asan = activityDic[c.San];
				global::Kouteizu.Network.Constraint cnst = Command.CreateConstraint(apan, asan);
				cnst.S_TYPEC = c.Typec;

			}

			#region schedule part 
			// Calendar definitions and calendar rows are copied unchanged from the loader's text
			// fields.
			var tWpnDef = Command.Document.KZDataSet.Tables["a_wpndef"];
			foreach (var wpnDef in loader.WpnDef)
			{
				var row = tWpnDef.NewRow();

				row["wnum"] = wpnDef.wnum;

				//カレンダ名
				row["wdes"] = new DataType.UPString(wpnDef.name);

				tWpnDef.Rows.Add(row);
			}

			//カレンダ一覧
			var Twpn = Command.Document.KZDataSet.Tables["a_wpn"];
			foreach (var wpn in loader.Wpn)
			{
				var row = Twpn.NewRow();
				row["WNUM"] = wpn.Wnum;
				row["dateFrom"] = wpn.Dfr;
				row["dateUntil"] = wpn.Dto;
				row["timeFrom"] = wpn.Tfr;
				row["timeUntil"] = wpn.Tto;
				row["szDayOfWeek"] = wpn.Dow;
				Twpn.Rows.Add(row);
			}


			//  [res_code],[Dfra],[Dtoa],[wpn],[qtya]
			var Tav = Command.Document.KZDataSet.Tables["a_av"];

			// Availability rows are copied as read, a missing date as DBNull. The wpn column is loaded
			// but not written.
			foreach (var availability in loader.Availabirity)
			{
				var row = Tav.NewRow();
				row["S_CODE"] = new DataType.UPString( availability.ResCode);
				row["S_DFRA"] =(object)availability.Dfra ?? DBNull.Value;
				row["S_DTOA"] = (object)availability.Dtoa ?? DBNull.Value;
				row["S_QTYA"] = availability.Qtya;
				Tav.Rows.Add(row);
			}
			#endregion

			//save
			Command.SaveDocument2(new StorageIOKzd(encoding), kzdPath, false, false, false, false);
		}

    }

}
