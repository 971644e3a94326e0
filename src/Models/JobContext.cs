/*
 * Groups a job's detail, result, calendar text and run time as plain strings.
 */
namespace Backend.Models
{
	public class JobContext
	{
		public string JobDetail { get; set; }
		public string Result { get; set; }
		public string Calender { get; set; }
		public string RunTime { get; set; }
	}
}
