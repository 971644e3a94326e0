/*
 * Holds application settings as plain string properties with no logic. Every value, including the
 * ports and the EmailEnabled flag, is stored as a string, so any code reading one must parse it
 * itself.
 */
namespace Backend.Helpers
{
    public class AppSettings
    {
        public string Admin { get; set; }
        public string DbmsType { get; set; }
        public string EmailEnabled { get; set; }
        public string SupportEmail { get; set; }
        public string EmailFrom { get; set; }
        public string EmailPassword { get; set; }
        public string Secret { get; set; }
        public string ApdexKey { get; set; }
        public string JmeterServerPort { get; set; }
        public string ProxyPort { get; set; }
        public string DataFileCopy { get; set; }
        public string WhatapProjectCode { get; set; }
        public string AppiumServer { get; set; }
    }
}
