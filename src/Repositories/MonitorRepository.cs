/*
 * Reads aggregated API monitoring figures from APIRUN_MONITOR: an overall summary for a date
 * range, a summary for one service on one day, a per-service list joined to APIRUN_SERVICE,
 * per-service daily series, and one service's intra-day series in ten-minute buckets. Each method
 * builds MySQL text with inputs passed through EscapeSql, runs it with IMySqldbConnect.Dt, and
 * copies each row's columns into a model. Aggregates are wrapped in IFNULL and ROUND, so a range
 * with no data yields 0 rather than NULL. Ranges filter EXEC_DATE with BETWEEN, while single-day
 * queries match it as a text prefix with LIKE. All but GetSummaryByIdAsyn are explicit
 * IMonitorRepository implementations, callable only through that interface.
 */
using Backend.Helpers;
using Backend.Models.MonitoringDTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Backend.Repositories
{
    public class MonitorRepository : IMonitorRepository
    {
        private readonly ILogger<MonitorRepository> _logger;
        private readonly IMySqldbConnect _dbContext;
        public MonitorRepository(ILogger<MonitorRepository> logger, IMySqldbConnect dbContext)
        {
            _logger = logger;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Doubles each backslash and each single quote so the value can be placed between single
        /// quotes in the statement; a null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Aggregates every monitor row whose EXEC_DATE lies between the two bounds (both ends
        /// included) into one summary. An aggregate query with no GROUP BY yields exactly one row,
        /// so the loop runs once. When nothing matches, IFNULL makes all four values 0.
        /// </summary>
        async Task<MonitoringSummary> IMonitorRepository.GetSummaryAsync(string startDate, string endDate)
        {
            var model = new MonitoringSummary();
            try
            {
                var statement = @$"SELECT ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As avgTime, 
                                          ROUND(IFNULL(MAX(A.RESPONSE_TIME),0),0) As maxTime, 
                                          ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability,
                                          ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex
                                  FROM APIRUN_MONITOR A 
                                  WHERE A.EXEC_DATE BETWEEN '{EscapeSql(startDate)}' AND '{EscapeSql(endDate)}'";
                _logger.LogInformation("GetSummaryAsync Rt statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            model.AvgTime = float.Parse(row["avgTime"].ToString());
                            // DataTable column lookup falls back to a case-insensitive match, so
                            // MaxTime finds the maxTime alias.
                            model.MaxTime = float.Parse(row["MaxTime"].ToString());
                            model.Availability = float.Parse(row["availability"].ToString());
                            model.Apdex = float.Parse(row["apdex"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSummaryAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return model;
        }
        /// <summary>
        /// Summarizes one service over one day: execDate is used as a text prefix, so a value such
        /// as yyyy-MM-dd matches every time on that day. Because the WHERE clause fixes SVCID,
        /// every aggregated row shares the same svcid. If no row matches, the aggregates come back
        /// 0 and svcid is NULL, which ToString turns into an empty SvcId.
        /// </summary>
        public async Task<MonitoringSummary> GetSummaryByIdAsyn(string svcId, string execDate)
        {
            var model = new MonitoringSummary();
            try
            {
                var statement = @$"SELECT A.SVCID As svcid,  ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As avgTime, 
                                     ROUND(IFNULL(MAX(A.RESPONSE_TIME),0),0) As maxTime, 
                                     ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability,
                                     ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex
                                     FROM APIRUN_MONITOR A WHERE A.EXEC_DATE like '{EscapeSql(execDate)}%' 
                                     AND A.SVCID = '{EscapeSql(svcId)}'";
                _logger.LogInformation("GetSummaryByIdAsyn Rt statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            model.SvcId = row["svcid"].ToString();
                            model.AvgTime = float.Parse(row["avgTime"].ToString());
                            model.MaxTime = float.Parse(row["maxTime"].ToString());
                            model.Availability = float.Parse(row["availability"].ToString());
                            model.Apdex = float.Parse(row["apdex"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSummaryByIdAsyn Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return model;
        }
        /// <summary>
        /// Returns one entry per distinct service (type, biztype, bizdetail, svcid, svcname) with
        /// averages over the range. The inner join on SERVICE_ID drops monitor rows that have no
        /// APIRUN_SERVICE match. Values are kept as the strings the database returns.
        /// </summary>
        async Task<List<MonitoringList>> IMonitorRepository.GetListAsync(string startDate, string endDate)
        {
            var modelList = new List<MonitoringList>();
            try
            {
                var statement = @$"SELECT 
                                     B.type As type,
                                     B.biztype As biztype,
                                     B.bizdetail As bizdetail,
                                     B.svcid As svcid,
                                     B.svcname As svcname,
                                     ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, 
                                     ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability,
                                     ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex
                                   FROM APIRUN_MONITOR A
                                   INNER JOIN APIRUN_SERVICE B ON A.SERVICE_ID = B.SERVICE_ID
                                   WHERE A.EXEC_DATE BETWEEN '{EscapeSql(startDate)}' AND '{EscapeSql(endDate)}' 
                                   GROUP BY B.type, B.biztype, B.bizdetail, B.svcid, B.svcname";
                _logger.LogInformation("GetListAsync Rt statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new MonitoringList();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.BizDetail = row["bizdetail"].ToString();
                            model.SvcId = row["svcid"].ToString();
                            model.SvcName = row["svcname"].ToString();
                            model.ResponseTime = row["responseTime"].ToString();
                            model.Availability = row["availability"].ToString();
                            model.Apdex = row["apdex"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return modelList;
        }
        /// <summary>
        /// Builds a daily series for every service in the range, ordered by service and then by
        /// day. Rows are grouped on the first ten characters of EXEC_DATE, which is the day part of
        /// a yyyy-MM-dd value.
        /// </summary>
        async Task<List<MonitoringDetails>> IMonitorRepository.GetDetailsAsync(string startDate, string endDate)
        {
            var modelList = new List<MonitoringDetails>();
            try
            {
                // SUBSTR(EXEC_DATE,6,5) takes characters 6 to 10, which for text laid out as
                // yyyy-MM-dd... is the MM-dd label shown for each day.
                var statement = @$"SELECT 
                                     A.SVCID As svcid,
                                     SUBSTR(A.EXEC_DATE,6,5) As execdate,
                                     ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, 
                                     ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability,
                                     ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex
                                     FROM APIRUN_MONITOR A 
                                     WHERE A.EXEC_DATE BETWEEN '{EscapeSql(startDate)}' AND '{EscapeSql(endDate)}'
                                     GROUP BY A.SVCID, LEFT(EXEC_DATE,10)
                                     ORDER BY A.SVCID, LEFT(EXEC_DATE,10) ASC";
                _logger.LogInformation("GetDetailsAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new MonitoringDetails();
                            model.SvcId = row["svcid"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.ResponseTime = row["responseTime"].ToString();
                            model.Availability = row["availability"].ToString();
                            model.Apdex = row["apdex"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDetailsAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return modelList;
        }
        /// <summary>
        /// Same daily series as GetDetailsAsync but for one service only; grouping is only by day
        /// because SVCID is fixed by the WHERE clause.
        /// </summary>
        async Task<List<MonitoringDetails>> IMonitorRepository.GetDetailByIdAsync(string svcId, string startDate, string endDate)
        {
            var modelList = new List<MonitoringDetails>();
            try
            {
                var statement = @$"SELECT A.SVCID As svcid, 
                                    SUBSTR(A.EXEC_DATE,6,5) As execdate,
                                    ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, 
                                    ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability,
                                    ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex
                                     FROM APIRUN_MONITOR A 
                                     WHERE A.EXEC_DATE BETWEEN '{EscapeSql(startDate)}' AND '{EscapeSql(endDate)}' 
                                     AND A.SVCID = '{EscapeSql(svcId)}'
                                     GROUP BY LEFT(A.EXEC_DATE,10)
                                    ORDER BY LEFT(A.EXEC_DATE,10) ASC";
                _logger.LogInformation("RetrieveMonitoringListAsync Rt statement : " + statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new MonitoringDetails();
                            model.SvcId = row["svcid"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.ResponseTime = row["responseTime"].ToString();
                            model.Availability = row["availability"].ToString();
                            model.Apdex = row["apdex"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveMonitoringListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Builds an intra-day series for one service: rows are picked by the EXEC_DATE day prefix,
        /// but grouped and labelled by CREATED_DATE. Only ExecDate, ResponseTime and Availability
        /// are filled in each model.
        /// </summary>
        async Task<List<MonitoringDetails>> IMonitorRepository.GetDayDetailByIdAsync(string svcId, string execDate)
        {
            var modelList = new List<MonitoringDetails>();
            try
            {
                // For CREATED_DATE text laid out as yyyy-MM-dd HH:mm:ss, characters 12 to 15 are
                // HH:m, and appending 0 gives the start of a ten-minute bucket, e.g. a time of
                // 14:37:05 is labelled 14:30.
                var statement = @$"SELECT CONCAT(SUBSTR(A.CREATED_DATE,12,4),'0') As execdate,
                                            ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, 
                                            ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability,
                                            ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex
                                     FROM APIRUN_MONITOR A 
                                     WHERE A.EXEC_DATE like '{EscapeSql(execDate)}%'
                                     AND A.SVCID = '{EscapeSql(svcId)}'
                                     GROUP BY LEFT(A.CREATED_DATE,14)
                                    ORDER BY LEFT(A.CREATED_DATE,14) ASC";
                _logger.LogInformation("GetDayDetailByIdAsync Rt statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new MonitoringDetails();
                            model.ExecDate = row["execdate"].ToString();
                            model.ResponseTime = row["responseTime"].ToString();
                            model.Availability = row["availability"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDayDetailByIdAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return modelList;
        }
        /// <summary>
        /// Lists each distinct service id with at least one monitor row whose EXEC_DATE starts with
        /// execDate; the statement has no ORDER BY, so the order is whatever the database returns.
        /// </summary>
        async Task<List<string>> IMonitorRepository.GetAPIListAsync(string execDate)
        {
            var modelList = new List<string>();
            try
            {
                var statement = @$"SELECT DISTINCT A.SVCID As svcid 
                                     FROM APIRUN_MONITOR A 
                                     WHERE A.EXEC_DATE like '{EscapeSql(execDate)}%'";
                _logger.LogInformation("GetAPIListAsync Rt statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            modelList.Add(row["svcid"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAPIListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return modelList;
        }
    }
}
