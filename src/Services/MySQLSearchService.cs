/*
 * Stores and queries exception guides in the MySQL table exception_guides through Dapper, and
 * turns its rows into ExceptionGuide objects. Every public method takes a connection from the
 * shared IMySqldbConnect, runs its SQL, and calls CloseConnection in a finally block, so that call
 * runs whether the query succeeds or throws. Failures are logged and swallowed. Reads then return
 * an empty list, empty statistics or null, deletes return false or zero, and a save returns
 * normally. Read paths map each row by hand and pass the prevention_tips column through
 * ParseJsonArray, which reverses the JSON list that SaveExceptionGuideAsync writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Backend.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using Dapper;
using Backend.Models.ExceptionAnalyzerDTO;
using Backend.Helpers.Filters;
using Microsoft.AspNetCore.Mvc;

namespace Backend.Services
{
    public class MySQLSearchService
    {
        private readonly ILogger<MySQLSearchService> _logger;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Connection source shared by every method. A connection obtained from OpenConnection is
        /// only used inside the method that opened it, because that method's finally block calls
        /// CloseConnection.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        public MySQLSearchService(
            IConfiguration configuration,
            ILogger<MySQLSearchService> logger,
            IUserOption userOption,
            IHttpContextAccessor httpContextAccessor,
            IMySqldbConnect dbContext)
        {
            _logger = logger;
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
        }

        public async Task<List<ExceptionGuide>> SearchSimilarExceptionsAsync(string exceptionType, string exceptionMessage,
            string serviceName, int limit = 5)
        {
            try
            {
                // A row qualifies by a full-text match, by containing the type anywhere in
                // exception_type, or just by having the same service name. Ordering then puts
                // same-service rows first, then higher relevance, then newest. MATCH in natural
                // language mode needs a FULLTEXT index over exactly these three columns.
                string sql = @"
                            SELECT *, 
                                MATCH(exception_type, exception_message, root_cause) AGAINST(@searchText IN NATURAL LANGUAGE MODE) as relevance_score
                            FROM exception_guides
                            WHERE 
                                (MATCH(exception_type, exception_message, root_cause) AGAINST(@searchText IN NATURAL LANGUAGE MODE)
                                OR exception_type LIKE @exceptionType
                                OR service_name = @serviceName)
                            ORDER BY 
                                CASE WHEN service_name = @serviceName THEN 0 ELSE 1 END,
                                relevance_score DESC,
                                created_at DESC
                            LIMIT @limit";
                // Type and message are searched together. For example, "NullReferenceException"
                // and "Object reference not set" give "NullReferenceException Object reference not
                // set".
                var searchText = exceptionType + " " + exceptionMessage;
                // Property names of the anonymous object bind to the @ parameters. exceptionType
                // is wrapped in % so that LIKE matches it as a substring, while searchText goes to
                // MATCH unchanged.
                var results = await (await _dbContext.OpenConnection()).QueryAsync(sql, new
                {
                    searchText = searchText,
                    exceptionType = "%" + exceptionType + "%",
                    serviceName = serviceName,
                    limit = limit
                });

                // Columns are read from Dapper's dynamic rows by their database names. The
                // selected relevance_score is not copied, and the result column is not mapped, so
                // ExceptionAnalysisResult stays unset in search results.
                return results.Select(r => new ExceptionGuide
                {
                    Id = r.id,
                    ExceptionType = r.exception_type,
                    ExceptionMessage = r.exception_message,
                    ServiceName = r.service_name,
                    StackTrace = r.stack_trace,
                    RootCause = r.root_cause,
                    Solution = r.solution,
                    PreventionTips = ParseJsonArray(r.prevention_tips),
                    SourceCode = r.source_code,
                    FileName = r.file_name,
                    LineNumber = r.line_number,
                    CreatedAt = r.created_at,
                    UpdatedAt = r.updated_at,
                    ViewCount = r.view_count,
                    HelpfulCount = r.helpful_count
                }).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error searching similar exceptions");
                // Failure yields an empty list rather than null, so callers see the same value as
                // for no matches.
                return new List<ExceptionGuide>();
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        public async Task SaveExceptionGuideAsync(ExceptionGuide guide)
        {
            try
            {
                // updated_at, view_count and helpful_count are not in the column list, so this
                // insert does not supply them.
                string sql = @"
                            INSERT INTO exception_guides 
                            (id, exception_type, exception_message, service_name, stack_trace, 
                             root_cause, solution, prevention_tips, source_code, file_name, line_number, created_at, result)
                            VALUES 
                            (@Id, @ExceptionType, @ExceptionMessage, @ServiceName, @StackTrace,
                             @RootCause, @Solution, @PreventionTips, @SourceCode, @FileName, @LineNumber, @CreatedAt, @Result)";
                // The analysis result is serialized to indented JSON and passed through
                // Util.EncodeMessageToBase64 before it goes into the result column.
                // GetExceptionGuideByIdAsync hands the stored value back as read.
                var jsonString = Util.EncodeMessageToBase64(Newtonsoft.Json.JsonConvert.SerializeObject(guide.ExceptionAnalysisResult, Newtonsoft.Json.Formatting.Indented));
                
                // A null PreventionTips is stored as an empty JSON array, so reading it back
                // through ParseJsonArray gives an empty list rather than null.
                await (await _dbContext.OpenConnection()).ExecuteAsync(sql, new
                {
                    guide.Id,
                    guide.ExceptionType,
                    guide.ExceptionMessage,
                    guide.ServiceName,
                    guide.StackTrace,
                    guide.RootCause,
                    guide.Solution,
                    PreventionTips = Newtonsoft.Json.JsonConvert.SerializeObject(guide.PreventionTips ?? new List<string>(),
                        Newtonsoft.Json.Formatting.Indented),
                    guide.SourceCode,
                    guide.FileName,
                    guide.LineNumber,
                    guide.CreatedAt,
                    Result = jsonString
                });
            }
            catch (Exception ex)
            {
                // Errors are only logged, so an awaiting caller cannot learn that the row was not
                // written.
                _logger.LogError(ex, "Error saving exception guide");
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        public async Task<List<ExceptionGuide>> GetAllExceptionGuidesAsync(PaginationFilter paginationFilter, [FromQuery] SearchCriteria searchCriteria)
        {
            try
            {
                // Each filter adds a fixed SQL fragment and a matching parameter, so caller text
                // enters the query only as parameter values. Both filters are substring matches,
                // and they are combined with AND.
                var whereClauses = new List<string>();
                var parameters = new DynamicParameters();

                if (!string.IsNullOrEmpty(searchCriteria.ExceptionType))
                {
                    whereClauses.Add("exception_type LIKE @exceptionType");
                    parameters.Add("exceptionType", $"%{searchCriteria.ExceptionType}%");
                }

                if (!string.IsNullOrEmpty(searchCriteria.ServiceName))
                {
                    whereClauses.Add("service_name LIKE @serviceName");
                    parameters.Add("serviceName", $"%{searchCriteria.ServiceName}%");
                }

                // With both filters set this gives "WHERE exception_type LIKE @exceptionType AND
                // service_name LIKE @serviceName". With neither set it is empty, and all rows are
                // paged.
                var whereClause = whereClauses.Any() ? "WHERE " + string.Join(" AND ", whereClauses) : "";
                // OrderBy is mapped to fixed column text instead of being inserted, because ORDER
                // BY cannot take a parameter. Any other value, null included, falls back to newest
                // first.
                var orderByClause = searchCriteria.OrderBy switch
                {
                    "exception_type" => "exception_type",
                    "service_name" => "service_name",
                    _ => "created_at DESC"
                };

                // Pages are numbered from 1. For example, PageNumber 3 with PageSize 10 gives
                // offset 20, which returns rows 21 to 30.
                var offset = (paginationFilter.PageNumber - 1) * paginationFilter.PageSize;
                parameters.Add("offset", offset);
                parameters.Add("limit", paginationFilter.PageSize);

                // Only the whitelisted where and order clauses are interpolated; limit and offset
                // stay parameters.
                var sql = $@"
                SELECT * FROM exception_guides
                {whereClause}
                ORDER BY {orderByClause}
                LIMIT @limit OFFSET @offset";
                var results = await (await _dbContext.OpenConnection()).QueryAsync(sql, parameters);

                // This mapping matches the one in SearchSimilarExceptionsAsync and also leaves
                // ExceptionAnalysisResult unset.
                return results.Select(r => new ExceptionGuide
                {
                    Id = r.id,
                    ExceptionType = r.exception_type,
                    ExceptionMessage = r.exception_message,
                    ServiceName = r.service_name,
                    StackTrace = r.stack_trace,
                    RootCause = r.root_cause,
                    Solution = r.solution,
                    PreventionTips = ParseJsonArray(r.prevention_tips),
                    SourceCode = r.source_code,
                    FileName = r.file_name,
                    LineNumber = r.line_number,
                    CreatedAt = r.created_at,
                    UpdatedAt = r.updated_at,
                    ViewCount = r.view_count,
                    HelpfulCount = r.helpful_count
                }).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting exception guides");
                return new List<ExceptionGuide>();
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        public async Task<ExceptionStatistics> GetStatisticsAsync()
        {
            try
            {
                // The three counts and two top-five lists are independent queries over the whole
                // table. Null service names are excluded from both service figures.
                var totalSql = "SELECT COUNT(*) FROM exception_guides";
                var typesSql = "SELECT COUNT(DISTINCT exception_type) FROM exception_guides";
                var servicesSql =
                    "SELECT COUNT(DISTINCT service_name) FROM exception_guides WHERE service_name IS NOT NULL";

                var topExceptionsSql = @"
                SELECT exception_type, COUNT(*) as count 
                FROM exception_guides 
                GROUP BY exception_type 
                ORDER BY count DESC 
                LIMIT 5";

                var topServicesSql = @"
                SELECT service_name, COUNT(*) as count 
                FROM exception_guides 
                WHERE service_name IS NOT NULL
                GROUP BY service_name 
                ORDER BY count DESC 
                LIMIT 5";
                // One connection serves all five queries in sequence. If any of them throws, the
                // values already read are discarded and the catch returns empty statistics.
                var con = await _dbContext.OpenConnection();
                // ExecuteScalarAsync<int> converts the 64-bit COUNT result to int.
                var total = await con.ExecuteScalarAsync<int>(totalSql);
                var types = await con.ExecuteScalarAsync<int>(typesSql);
                var services = await con.ExecuteScalarAsync<int>(servicesSql);

                // Dapper maps the exception_type, service_name and count columns onto properties
                // by name, so renaming these aliases changes what gets filled.
                var topExceptions = await con.QueryAsync<ExceptionTypeCount>(topExceptionsSql);
                var topServices = await con.QueryAsync<ServiceExceptionCount>(topServicesSql);

                return new ExceptionStatistics
                {
                    TotalExceptions = total,
                    UniqueExceptionTypes = types,
                    UniqueServices = services,
                    TopExceptions = topExceptions.ToList(),
                    TopServices = topServices.ToList()
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting statistics");
                // On error, a default ExceptionStatistics is returned, not null.
                return new ExceptionStatistics();
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        public async Task<bool> DeleteExceptionGuideAsync(string id)
        {
            try
            {
                string sql = @"DELETE FROM exception_guides WHERE id = @id";
                var rowsAffected = await (await _dbContext.OpenConnection()).ExecuteAsync(sql, new { id });
                // True only when a row was removed. False covers both an unknown id and an error.
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting exception guide: {id}", id);
                return false;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        public async Task<bool> DeleteExceptionGuidesByTypeAsync(string exceptionType)
        {
            try
            {
                // Exact equality, unlike the substring filter used in GetAllExceptionGuidesAsync.
                var sql = "DELETE FROM exception_guides WHERE exception_type = @exceptionType";
                var connection = await _dbContext.OpenConnection();
                var rowsAffected = await connection.ExecuteAsync(sql, new { exceptionType });

                // The count is logged even when it is zero.
                _logger.LogInformation("Deleted {Count} guides for exception type: {Type}", rowsAffected,
                    exceptionType);
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting guides by type: {Type}", exceptionType);
                return false;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        public async Task<bool> DeleteExceptionGuidesByServiceAsync(string serviceName)
        {
            try
            {
                var sql = "DELETE FROM exception_guides WHERE service_name = @serviceName";
                var connection = await _dbContext.OpenConnection();
                var rowsAffected = await connection.ExecuteAsync(sql, new { serviceName });

                _logger.LogInformation("Deleted {Count} guides for service: {Service}", rowsAffected, serviceName);
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting guides by service: {Service}", serviceName);
                return false;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        public async Task<int> DeleteOldExceptionGuidesAsync(int daysOld)
        {
            try
            {
                // The cutoff is computed from the UTC clock. daysOld 30 removes rows created more
                // than 30 days before now. daysOld 0 removes everything created before now, and a
                // negative value moves the cutoff into the future.
                var cutoffDate = DateTime.UtcNow.AddDays(-daysOld);
                var sql = "DELETE FROM exception_guides WHERE created_at < @cutoffDate";
                var connection = await _dbContext.OpenConnection();
                var rowsAffected = await connection.ExecuteAsync(sql, new { cutoffDate });

                _logger.LogInformation("Deleted {Count} guides older than {Days} days", rowsAffected, daysOld);
                // The number of removed rows is returned. Zero is also the result on error.
                return rowsAffected;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting old guides");
                return 0;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        public async Task<ExceptionGuide> GetExceptionGuideByIdAsync(string id)
        {
            try
            {
                var sql = "SELECT * FROM exception_guides WHERE id = @id";
                // QueryFirstOrDefaultAsync yields null when no row has this id.
                var result = await (await _dbContext.OpenConnection()).QueryFirstOrDefaultAsync(sql, new { id });

                if (result == null) return null;

                // This is the only mapping that fills ExceptionAnalysisResult, and it uses the raw
                // result column.
                return new ExceptionGuide
                {
                    Id = result.id,
                    ExceptionType = result.exception_type,
                    ExceptionMessage = result.exception_message,
                    ServiceName = result.service_name,
                    StackTrace = result.stack_trace,
                    RootCause = result.root_cause,
                    Solution = result.solution,
                    PreventionTips = ParseJsonArray(result.prevention_tips),
                    SourceCode = result.source_code,
                    FileName = result.file_name,
                    LineNumber = result.line_number,
                    CreatedAt = result.created_at,
                    UpdatedAt = result.updated_at,
                    ViewCount = result.view_count,
                    HelpfulCount = result.helpful_count,
                    ExceptionAnalysisResult = result.result
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting guide by id: {Id}", id);
                // Null stands for both a missing guide and a failed query.
                return null;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        /// <summary>
        /// Turns a prevention_tips column back into a list of strings. Any value that is not a
        /// valid JSON string array becomes null, so one bad row does not fail the whole read.
        /// </summary>
        private List<string> ParseJsonArray(string json)
        {
            // An empty or null column gives null, not an empty list.
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(json);
            }
            catch
            {
                // Malformed JSON is treated like a missing value instead of throwing into the
                // caller's row mapping.
                return null;
            }
        }
    }
}
