/*
 * Stores and reads system-level records through the shared _dbContext: load-generator agents in
 * APIRUN_AGENT, user and team names from APIRUN_USER, per-project license and activation state in
 * SYSMON.APIRUN_PROJECT, and notices in SYSMON.APIRUN_NOTICE. Transactional writes follow one
 * sequence: open the context connection, create a command, bind it to a MySqlTransaction, then
 * commit or roll back, and close the connection in finally. Reads pass SQL text to _dbContext.Dt
 * and copy columns out of the returned DataTable. Project-scoped methods take the project name
 * from HttpContext.Items["projectName"]. The notice and schema methods first set
 * _dbContext.ProjectName to "systemdb", which changes shared context state for later calls.
 */
using MySql.Data.MySqlClient;
using Swashbuckle.AspNetCore.SwaggerGen;
using AutoMapper;
using System.Collections.Generic;
using System;
using Standard.Licensing;
using Microsoft.SemanticKernel.ChatCompletion;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using System.Data;
using OpenAI.Chat;

namespace Backend.Repositories
{
    public partial class SystemRepository : ISystemRepository
    {
        /// <summary>
        /// Registers an agent only if its hostname is not already in APIRUN_AGENT, and returns the
        /// highest AGENT_ID in the table after the insert. A duplicate hostname ends in a
        /// BizException and a rollback.
        /// </summary>
        public async Task<int> AddLoadGeneratorAsync(Models.SubTestDTO.LoadGenerator model)
        {
            // A null model is rejected before any connection or transaction exists, so there is
            // nothing to close or roll back.
            if (model == null)
            {
                throw new ArgumentException("부하 발생기 정보가 없습니다.");
            }

            _logger.LogInformation("AddLoadGeneratorAsync : Started");

            int maxId = 0;

            // The connection must be open before BeginTransaction below, and the command and
            // transaction are both taken from it.
            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction();
            // Attaching myTrans makes the duplicate check, the insert and the MAX read one unit,
            // so a failure at any step is undone by the Rollback in catch.
            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                ////// 부하발생기 HOSTNAME 중복체크
                command.CommandText = "SELECT AGENT_ID FROM APIRUN_AGENT WHERE HOSTNAME = @hostName";
                // This parameter stays in the command's Parameters collection when CommandText
                // changes, so the later insert and its NOT EXISTS subquery reuse the same
                // @hostName value. A null hostname is stored and matched as an empty string.
                command.Parameters.AddWithValue("@hostName", (object)model.HostName ?? string.Empty);

                _logger.LogInformation("AddLoadGeneratorAsync statement : " + command.CommandText);

                // The reader is closed on both paths before the command runs again, because the
                // connection cannot run another statement while a reader is open.
                MySqlDataReader mdr = command.ExecuteReader();
                if (mdr.HasRows)
                {
                    mdr.Close();
                    // This throw is inside the try, so it also goes through the catch below: it is
                    // logged as an error, the transaction is rolled back, and it is rethrown to
                    // the caller.
                    throw new BizException("이미 등록된 부하발생기입니다.");
                }
                // The INSERT...SELECT FROM DUAL WHERE NOT EXISTS below checks the hostname a
                // second time inside the statement. If a matching row exists, zero rows are
                // inserted and no error is raised. STATUS is always set to the fixed literal in
                // the SELECT list.
                mdr.Close();

                ////// 부하발생기 추가
                command.CommandText = "INSERT INTO APIRUN_AGENT  (  `HOSTNAME`,    `IP_ADDR`,    `OS`,    `CPU_NUM`,    `MEMORY_SIZE`,    `STATUS`,    `CREATED_DATE`) " +
                                    "SELECT @hostName, @ipAddr, @os, @cpuNum, @memorySize, '대기중', @createdDate FROM DUAL " +
                                    "WHERE NOT EXISTS  " +
                                    "( SELECT AGENT_ID FROM APIRUN_AGENT  WHERE HOSTNAME = @hostName)";
                // Each null field falls back to an empty string, which MySQL then converts to the
                // target column type.
                command.Parameters.AddWithValue("@ipAddr", (object)model.IpAddr ?? string.Empty);
                command.Parameters.AddWithValue("@os", (object)model.OS ?? string.Empty);
                command.Parameters.AddWithValue("@cpuNum", (object)model.CpuNum ?? string.Empty);
                command.Parameters.AddWithValue("@memorySize", (object)model.MemorySize ?? string.Empty);
                // The timestamp is local server time formatted as text in the pattern yyyy-MM-dd
                // HH:mm:ss, not a DateTime parameter. The other writes in this class use the same
                // pattern.
                command.Parameters.AddWithValue("@createdDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));

                _logger.LogInformation("AddLoadGeneratorAsync statement : " + command.CommandText);

                // The affected-row count is not read, so a zero-row insert from the NOT EXISTS
                // guard still continues to the MAX query.
                await command.ExecuteNonQueryAsync();

                //// 추가된 마지막 행번호 리턴
                command.CommandText = "SELECT MAX(AGENT_ID) As id FROM APIRUN_AGENT";

                _logger.LogInformation("AddLoadGeneratorAsync statement : " + command.CommandText);

                using (MySqlDataReader mdr1 = command.ExecuteReader())
                {
                    while (mdr1.Read())
                    {
                        // The aggregate yields one row, so the loop assigns once. The value goes
                        // through ToString and Convert.ToInt32 rather than a typed getter.
                        maxId = Convert.ToInt32(mdr1["id"].ToString());
                    }
                    mdr1.Close();
                }
                // Commit comes after the id read, so the MAX query sees the insert made inside the
                // same uncommitted transaction.
                myTrans.Commit();

                _logger.LogInformation("AddLoadGeneratorAsync : Ended");


            }
            catch (Exception ex)
            {
                // Because ?? binds looser than +, the inner exception's message is logged alone
                // when there is one. Otherwise the message plus a line break and the stack trace
                // is logged. Every catch in this class uses this pattern.
                _logger.LogError("AddLoadGeneratorAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                // Rollback runs before the rethrow, so the caller never sees a half-applied
                // insert.
                myTrans.Rollback();
                throw;
            }
            finally
            {
                // The connection is closed after either commit or rollback, and before maxId is
                // returned or the exception leaves the method.
                await _dbContext.CloseConnection();
            }

            return maxId;
        }
        /// <summary>
        /// Deletes every agent row whose IP_ADDR equals the given text and returns true whatever
        /// the number of rows removed. It runs without an explicit transaction, through
        /// _dbContext.NonQueryAsync.
        /// </summary>
        public async Task<bool> DeleteLoadGeneratorAsync(string ipAddr)
        {

            _logger.LogInformation("DeleteLoadGeneratoraAsync : Started");

            string statement = string.Empty;

            try
            {
                // The value is placed inside the SQL quotes after MySqlHelper.EscapeString escapes
                // quote and backslash characters. A null ipAddr becomes '' and so matches only
                // rows with an empty IP_ADDR.
                statement = "DELETE FROM APIRUN_AGENT  WHERE IP_ADDR = '" + MySqlHelper.EscapeString(ipAddr ?? string.Empty) + "'";

                await _dbContext.NonQueryAsync(statement);

                _logger.LogInformation("DeleteLoadGeneratoraAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("DeleteLoadGeneratoraAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;

        }

        /// <summary>
        /// Returns the names of users whose USER_GROUP is either the given group or the second
        /// fixed group literal in the IN list. Those fixed-group users are included whatever
        /// groupName is.
        /// </summary>
        public async Task<List<string>> GetUserGroupListAsync(string groupName)
        {
            _logger.LogInformation("GetUserGroupListAsync : Started");

            List<string> userGroupList = new List<string>();

            try
            {
                // CONCAT joins LAST_NAME and FIRST_NAME with no separator, so "A" and "B" give
                // "AB". If either column is NULL, CONCAT yields NULL, and DBNull.ToString() later
                // turns that into an empty entry.
                string statement = "SELECT CONCAT(LAST_NAME,FIRST_NAME) AS FULLNAME " +
                                    " FROM APIRUN_USER " +
                                    " WHERE USER_GROUP IN ('" + MySqlHelper.EscapeString(groupName ?? string.Empty) + "', '관리자')";

                _logger.LogInformation("GetUserGroupListAsync statement :" + statement);

                using (System.Data.DataTable dt = await _dbContext.Dt(statement))
                {
                    // The Count check only skips the loop. An empty result still returns an empty
                    // list, never null.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            userGroupList.Add(row["FULLNAME"].ToString());
                        }
                    }
                }

                _logger.LogInformation("GetUserGroupListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetUserGroupListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return userGroupList;

        }

        /// <summary>
        /// Same shape as GetUserGroupListAsync, but it matches the TEAM column. An IN list with one
        /// value acts as plain equality, so only exact team matches are returned.
        /// </summary>
        public async Task<List<string>> GetTeamMemberListAsync(string team)
        {
            _logger.LogInformation("GetTeamMemberListAsync : Started");

            var teamMemberList = new List<string>();

            try
            {
                // The team text is escaped and quoted. A null team becomes '' and matches rows
                // whose TEAM is an empty string.
                string statement = "SELECT CONCAT(LAST_NAME,FIRST_NAME) AS FULLNAME " +
                                    " FROM APIRUN_USER " +
                                    " WHERE TEAM IN ('" + MySqlHelper.EscapeString(team ?? string.Empty) + "')";

                _logger.LogInformation("GetTeamMemberListAsync statement :" + statement);

                using (System.Data.DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            teamMemberList.Add(row["FULLNAME"].ToString());
                        }
                    }
                }

                _logger.LogInformation("GetTeamMemberListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTeamMemberListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return teamMemberList;

        }

        /// <summary>
        /// Lists each TEAM once among users in the fixed USER_GROUP literal. DISTINCT and GROUP BY
        /// TEAM both collapse duplicates, and a NULL TEAM comes back as an empty string.
        /// </summary>
        public async Task<List<string>> GetResponsibleTeamListAsync()
        {
            _logger.LogInformation("GetResponsibleTeamListAsync : Started");

            var responseTeamList = new List<string>();

            try
            {
                // There is no ORDER BY, so the order of the returned team names is whatever MySQL
                // produces.
                var statement = "SELECT DISTINCT TEAM AS TEAM " +
                                "FROM APIRUN_USER " +
                                " WHERE USER_GROUP = '개발자' " +
                                "GROUP BY TEAM";

                _logger.LogInformation("GetResponsibleTeamListAsync statement :" + statement);

                using (System.Data.DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            responseTeamList.Add(row["TEAM"].ToString());
                        }
                    }
                }

                _logger.LogInformation("GetResponsibleTeamListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetResponsibleTeamListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return responseTeamList;

        }

        /// <summary>
        /// Identical to GetResponsibleTeamListAsync except for the USER_GROUP literal in the WHERE
        /// clause.
        /// </summary>
        public async Task<List<string>> GetTesterTeamListAsync()
        {
            _logger.LogInformation("GetTesterTeamListAsync : Started");

            var testerTeamList = new List<string>();

            try
            {
                var statement = "SELECT DISTINCT TEAM AS TEAM " +
                                "FROM APIRUN_USER " +
                                " WHERE USER_GROUP = '테스터' " +
                                "GROUP BY TEAM";

                _logger.LogInformation("GetTesterTeamListAsync statement :" + statement);

                using (System.Data.DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            testerTeamList.Add(row["TEAM"].ToString());
                        }
                    }
                }

                _logger.LogInformation("GetTesterTeamListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTesterTeamListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return testerTeamList;

        }

        /// <summary>
        /// Lists every distinct TEAM in APIRUN_USER with no group filter. The local list name is
        /// reused from the tester query but holds all teams.
        /// </summary>
        public async Task<List<string>> GetTeamListAsync()
        {
            _logger.LogInformation("GetTeamListAsync : Started");

            var testerTeamList = new List<string>();

            try
            {
                var statement = "SELECT DISTINCT TEAM AS TEAM " +
                                "FROM APIRUN_USER " +
                                " GROUP BY TEAM";

                _logger.LogInformation("GetTeamListAsync statement :" + statement);

                using (System.Data.DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            testerTeamList.Add(row["TEAM"].ToString());
                        }
                    }
                }

                _logger.LogInformation("GetTeamListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTeamListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return testerTeamList;

        }


        /// <summary>
        /// Inserts or overwrites the license row for the current request's project.
        /// GetLicenseInfoAsync reads that row back.
        /// </summary>
        public async Task<bool> RegisterLicenseAsync(Models.CreateLicense model)
        {
            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction();
            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                // When the insert hits an existing key, ON DUPLICATE KEY UPDATE overwrites the
                // license, key, customer, contact and run mode. UPDATED_DATE is set only on the
                // insert path, so an update leaves the stored UPDATED_DATE unchanged.
                var statement = "INSERT INTO SYSMON.APIRUN_PROJECT (PROJECT_NAME, " +
                                "LICENSE_INFO, " +
                                "PUBLIC_KEY, " +
                                "CUSTOMER, " +
                                "CONTACT, " +
                                "RUN_MODE, " +
                                "UPDATED_DATE) " +
                                " VALUES (@projectName " +
                                ",@licenseInfo " +
                                ",@publicKey " +
                                ",@customer " +
                                ",@email " +
                                ",@productType " +
                                ",@updatedDate) " +
                                "ON DUPLICATE KEY UPDATE LICENSE_INFO = @licenseInfo," +
                                                         " PUBLIC_KEY = @publicKey," +
                                                         " CUSTOMER = @customer," +
                                                         " CONTACT = @email," +
                                                         " RUN_MODE = @productType";

                command.CommandText = statement;
                // The project name comes from the current request's HttpContext.Items. A missing
                // entry is stored as an empty PROJECT_NAME.
                command.Parameters.AddWithValue("@projectName", _httpContextAccessor.HttpContext.Items["projectName"]?.ToString() ?? string.Empty);
                // The license text is stored Base64-encoded through Util. GetLicenseInfoAsync
                // applies Util.DecodeMessageFromBase64 before parsing it.
                command.Parameters.AddWithValue("@licenseInfo", Util.EncodeMessageToBase64(model.LicenseInfo));
                command.Parameters.AddWithValue("@publicKey", (object)model.PublicKey ?? string.Empty);
                command.Parameters.AddWithValue("@customer", (object)model.Customer ?? string.Empty);
                command.Parameters.AddWithValue("@email", (object)model.Email ?? string.Empty);
                // ProductType is written to the RUN_MODE column. GetLicenseInfoAsync reads
                // RUN_MODE into RunMode and separately takes ProductType from the license's own
                // features.
                command.Parameters.AddWithValue("@productType", model.ProductType);
                command.Parameters.AddWithValue("@updatedDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));

                _logger.LogInformation("RegisterLicense statement : " + statement);

                await command.ExecuteNonQueryAsync();
                myTrans.Commit();

                _logger.LogInformation("RegisterLicense : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("RegisterLicense Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }

            // true is returned only after a successful commit; any failure rethrows instead.
            return true;
        }
        /// <summary>
        /// Builds the license view for the current project. A missing row or an empty LICENSE_INFO
        /// gives a model with only default values rather than an error.
        /// </summary>
        public async Task<Models.TestManagerLicense> GetLicenseInfoAsync()
        {

            var model = new Models.TestManagerLicense();

            try
            {
                // The project name is escaped and quoted into the SQL text. The table is
                // schema-qualified as SYSMON, so the query does not depend on the context's
                // current database.
                var statement = "SELECT ACTIVE, " +
                                " RUN_MODE, " +
                                " LICENSE_INFO " +
                                "FROM SYSMON.APIRUN_PROJECT" +
                                " WHERE PROJECT_NAME = '" + MySqlHelper.EscapeString(_httpContextAccessor.HttpContext.Items["projectName"]?.ToString() ?? string.Empty) + "'";

                _logger.LogInformation("GetLicenseInfoAsync statement : " + statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // Only the first row is used. The empty-string test also covers a NULL column,
                    // because DBNull.ToString() returns an empty string.
                    if (dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0]["LICENSE_INFO"].ToString()))
                    {
                        // The stored text is Base64-decoded and then parsed by
                        // Standard.Licensing's License.Load. A parse failure surfaces through the
                        // catch and is rethrown.
                        var license = License.Load(Util.DecodeMessageFromBase64(dt.Rows[0]["LICENSE_INFO"].ToString()));
                        model.Active = dt.Rows[0]["ACTIVE"].ToString();
                        model.RunMode = dt.Rows[0]["RUN_MODE"].ToString();
                        // ACTIVE and RUN_MODE come from the table row, while the rest of the
                        // fields come from the parsed license.
                        model.LicenseType = license.Type;
                        // License.Quantity is exposed as text in ConcurrentUser.
                        model.ConcurrentUser = license.Quantity.ToString();
                        model.ExpirationDate = license.Expiration;
                        // Feature values are looked up by the exact keys "Maximum Transactions"
                        // and "Product Type", so a license created with different key names yields
                        // whatever Get returns for an absent key.
                        model.Transaction = license.ProductFeatures.Get("Maximum Transactions");
                        model.ProductType = license.ProductFeatures.Get("Product Type");
                        model.Customer = license.Customer.Name;
                        model.Email = license.Customer.Email;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetLicenseInfoAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            // The model is returned in both cases: filled when a license row was found, default
            // otherwise.
            return model;

        }

        /// <summary>
        /// Sets ACTIVE to the given text and refreshes UPDATED_DATE for the current project inside
        /// a transaction. It returns true even when no row matches.
        /// </summary>
        public async Task<bool> ActivateProjectAsync(string active)
        {
            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction();
            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                // The WHERE clause matches on PROJECT_NAME alone, so every row with that name is
                // updated.
                var statement = "UPDATE SYSMON.APIRUN_PROJECT SET ACTIVE = @active, " +
                                                                "UPDATED_DATE = @updatedDate" +
                                                                " WHERE PROJECT_NAME = @projectName";


                command.CommandText = statement;
                // A null value is written as an empty string rather than SQL NULL.
                command.Parameters.AddWithValue("@active", active ?? string.Empty);
                command.Parameters.AddWithValue("@updatedDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                command.Parameters.AddWithValue("@projectName", _httpContextAccessor.HttpContext.Items["projectName"]?.ToString() ?? string.Empty);

                _logger.LogInformation("ActivateProjectAsync statement : " + statement);

                // As in the other transactional writes, commit follows the statement, and rollback
                // plus rethrow happen on any exception.
                await command.ExecuteNonQueryAsync();
                myTrans.Commit();

                _logger.LogInformation("ActivateProjectAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("ActivateProjectAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }

            return true;
        }
        /// <summary>
        /// Thin wrapper over _dbContext.GetActiveProjectList. "Ended" is logged only on success,
        /// since the catch rethrows.
        /// </summary>
        public async Task<List<string>> GetActiveProjectListAsync(string customer)
        {
            _logger.LogInformation("GetActiveProjectListAsync : Started");

            var projectList = new List<string>();

            try
            {
                // The list created above is replaced by the context's result.
                projectList = await _dbContext.GetActiveProjectList(customer);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetActiveProjectListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation("GetActiveProjectListAsync : Ended");

            return projectList;

        }
        /// <summary>
        /// Thin wrapper over _dbContext.GetCustomerListAsync, with the same logging and rethrow
        /// pattern as GetActiveProjectListAsync.
        /// </summary>
        public async Task<List<string>> GetCustomerListAsync()
        {
            _logger.LogInformation("GetCustomerListAsync : Started");

            var customerList = new List<string>();

            try
            {
                // The result list is whatever the context returns. This method does not check it
                // for null.
                customerList = await _dbContext.GetCustomerListAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCustomerListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation("GetCustomerListAsync : Ended");

            return customerList;
        }
        /// <summary>
        /// Switches the shared context to "systemdb" for the schema query and then sets ProjectName
        /// to an empty string. The earlier value is not restored.
        /// </summary>
        public async Task<List<string>> GetScehemaListAsync()
        {
            // GetSchemaList runs after this assignment, so it uses the "systemdb" setting.
            this._dbContext.ProjectName = "systemdb";

            var result = await _dbContext.GetSchemaList();

            // This line runs only if GetSchemaList returns normally. Any code using _dbContext
            // afterwards sees an empty ProjectName.
            this._dbContext.ProjectName = string.Empty;

            return result;
        }

        /// <summary>
        /// Returns one page of notices. PageSize sets the row count and PageNumber is 1-based, so
        /// page 3 with size 10 gives LIMIT 10 OFFSET 20, which is rows 21 to 30.
        /// </summary>
        public async Task<List<Models.Notice>> GetNoticeAsync(Helpers.Filters.PaginationFilter validFilter)
        {
            _logger.LogInformation("GetNoticeAsync : Started");

            var modelList = new List<Models.Notice>();

            try
            {
                // ProjectName is left as "systemdb" when this method returns.
                _dbContext.ProjectName = "systemdb";

                int limit = validFilter.PageSize;
                // PageNumber must be at least 1; a value of 0 gives a negative OFFSET, which MySQL
                // does not accept.
                int offset = (validFilter.PageNumber - 1) * validFilter.PageSize;

                // The inner query orders by CREATED_DATE descending and cuts CREATED_DATE to its
                // first 10 characters, the date part. The outer query applies LIMIT and OFFSET to
                // that derived table.
                var statement = "SELECT R1.* FROM " +
                                "(SELECT NOTICE_ID, " +
                                "TITLE, " +
                                " MESSAGE, " +
                                " LEFT(CREATED_DATE,10) AS CREATED_DATE " +
                                "FROM SYSMON.APIRUN_NOTICE" +
                                " ORDER BY CREATED_DATE DESC) R1" +
                                " LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();

                _logger.LogInformation("GetNoticeAsync statement : " + statement);

                // Each row becomes a new Notice with every column copied as text. An empty page
                // returns an empty list.
                using (System.Data.DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {

                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            var model = new Models.Notice();

                            model.Id = row["NOTICE_ID"].ToString();
                            model.Title = row["TITLE"].ToString();
                            model.Message = row["MESSAGE"].ToString();
                            // CreatedDate therefore holds only the date text produced by
                            // LEFT(CREATED_DATE,10), with no time part.
                            model.CreatedDate = row["CREATED_DATE"].ToString();

                            modelList.Add(model);

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetNoticeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetNoticeAsync: Failed");
                throw;
            }

            _logger.LogInformation("GetNoticeAsync : Ended");

            return modelList;

        }

        /// <summary>
        /// Returns the total number of notices, which pairs with GetNoticeAsync when working out
        /// page counts.
        /// </summary>
        public async Task<int> GetNoticeCountAsync()
        {
            _logger.LogInformation("GetNoticeCountAsync : Started");

            int count = 0;

            try
            {

                _dbContext.ProjectName = "systemdb";

                // WHERE 1 = 1 matches every row. COUNT always returns one row with a non-null
                // number, so IFNULL never changes the value.
                var statement = "SELECT IFNULL(COUNT(NOTICE_ID),0) As count " +
                                "FROM SYSMON.APIRUN_NOTICE A " +
                                "WHERE 1 = 1";

                _logger.LogInformation("GetNoticeCountAsync statement : " + statement);

                using (System.Data.DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // The count is parsed from its text form. If no row came back, 0 is kept.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }

                _logger.LogInformation("GetNoticeCountAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetNoticeCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;

        }

        /// <summary>
        /// Counts notices whose CREATED_DATE falls on the application server's current local date,
        /// and returns the count as a string. It reads through a separate connection built from
        /// connectionString rather than _dbContext.
        /// </summary>
        public async Task<string> GetTodayNoticeCountAsync(string connectionString)
        {
            _logger.LogInformation("GetTodayNoticeCountAsync : Started");

            string count = "0";

            try
            {
                _dbContext.ProjectName = "systemdb";

                // Both sides are compared as yyyy-MM-dd text, so any time on today's date matches.
                // Today comes from DateTime.Now on the server, not from the database clock.
                var statement = "SELECT IFNULL(COUNT(NOTICE_ID),0) As count " +
                                "FROM SYSMON.APIRUN_NOTICE A " +
                                "WHERE DATE_FORMAT(CREATED_DATE, '%Y-%m-%d') = '" + string.Format("{0:yyyy-MM-dd}", System.DateTime.Now) + "'";

                _logger.LogInformation("GetTodayNoticeCountAsync statement : " + statement);

                // This connection is owned and disposed here. The ProjectName set above changes
                // _dbContext only and does not affect this query.
                using (Helpers.Quartz.MySqlDbConnectForQuartz dc = new Helpers.Quartz.MySqlDbConnectForQuartz(connectionString))
                {
                    using (System.Data.DataTable dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // The count stays a string. It starts as "0" and keeps that value when
                            // no row is returned.
                            count = dt.Rows[0]["count"].ToString();
                        }
                    }
                }

                _logger.LogInformation("GetTodayNoticeCountAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetTodayNoticeCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;

        }

        /// <summary>
        /// Inserts a notice or, when NOTICE_ID already exists, overwrites its title and message.
        /// This runs inside a transaction on the shared context connection.
        /// </summary>
        public async Task<bool> SaveNoticeAsync(Models.Notice notice)
        {
            // ProjectName is set before OpenConnection and remains "systemdb" after the method
            // ends.
            _dbContext.ProjectName = "systemdb";

            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction();
            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                // A new row gets CREATED_DATE. An existing row keeps its CREATED_DATE and gets
                // TITLE, MESSAGE and UPDATED_DATE replaced.
                var statement = "INSERT INTO SYSMON.APIRUN_NOTICE (NOTICE_ID, " +
                                "TITLE, " +
                                "MESSAGE, " +
                                "CREATED_DATE) " +
                                " VALUES (@id " +
                                ",@title " +
                                ",@message " +
                                ",@createdDate) " +
                                "ON DUPLICATE KEY UPDATE TITLE = @title," +
                                                         " MESSAGE = @message," +
                                                         " UPDATED_DATE = @updatedDate";

                command.CommandText = statement;
                // notice.Id is bound with no fallback, unlike title and message, which become
                // empty strings when null.
                command.Parameters.AddWithValue("@id", notice.Id);
                command.Parameters.AddWithValue("@title", notice.Title ?? string.Empty);
                command.Parameters.AddWithValue("@message", notice.Message ?? string.Empty);
                // Both timestamps use the same local server-time format. Only one of them takes
                // effect, depending on whether the row is inserted or updated.
                command.Parameters.AddWithValue("@createdDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now));
                command.Parameters.AddWithValue("@updatedDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now));

                _logger.LogInformation("SaveNoticeAsync statement : " + statement);

                // Commit follows the single upsert. The catch below rolls back and rethrows, and
                // finally always closes the connection.
                await command.ExecuteNonQueryAsync();
                myTrans.Commit();

                _logger.LogInformation("SaveNoticeAsync : Ended");

            }
            catch (Exception ex)
            {

                _logger.LogError("SaveNoticeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                myTrans.Rollback();

                throw;

            }
            finally
            {
                await _dbContext.CloseConnection();
            }

            // true is returned only on the success path; every failure leaves by rethrowing.
            return true;

        }

    }
}
