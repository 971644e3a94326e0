namespace Backend.Helpers
{
    /// <summary>
    /// AppSettings values and per-project connection strings read from the configuration.
    /// </summary>
    public class UserOption : IUserOption
    {
        private readonly IConfiguration _configuration;

        public UserOption(IConfiguration configuration)
        {
            _configuration = configuration;
            InitializeAppSettings();
        }

        public string AdminPasswd { get; set; }
        public string DbmsType { get; set; }
        public string EmailFrom { get; set; }
        public string EmailPassword { get; set; }
        public string EmailEnabled { get; set; }
        public string JmeterServerPort { get; set; }
        public string ProxyPort { get; set; }
        public string DataFileCopy { get; set; }
        public string AppiumServer { get; set; }

        public void InitializeAppSettings()
        {
            IConfigurationSection appSettings = _configuration.GetSection("AppSettings");
            AdminPasswd = appSettings["Admin"];
            DbmsType = appSettings["DbmsType"];
            EmailFrom = appSettings["EmailFrom"];
            EmailPassword = appSettings["EmailPassword"];
            EmailEnabled = appSettings["EmailEnabled"];
            JmeterServerPort = appSettings["JmeterServerPort"];
            ProxyPort = appSettings["ProxyPort"];
            DataFileCopy = appSettings["DataFileCopy"];
            AppiumServer = appSettings["AppiumServer"];
        }

        /// <summary>
        /// "systemdb" and "sysmon" return their own connection strings; any other project gets the
        /// systemdb connection string (which ends with ';') followed by "database=project".
        /// </summary>
        public string GetConnectionSettings(string project)
        {
            if (project == "systemdb" || project == "sysmon")
            {
                return _configuration.GetConnectionString(project);
            }
            return _configuration.GetConnectionString("systemdb") + "database=" + project;
        }
    }
}
