/*
 * Tool and monitoring configuration held as strings. It covers the test tool's name, path and OS,
 * the InfluxDb URL and token, the Grafana URL, a monitoring choice, and the Whatap URL, token and
 * project code.
 */
namespace Backend.Models.SystemDTO
{
    public class ToolSetting
    {
        //Test Tool 설정
        public string TestTool { get; set; }
        public string InfluxDbUrl { get; set; }
        public string InfluxDbToken { get; set; }
        public string TestToolPath { get; set; }
        public string TestToolOs { get; set; }
        //monitoring 설정
        public string GrafanaUrl { get; set; }
        public string Monitoring { get; set; }
        public string WhatapUrl { get; set; }
        public string WhatapToken { get; set; }
        public string WhatapProjectCode { get; set; }
    }
}
