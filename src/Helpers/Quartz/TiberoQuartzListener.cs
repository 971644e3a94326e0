/*
 * Declares four mutable data classes whose only members are auto-implemented string properties
 * with no constructors, validation or behavior, so the code that fills or reads them decides all
 * formatting and parsing.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace Backend.Helpers.Quartz;
/// <summary>
/// All eight properties are strings, so values such as PhyRds or AvgTime hold text and must be
/// parsed before any arithmetic.
/// </summary>
public class TiberoDiskIOList
{
	public string TablespaceName { get; set; }
	public string FileName { get; set; }
	public string PhyRds { get; set; }
	public string PhyWrts { get; set; }
	public string PRead { get; set; }
	public string PWrite { get; set; }
	public string TIo { get; set; }
	public string AvgTime { get; set; }
}
/// <summary>
/// None of the four properties is initialized, so each stays null until assigned.
/// </summary>
public class TiberoIndexSchema
{
	public string TableName { get; set; }
	public string IndexName { get; set; }
	public string ColumnName { get; set; }
	public string Comments { get; set; }
}
/// <summary>
/// SampleId, SampleTime and TimeWaited are strings, so sorting them orders by text rather than by
/// number or time.
/// </summary>
public class TiberoActiveSessionHistory
{
	public string SampleId { get; set; }
	public string SampleTime { get; set; }
	public string Sid { get; set; }
	public string SessSerialNo { get; set; }
	public string UserNo { get; set; }
	public string WaitEvent { get; set; }
	public string TimeWaited { get; set; }
	public string SqlId { get; set; }
	public string ModuleName { get; set; }
	public string ActionName { get; set; }
}
/// <summary>
/// BlockingSid and WaitingSid are independent strings, and nothing in the class links them or
/// checks that they differ.
/// </summary>
public class TiberoDbLockWait
{
	public string BlockingUser { get; set; }
	public string WaitingUser { get; set; }
	public string BlockingSid { get; set; }
	public string WaitingSid { get; set; }
	public string LockType { get; set; }
	public string HoldingMode { get; set; }
	public string RequestMode { get; set; }
	public string SqlId { get; set; }
}
