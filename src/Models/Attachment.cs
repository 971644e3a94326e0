/*
 * Holds one attachment's id, creator, file name, size, and created and updated dates, each as a
 * string.
 */
namespace Backend.Models
{
	public class Attachment
	{
		public string Id { get; set; }
		public string CREATOR { get; set; }
		public string FILE_NAME { get; set; }
		public string FILE_SIZE { get; set; }
		public string CREATED_DATE { get; set; }
		public string UPDATED_DATE { get; set; }
	}
}
