/*
 * Holds string settings named Systemdb and Sysmon, plus ten project slots from Myproject through
 * Myproject9. It has no logic, defaults or validation, so an unset slot stays null.
 */
namespace Backend.Helpers
{
    public class ConnectionSettings
    {
        public string Systemdb { get; set; }
        public string Sysmon { get; set; }
        public string Myproject { get; set; }
        public string Myproject1 { get; set; }
        public string Myproject2 { get; set; }
        public string Myproject3 { get; set; }
        public string Myproject4 { get; set; }
        public string Myproject5 { get; set; }
        public string Myproject6 { get; set; }
        public string Myproject7 { get; set; }
        public string Myproject8 { get; set; }
        public string Myproject9 { get; set; }
    }
}
