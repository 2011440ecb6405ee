// Stand-in for the scheduler's result types (ZalriTra.Kamui): the scheduling engine that computes
// them is not part of this code. Only the members that KZDCreator reads, as public fields that
// the caller sets.
using System;
using System.Collections.Generic;

namespace ZalriTra.Kamui
{
	public class KamuiScheduler
	{
		public DateTime Start;
		public DateTime Finish;
		public TimeSpan TimeUnit;
		public List<Resource> Resources;
		public List<AnalyzedActivity> AnalyzedActivities;
		public List<AnalyzedConstraint> AnalyzedConstraints;
		public List<ScheduledActivity> ScheduledActivities;
		public List<ScheduledConstraint> ScheduledConstraints;
	}

	public class Activity
	{
		public TimeSpan Duration;
		public List<Requirement> Requirements;
	}

	public class Requirement
	{
		public Resource Resource;
		public decimal Qty;
	}

	public class Resource
	{
		public string ResType;
		public int Cost;
		public Workability Workability;
	}

	/// <summary>
	/// One available quantity for each time slot of TimeUnit, counted from Start.
	/// </summary>
	public class Workability
	{
		public DateTime Start;
		public TimeSpan TimeUnit;
		public List<decimal> Qty;

		public int ConvDate2Index(DateTime date)
		{
			return (int)((date - Start).Ticks / TimeUnit.Ticks);
		}
	}

	/// <summary>
	/// The numbers are the chart's link types, as KZDConstraint.Typec numbers them.
	/// </summary>
	public enum ConstraintType
	{
		FS = 0,
		FF = 1,
		SS = 2,
		SF = 3
	}

	public class Constraint
	{
		public Activity PrecedingActivity;
		public Activity SucceedingActivity;
		public ConstraintType ConstraintType;
	}

	public class AnalyzedActivity
	{
		public Activity BaseActivity;
		public DateTime? EarlyStart;
		public DateTime? EarlyFinish;
		public DateTime? LateStart;
		public DateTime? LateFinish;
		public TimeSpan TotalFloat;
		public int ScheduleOrder;
	}

	public class AnalyzedConstraint
	{
		public Constraint BaseConstraint;
	}

	public enum ScheduleStatus
	{
		Scheduled = 0,
		OverLoaded = 1,
		NotResolved = 2,
		NotScheduled = 9
	}

	public class ScheduledActivity
	{
		public AnalyzedActivity BaseActivity;
		public ScheduleStatus Status;
		public DateTime? ScheduledStart;
		public DateTime? ScheduledFinish;
		public TimeSpan ScheduledDuration;
	}

	public class ScheduledConstraint
	{
		public AnalyzedConstraint BaseConstraint;
	}
}
