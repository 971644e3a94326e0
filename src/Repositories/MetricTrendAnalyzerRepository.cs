/*
 * Stores, pages, counts, fetches and removes metric trend records in the APIRUN_METRIC_TREND table
 * by building MySQL text and running it through the injected IMySqldbConnect. AddAsync writes the
 * request and result JSON Base64-encoded, and GetAllAsync and GetByIdAsync decode the RESULT
 * column and deserialize it into MetricTrendResponse. AddAsync first deletes any row with the same
 * UUID, so a save through it replaces the earlier one. GetCountAsync supplies the total that goes
 * with the pages GetAllAsync returns. Each method logs the error and rethrows it, so callers see
 * failures as exceptions rather than as a false or empty result.
 */
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Models.MetricTrendDTO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Backend.Repositories
{
    public class MetricTrendAnalyzerRepository : IMetricTrendAnalyzerRepository
    {
        private readonly ILogger<MetricTrendAnalyzerRepository> _logger;
        private readonly IMySqldbConnect _dbContext;
        public MetricTrendAnalyzerRepository(ILogger<MetricTrendAnalyzerRepository> logger, IHttpContextAccessor httpContextAccessor, IMySqldbConnect dbContext, IWebHostEnvironment webHostEnvironment)
        {
            _logger = logger;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Doubles each backslash and each single quote so the value can be placed between single
        /// quotes in the generated statement, e.g. O'Brien\x becomes O''Brien\\x; a null input
        /// returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Replaces by delete-then-insert: counts rows for the UUID, deletes them if any exist,
        /// then inserts one fresh row. The count, delete and insert are three separate calls, with
        /// no transaction shown around them. Returns true once all three steps complete; any
        /// failure surfaces as a rethrown exception, never as false.
        /// </summary>
        public async Task<bool> AddAsync(string id, string summaryJson, string jsonText)
        {
            _logger.LogInformation("AddAsync : Started");
            try
            {
                string statement = @$"SELECT COUNT(*) AS CNT
                            FROM APIRUN_METRIC_TREND
                            WHERE UUID = '{EscapeSql(id)}'";

                int count = await _dbContext.Count(statement);
                if (count > 0)
                {
                    statement = @$"DELETE FROM APIRUN_METRIC_TREND WHERE UUID = '{EscapeSql(id)}'";
                    _logger.LogInformation("StoreExceptionKnowledgeAsync statement : " + statement);
                    await _dbContext.NonQueryAsync(statement);
                }

                // Both JSON texts are Base64-encoded before they are placed in the statement, and
                // the read methods decode them again. CREATED_DATE is local server time formatted
                // yyyy-MM-dd HH:mm:ss, which GetAllAsync sorts on and parses back.
                statement = @$"INSERT INTO APIRUN_METRIC_TREND (UUID,  REQUEST,  RESULT,  CREATED_DATE) 
                                 VALUES('{EscapeSql(id)}','{Util.EncodeMessageToBase64(summaryJson)}','{Util.EncodeMessageToBase64(jsonText)}','{String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}')";
                _logger.LogInformation("StoreExceptionKnowledgeAsync statement : " + statement);
                await _dbContext.NonQueryAsync(statement);

                _logger.LogInformation("AddAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("AddAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return true;
        }
        /// <summary>
        /// Removes every row with the UUID and returns true even when nothing matched, so the
        /// result does not show whether the id existed; the Ended message is logged only when at
        /// least one row was affected.
        /// </summary>
        public async Task<bool> DeleteAsync(string id)
        {
            _logger.LogInformation("DeleteAsync : Started");
            try
            {
                string statement = @$"DELETE FROM APIRUN_METRIC_TREND WHERE UUID = '{EscapeSql(id)}'";
                _logger.LogInformation("DeleteAsync statement: " + statement);
                int rc = await _dbContext.NonQueryAsync(statement);
                if (rc > 0)
                {
                    _logger.LogInformation("DeleteAsync : Ended");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("DeleteAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return true;
        }
        /// <summary>
        /// Returns one page, newest first, where offset = (PageNumber - 1) * PageSize, e.g.
        /// PageNumber 3 with PageSize 10 gives LIMIT 10 OFFSET 20. If one row's RESULT fails to
        /// decode or deserialize, the exception aborts the whole page rather than skipping that
        /// row.
        /// </summary>
        public async Task<List<MetricTrendList>> GetAllAsync(PaginationFilter filter)
        {
            _logger.LogInformation("GetAllAsync : Started");
            var modelList = new List<MetricTrendList>();
            try
            {
                int limit = filter.PageSize;
                int offset = (filter.PageNumber - 1) * filter.PageSize;
                // The inner select aliases UUID as id and sorts; LIMIT and OFFSET are applied to
                // its rows in the outer select.
                string statement = @$"SELECT R1.* 
                                       FROM(SELECT A.UUID As id,A.result,A.CREATED_DATE FROM APIRUN_METRIC_TREND A 
                                       WHERE 1 = 1 ORDER BY CREATED_DATE DESC) R1 LIMIT {limit} OFFSET {offset}";
                _logger.LogInformation("GetAllAsync statement : " + statement);

                DataTable dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var model = new MetricTrendList();
                        model.Id = row["id"].ToString();
                        string jsonText = Util.DecodeMessageFromBase64(row["RESULT"].ToString());
                        // The date goes through its string form and DateTime.Parse, which reads it
                        // with the current culture.
                        model.CreatedAt = DateTime.Parse(row["CREATED_DATE"].ToString());
                        model.Result = JsonConvert.DeserializeObject<MetricTrendResponse>(jsonText);
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            _logger.LogInformation("GetAllAsync : Ended");
            return modelList;
        }
        /// <summary>
        /// Returns the deserialized RESULT of the first row with the UUID, or null when no row has
        /// that UUID.
        /// </summary>
        public async Task<MetricTrendResponse> GetByIdAsync(string id)
        {
            _logger.LogInformation("GetByIdAsync : Started");

            try
            {
                string statement = @$"SELECT 
                                    REQUEST, 
                                    RESULT 
                                    FROM APIRUN_METRIC_TREND
                                    WHERE UUID = '{EscapeSql(id)}'";

                DataTable dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    string summaryText = Util.DecodeMessageFromBase64(dt.Rows[0]["REQUEST"].ToString());
                    string jsonText = Util.DecodeMessageFromBase64(dt.Rows[0]["RESULT"].ToString());
                    var metricTrend = JsonConvert.DeserializeObject<MetricTrendResponse>(jsonText);
                    return metricTrend;
                }
                _logger.LogInformation("GetByIdAsync statement : {statement}", statement);
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveTestInfo Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            _logger.LogInformation("RetrieveTestInfo : Ended");

            return null;
        }
        /// <summary>
        /// Counts every row in the table for paging alongside GetAllAsync; IFNULL turns a NULL
        /// count into 0, and count stays 0 if no row comes back.
        /// </summary>
        public async Task<int> GetCountAsync()
        {
            _logger.LogInformation("CountAsync : Started");
            var count = 0;
            try
            {
                string statement = @$"SELECT IFNULL(COUNT(*),0) As count 
                                        FROM APIRUN_METRIC_TREND A
                                        WHERE 1 = 1";
                _logger.LogInformation("CountAsync statement : " + statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CountAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return count;
        }

    }
}
