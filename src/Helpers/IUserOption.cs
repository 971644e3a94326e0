/*
 * Declares application settings as nine string properties, port numbers and credentials among
 * them, plus InitializeAppSettings and a per-project lookup that returns connection settings as a
 * string.
 */
namespace Backend.Helpers
{
    public interface IUserOption
    {
        public string AdminPasswd { get; set; }
        public string DbmsType { get; set; }
        public string EmailFrom { get; set; }
        public string EmailPassword { get; set; }
        public string EmailEnabled { get; set; }
        public string JmeterServerPort { get; set; }
        public string ProxyPort { get; set; }
        public string DataFileCopy { get; set; }
        public string AppiumServer { get; set; }
        void InitializeAppSettings();
        string GetConnectionSettings(string project);
    }
}
