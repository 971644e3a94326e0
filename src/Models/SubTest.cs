/*
 * Holds one measured sub-test row: transaction name, throughput and response-time figures, pass
 * and fail counts, rates and per-server values, all as strings. Numeric fields start at "0", Cycle
 * at "1" and Status at the 미수행 name, so an unfilled row reads as zero rather than null.
 */
using Backend.Helpers;

namespace Backend.Models
{
	public class SubTest
	{
		public SubTest()
		{
		}
		public string Id { get; set; } = "0";
		public string Cycle { get; set; } = "1";
		public string Status { get; set; } = Util.TestStatus.미수행.ToString();
		public string FunName { get; set; }
		public string TestType { get; set; }
		public string TransactionName { get; set; }
		public string ActualTps { get; set; } = "0";
		public string TpsRate { get; set; } = "0";
		public string ActualRt { get; set; } = "0";
		public string Actual90Pct { get; set; } = "0";
		public string RtRate { get; set; } = "0";
		public string Executed { get; set; } = "0";
		public string Passed { get; set; } = "0";
		public string Failed { get; set; } = "0";
		public string ExecutedRate { get; set; } = "0";
		public string ExecDate { get; set; }
		public string Comment { get; set; }
		/// <summary>
		/// Ten fixed slots, Server1 to Server10, each defaulting to "0"; a row holds at most ten
		/// server values.
		/// </summary>
		public string Server1 { get; set; } = "0";
		public string Server2 { get; set; } = "0";
		public string Server3 { get; set; } = "0";
		public string Server4 { get; set; } = "0";
		public string Server5 { get; set; } = "0";
		public string Server6 { get; set; } = "0";
		public string Server7 { get; set; } = "0";
		public string Server8 { get; set; } = "0";
		public string Server9 { get; set; } = "0";
		public string Server10 { get; set; } = "0";
	}
}
