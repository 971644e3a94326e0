/*
 * Holds a named favorite for a tester, with reference and item text and a notification on/off
 * flag.
 */
using System;

namespace Backend.Models
{
	public class Favorite
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Tester { get; set; }
		public string Reference { get; set; }
		public string Item { get; set; }
		public Boolean Notification { get; set; }
	}
}
