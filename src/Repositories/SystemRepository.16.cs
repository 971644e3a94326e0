/*
 * Gathers APM exception histories from the Whatap monitoring client for projects read from the
 * in-memory cache under "WhatapProjectInfoList". The first method reads active project database
 * names from the system database and derives a connection string for each. For every database
 * whose tool setting selects Whatap, it points the shared client at that setting's URL and queries
 * each cached APM project for the last hour. The second method uses the default tool setting,
 * takes one project code and a caller-supplied range, and applies the same steps. Because the
 * client URL is shared state, it must be set before each round of requests.
 */
using Backend.Helpers;
using Backend.Helpers.Integration;
using Backend.Helpers.Quartz;
using Backend.Models;
using Backend.Models.Common;
using Backend.Models.SystemDTO;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Backend.Repositories
{
    public partial class SystemRepository : ISystemRepository
    {
        /// <summary>
        /// Blocks synchronously on every async call. If anything throws, it logs the error and
        /// returns the entries added before the failure.
        /// </summary>
        public List<WhatApExceptionHistory> GetRealTimeWhatapExceptionListAll()
        {
            var modelList = new List<WhatApExceptionHistory>();
            // Both bounds are local time and are computed once, so every project shares one
            // window; at 14:30:00 the window runs from 13:30:00 to 14:30:00.
            string startDate = $"{DateTime.Now.AddHours(-1):yyyy-MM-dd HH:mm:ss}";
            string endDate = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";

            try
            {
                var databaseNameList = new List<string>();
                string connectionString = _userOption.GetConnectionSettings("systemdb");
                // The using block disposes the connection even when the project-list query throws.
                using (MySqlDbConnectForQuartz dbConnect = new MySqlDbConnectForQuartz(connectionString))
                {
                    dbConnect.OpenConnectionSync();
                    // Reading .Result waits for the list and wraps any failure in an
                    // AggregateException, whose inner message is what the catch block logs first.
                    databaseNameList = Task.Run(async () => await dbConnect.GetActiveProjectList(string.Empty)).Result;
                    dbConnect.CloseConnectionSync();
                }

                if (databaseNameList.Count > 0)
                {
                    foreach (var dbmasterName in databaseNameList)
                    {
                        var tempString = new System.Text.StringBuilder();
                        tempString.Append(connectionString);
                        // The database name is appended directly to the system connection string,
                        // so each project database is reached with the same server credentials.
                        tempString.Append($"database={dbmasterName}");
                        ToolSetting toolSettingInfo = GetToolSetting(tempString.ToString());
                        if (toolSettingInfo.Monitoring == "Whatap")
                        {
                            this._whatapClient.WhatApUrl = toolSettingInfo.WhatapUrl;
                            // The same cached project list is walked for every Whatap-enabled
                            // database; it is not filtered by database.
                            this._memoryCache.TryGetValue("WhatapProjectInfoList", out ProjectList? projectInfoList);

                            if (projectInfoList.Data.Count > 0)
                            {
                                foreach (var projectInfo in projectInfoList.Data)
                                {
                                    if (projectInfo.ProductType == "APM")
                                    {
                                        var temp = new WhatApExceptionHistory();
                                        var apmExceptionHistoryResult = Task.Run(async () => await this._whatapClient.GetApmExceptionHistory(projectInfo.ApiToken, startDate, endDate, projectInfo.ProjectCode.ToString())).Result;
                                        // A null result still adds an entry carrying only the
                                        // project code and name, so every queried APM project
                                        // appears in the output.
                                        if (apmExceptionHistoryResult != null)
                                        {
                                            temp.total = apmExceptionHistoryResult.total;
                                            temp.records = apmExceptionHistoryResult.records;
                                            temp.retrievedTotal = apmExceptionHistoryResult.retrievedTotal;
                                        }
                                        temp.ProjectCode = projectInfo.ProjectCode.ToString();
                                        temp.ProjectName = projectInfo.ProjectName;
                                        modelList.Add(temp);

                                    }                                  
                                }
                            }                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception's message when there is one, otherwise the message and
                // stack trace.
                this._logger.LogError($"GetRealTimeWhatApServerUsageSummaryAsync Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
            return modelList;
        }

        /// <summary>
        /// Passes the date strings to the client unchanged and returns an empty list when
        /// monitoring is not Whatap or no cached APM project matches.
        /// </summary>
        public async Task<List<WhatApExceptionHistory>> GetWhatApExceptionListAsync(string projectCode, string startDate, string endDate)
        {
            List<WhatApExceptionHistory> modelList = new List<WhatApExceptionHistory>();
            ToolSetting toolSetting = await GetToolSettingAsync();
             
            if (toolSetting.Monitoring == "Whatap")
            {
                 
                 this._whatapClient.WhatApUrl = toolSetting.WhatapUrl;
                this._memoryCache.TryGetValue("WhatapProjectInfoList", out ProjectList projectInfoList);

                if (projectInfoList.Data.Count > 0)
                {
                    foreach (var projectInfo in projectInfoList.Data)
                    {
                        // Codes are compared as strings; each cached APM entry with a matching
                        // code adds its own result.
                        if (projectInfo.ProductType == "APM" && projectInfo.ProjectCode.ToString() == projectCode)
                        {
                            var model = new WhatApExceptionHistory();
                            // The async method still blocks here on .Result, holding a thread
                            // until the history request completes.
                            var result = Task.Run(async () => await this._whatapClient.GetApmExceptionHistory(projectInfo.ApiToken, startDate, endDate, projectInfo.ProjectCode.ToString())).Result;
                            if (result != null)
                            {
                                model.total = result.total;
                                model.records = result.records;
                                model.retrievedTotal = result.retrievedTotal;
                            }
                            model.ProjectCode = projectInfo.ProjectCode.ToString();
                            model.ProjectName = projectInfo.ProjectName;
                            modelList.Add(model);

                        }
                    }
                }
            }
            return modelList;
        }
    }
}
