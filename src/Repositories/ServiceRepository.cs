/*
 * Stores and reads service records in the MySQL table APIRUN_SERVICE, together with the test,
 * tuning, REST builder and performance rows kept for each service. Every statement is built as a
 * string, and each caller-supplied value is passed through Esc and wrapped in single quotes.
 * Multi-statement writes open the shared _dbContext connection, run all their steps on one command
 * and one transaction, commit at the end, roll back on any exception and always close the
 * connection. Reads go through _dbContext.Dt or _dbContext.Count instead. Each method logs the
 * exception and rethrows it, and the project-name overloads set ProjectName on the shared context
 * before they touch the database.
 */
using System.Data;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Backend.Helpers;

namespace Backend.Repositories
{
    /// <summary>
    /// Every method here shares the one injected connection helper, so its Connection and
    /// ProjectName state carry from one call to the next.
    /// </summary>
    public class ServiceRepository : IServiceRepository
    {
        private readonly ILogger<ServiceRepository> _logger;
        /// <summary>
        /// This single shared context supplies the connection, the transactions and the query
        /// helpers used by every method below.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;

        public ServiceRepository(ILogger<ServiceRepository> logger, IMySqldbConnect dbContext)
        {
            _logger = logger;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Turns any value into text with Convert.ToString and escapes it for use inside a
        /// single-quoted SQL literal. A null value, or one whose text is null, becomes the empty
        /// string, so a null model field is stored as '' rather than SQL NULL.
        /// </summary>
        private static string Esc(object? value) => MySqlHelper.EscapeString(Convert.ToString(value) ?? "");

        #region IServiceRepository Member
        /// <summary>
        /// Loads one service by SERVICE_ID, and the id is compared as a quoted string literal. When
        /// no row matches, the caller gets a freshly constructed EditService with its default
        /// values rather than null, so callers cannot use null to detect a missing id.
        /// </summary>
        async Task<Models.ServiceDTO.EditService> IServiceRepository.GetByIdAsync(string id)
        {
            Models.ServiceDTO.EditService model = new();
            try
            {
                // The lowercase aliases here are the names the row indexers below read. DataTable
                // column lookup by name is case-insensitive, which is why "scnId" and "svcId"
                // still resolve.
                string statement = "SELECT A.SERVICE_ID As id " +
                ",A.type As type " +
                ",A.biztype As biztype " +
                ",A.bizdetail As bizdetail " +
                ",A.scnid As scnid " +
                ",A.scnname As scnname " +
                ",A.svcid As svcid " +
                ",A.svcname As svcname " +
                ",A.team As team " +
                ",A.developer As developer " +
                ",A.priority As priority " +
                ",A.automation As automation " +
                "FROM APIRUN_SERVICE A " +
                " WHERE A.SERVICE_ID = '" + Esc(id) + "' LIMIT 1";

                _logger.LogInformation("GetByIdAsync statement1 : " + statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // LIMIT 1 means the loop runs at most once. It only copies the columns into
                    // the model.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            model.Id = row["id"].ToString()!;
                            model.Type = row["type"].ToString()!;
                            model.BizType = row["biztype"].ToString()!;
                            model.BizDetail = row["bizdetail"].ToString()!;
                            model.ScnId = row["scnId"].ToString()!;
                            model.ScnName = row["scnname"].ToString()!;
                            model.SvcId = row["svcId"].ToString()!;
                            model.SvcName = row["svcname"].ToString()!;
                            model.Team = row["team"].ToString()!;
                            model.Developer = row["developer"].ToString()!;
                            model.Priority = row["priority"].ToString()!;
                            model.Automation = row["automation"].ToString()!;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // When there is an inner exception, only its message is logged and the stack trace
                // is dropped. Otherwise the outer message and its stack trace are both logged.
                _logger.LogError("GetByIdAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // A bare throw rethrows the exception with its original stack, so the caller sees
                // the real database error.
                throw;
            }
            return model;
        }

        /// <summary>
        /// Creates a service and its dependent rows in one transaction: the service row, a test
        /// row, a tuning row and an initial performance row. It returns the highest SERVICE_ID
        /// after the inserts. If any step fails, all four inserts are rolled back and the exception
        /// propagates.
        /// </summary>
        public async Task<int> AddAsync(Models.Service service)
        {
            _logger.LogInformation("AddAsync : Started");

            int maxId = 0;

            // The connection must be open before CreateCommand and BeginTransaction, both of which
            // use _dbContext.Connection.
            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    // Every statement below reuses this one command, so each of them runs inside
                    // myTrans.
                    command.Transaction = myTrans;

                    try
                    {
                        // CREATED_DATE is the local DateTime.Now formatted as yyyy-MM-dd HH:mm:ss.
                        // Each statement below formats the time again, so the timestamps can
                        // differ slightly between tables.
                        command.CommandText = "INSERT INTO APIRUN_SERVICE(type, biztype, bizdetail, scnid, scnname, priority, automation, team, developer, svcId, svcname, CREATED_DATE) " +
                                                "VALUES('" + Esc(service.Type) + "', '" + Esc(service.BizType) + "', '" + Esc(service.BizDetail) + "', '" + Esc(service.ScnId) + "', '" + Esc(service.ScnName) + "', '" + Esc(service.Priority) + "', " +
                                                "'" + Esc(service.Automation) + "', '" + Esc(service.Team) + "', '" + Esc(service.Developer) + "', " +
                                                "'" + Esc(service.SvcId) + "', '" + Esc(service.SvcName) + "', '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync statement1 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        // The new test row is linked to the service by taking the highest
                        // SERVICE_ID in APIRUN_SERVICE at this moment. For that reason this insert
                        // must follow the service insert. IFNULL would supply 1 only if the table
                        // were empty.
                        command.CommandText = "INSERT INTO APIRUN_SERVICE_TEST (SERVICE_ID, CREATED_DATE ) " +
                                                "VALUES((SELECT IFNULL(MAX(SERVICE_ID),1) FROM APIRUN_SERVICE), '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync  statement2 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        // The tuning row is linked the same way, through the highest
                        // SERVICE_TEST_ID, so it depends on the previous insert having run. The
                        // row starts with the fixed values 'NA', 'NA', 'N', 'N', 'N', 'NA' and the
                        // status 'NEW'.
                        command.CommandText = "INSERT INTO APIRUN_TUNING (SERVICE_TEST_ID, deftype, testtype, tuntype, updatetype, closetype, detailtype, status, CREATED_DATE ) " +
                                                "VALUES((SELECT IFNULL(MAX(SERVICE_TEST_ID),1) FROM APIRUN_SERVICE_TEST)," +
                                                "'NA','NA','N','N','N','NA','NEW', '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync  statement3 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        // APIRUN_PERF_DATA
                        command.CommandText = "INSERT INTO APIRUN_PERF_DATA(execdate, svcid, sourcetype, CREATED_DATE) " +
                                                "VALUES('" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "', '" + Esc(service.SvcId) + "', 'INIT'," +
                                                "'" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync  statement4 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        // This read-back runs on the same transaction before the commit, so it
                        // sees the rows inserted above.
                        command.CommandText = "SELECT MAX(SERVICE_ID) As id FROM APIRUN_SERVICE";

                        _logger.LogInformation("AddAsync statement : " + command.CommandText);

                        // ExecuteReader is synchronous here, unlike the awaited inserts. The
                        // reader must be closed before Commit, because the connection cannot run
                        // anything else while a reader is open.
                        using (MySqlDataReader mdr1 = command.ExecuteReader())
                        {
                            while (mdr1.Read())
                            {
                                // MAX returns a single row, so the loop assigns once. The value
                                // goes through its string form before Convert.ToInt32.
                                maxId = Convert.ToInt32(mdr1["id"].ToString());
                            }
                            mdr1.Close();
                        }

                        myTrans.Commit();

                        _logger.LogInformation("AddAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("AddAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        // Rollback discards every insert made so far in this call, so a failure at
                        // any step leaves none of the four rows behind.
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        // The finally block closes the connection whether the commit succeeded or
                        // the exception is being rethrown.
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return maxId;
        }

        /// <summary>
        /// Same sequence as the single-argument AddAsync, but for a named project. The tuning
        /// status is taken from the Util.TuningStatus enum member's name instead of the literal
        /// 'NEW'.
        /// </summary>
        public async Task<int> AddAsync(string projectName, Models.Service service)
        {
            _logger.LogInformation("AddAsync : Started");

            int maxId = 0;

            // ProjectName is assigned before OpenConnection, so whatever the context derives from
            // it is in place when the connection opens. Nothing here resets it afterwards, so
            // later calls on the same context still see this project.
            _dbContext.ProjectName = projectName;
            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        command.CommandText = "INSERT INTO APIRUN_SERVICE(type, biztype, bizdetail, scnid, scnname, priority, automation, team, developer, svcId, svcname, CREATED_DATE) " +
                                                "VALUES('" + Esc(service.Type) + "', '" + Esc(service.BizType) + "', '" + Esc(service.BizDetail) + "', '" + Esc(service.ScnId) + "', '" + Esc(service.ScnName) + "', '" + Esc(service.Priority) + "', " +
                                                "'" + Esc(service.Automation) + "', '" + Esc(service.Team) + "', '" + Esc(service.Developer) + "', " +
                                                "'" + Esc(service.SvcId) + "', '" + Esc(service.SvcName) + "', '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync statement1 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText = "INSERT INTO APIRUN_SERVICE_TEST (SERVICE_ID, CREATED_DATE ) " +
                                                "VALUES((SELECT IFNULL(MAX(SERVICE_ID),1) FROM APIRUN_SERVICE), '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync  statement2 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText = "INSERT INTO APIRUN_TUNING (SERVICE_TEST_ID, deftype, testtype, tuntype, updatetype, closetype, detailtype, status, CREATED_DATE ) " +
                                                "VALUES((SELECT IFNULL(MAX(SERVICE_TEST_ID),1) FROM APIRUN_SERVICE_TEST)," +
                                                "'NA','NA','N','N','N','NA','" + Util.TuningStatus.등록됨.ToString() + "', '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync  statement3 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        // APIRUN_PERF_DATA
                        command.CommandText = "INSERT INTO APIRUN_PERF_DATA(execdate, svcid, sourcetype, CREATED_DATE) " +
                                                "VALUES('" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "', '" + Esc(service.SvcId) + "', 'INIT'," +
                                                "'" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync  statement4 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText = "SELECT MAX(SERVICE_ID) As id FROM APIRUN_SERVICE";

                        _logger.LogInformation("AddAsync statement : " + command.CommandText);

                        using (MySqlDataReader mdr1 = command.ExecuteReader())
                        {
                            while (mdr1.Read())
                            {
                                maxId = Convert.ToInt32(mdr1["id"].ToString());
                            }
                            mdr1.Close();
                        }

                        myTrans.Commit();

                        _logger.LogInformation("AddAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("AddAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return maxId;
        }

        /// <summary>
        /// Removes a service and its related rows in one transaction. It always returns true when
        /// no exception occurs, even if no row matched the id.
        /// </summary>
        async Task<bool> IServiceRepository.DeleteAsync(string id)
        {
            _logger.LogInformation("DeleteAsync : Started");

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        command.CommandText = "DELETE FROM APIRUN_SERVICE WHERE SERVICE_ID = '" + Esc(id) + "'";
                        _logger.LogInformation("DeleteAsync statement1 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText = "DELETE FROM APIRUN_REST_BUILDER WHERE SERVICE_ID = '" + Esc(id) + "'";
                        _logger.LogInformation("DeleteAsync statement2 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        // This must run before the APIRUN_SERVICE_TEST delete below, because the
                        // subquery finds the tuning row through that table. The = comparison
                        // requires the subquery to return at most one row. If a service has more
                        // than one test row, MySQL raises an error and the whole delete is rolled
                        // back.
                        command.CommandText = "DELETE FROM APIRUN_TUNING WHERE SERVICE_TEST_ID = (SELECT SERVICE_TEST_ID FROM APIRUN_SERVICE_TEST WHERE SERVICE_ID = '" + Esc(id) + "')";
                        _logger.LogInformation("DeleteAsync statement3 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText = "DELETE FROM APIRUN_SERVICE_TEST WHERE SERVICE_ID = '" + Esc(id) + "'";
                        _logger.LogInformation("DeleteAsync statement4 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        // This step reads svcid through a subquery on APIRUN_SERVICE using the
                        // same id, so its result depends on that service row still being present
                        // at this point in the transaction.
                        command.CommandText = "DELETE FROM APIRUN_PERF_DATA WHERE svcid = (SELECT svcid FROM APIRUN_SERVICE WHERE SERVICE_ID = '" + Esc(id) + "')";
                        _logger.LogInformation("DeleteAsync statement4 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        myTrans.Commit();

                        _logger.LogInformation("DeleteAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("DeleteAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        // Any failing step rolls back every delete done earlier in this call.
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the numeric SERVICE_ID for a svcid. It returns 0 when nothing matches. When
        /// several rows share the svcid, the loop keeps overwriting serviceId, so the last row
        /// returned wins.
        /// </summary>
        async Task<int> IServiceRepository.GetBySvcIdAsync(string svcId)
        {
            _logger.LogInformation("GetBySvcIdAsync : Started");

            int serviceId = 0;

            try
            {
                string statement = "SELECT SERVICE_ID FROM APIRUN_SERVICE WHERE svcid = '" + Esc(svcId) + "'";
                _logger.LogInformation("GetBySvcIdAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // int.Parse throws if SERVICE_ID is not a plain integer in its string
                            // form. The exception is logged and rethrown below.
                            serviceId = int.Parse(row["SERVICE_ID"].ToString()!);
                        }
                    }
                }

                _logger.LogInformation("GetBySvcIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetBySvcIdAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return serviceId;
        }

        /// <summary>
        /// Project-scoped version of the lookup above. Setting ProjectName on the shared context
        /// changes which project this call, and any later call on the same context, uses.
        /// </summary>
        async Task<int> IServiceRepository.GetBySvcIdAsync(string projectName, string svcId)
        {
            _logger.LogInformation("GetBySvcIdAsync : Started");

            int serviceId = 0;

            _dbContext.ProjectName = projectName;

            try
            {
                string statement = "SELECT SERVICE_ID FROM APIRUN_SERVICE WHERE svcid = '" + Esc(svcId) + "'";
                _logger.LogInformation("GetBySvcIdAsync statement : {statement}", statement);

                // ProjectName is assigned a second time right before the query, with the same
                // value as the earlier assignment.
                _dbContext.ProjectName = projectName;
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            serviceId = int.Parse(row["SERVICE_ID"].ToString()!);
                        }
                    }
                }

                _logger.LogInformation("GetBySvcIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetBySvcIdAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return serviceId;
        }

        /// <summary>
        /// Overwrites every editable column of the service whose SERVICE_ID equals service.Id, and
        /// sets UPDATED_DATE to the local time. Any null field is written as an empty string
        /// through Esc. It returns true even when no row matched, because the affected-row count is
        /// ignored.
        /// </summary>
        async Task<bool> IServiceRepository.SaveAsync(Models.Service service)
        {
            _logger.LogInformation("SaveAsync : Started");

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        string statement = "UPDATE APIRUN_SERVICE SET type = '" + Esc(service.Type) + "' " +
                                                ",biztype = '" + Esc(service.BizType) + "' " +
                                                ",bizdetail = '" + Esc(service.BizDetail) + "' " +
                                                ",scnid = '" + Esc(service.ScnId) + "' " +
                                                ",scnname = '" + Esc(service.ScnName) + "' " +
                                                ",priority = '" + Esc(service.Priority) + "' " +
                                                ",automation = '" + Esc(service.Automation) + "' " +
                                                ",team = '" + Esc(service.Team) + "' " +
                                                ",developer = '" + Esc(service.Developer) + "' " +
                                                ",svcid = '" + Esc(service.SvcId) + "' " +
                                                ",svcname = '" + Esc(service.SvcName) + "' " +
                                                ",UPDATED_DATE = '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                                "WHERE SERVICE_ID = '" + Esc(service.Id) + "'";
                        command.CommandText = statement;
                        _logger.LogInformation("SaveAsync statement : {statement}", statement);
                        await command.ExecuteNonQueryAsync();
                        // Commit follows the single UPDATE. The transaction only gives it the same
                        // rollback-and-close handling as the other writes.
                        myTrans.Commit();

                        _logger.LogInformation("SaveAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SaveAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the SERVICE_ID for a svcid, or 0 when none matches, and the last row wins on
        /// duplicates. It behaves like GetBySvcIdAsync without the start and end logging.
        /// </summary>
        public async Task<int> RetrieveIdWithServiceId(string svcId)
        {
            int ret = 0;
            try
            {
                string statement = "SELECT SERVICE_ID FROM APIRUN_SERVICE WHERE svcid = '" + Esc(svcId) + "'";
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ret = int.Parse(row["SERVICE_ID"].ToString()!);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveIdWithServiceId Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Counts the rows whose svcid equals the argument exactly. The count is delegated to
        /// _dbContext.Count. A result above 0 means the svcid is already in use.
        /// </summary>
        public async Task<int> GetSvcIdCountAsync(string svcId)
        {
            int ret = 0;
            try
            {
                string statement = "SELECT COUNT(svcid) FROM APIRUN_SERVICE WHERE svcid = '" + Esc(svcId) + "'";

                ret = await _dbContext.Count(statement);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSvcIdCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Returns the highest SERVICE_ID. IFNULL makes an empty table report 1, so an empty table
        /// cannot be told apart from one whose largest id is 1.
        /// </summary>
        public async Task<int> RetrieveMaxIdInServiceId()
        {
            _logger.LogInformation("RetrieveMaxIdInServiceId : Started");

            int maxId = 0;

            try
            {
                string statement = "SELECT IFNULL(MAX(SERVICE_ID),1) As maxid FROM APIRUN_SERVICE";
                _logger.LogInformation("RetrieveMaxIdInServiceId statement : {statement}", statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // maxId is still 0 at this point, so it selects column index 0 of the
                        // first row, which is the maxid column.
                        maxId = int.Parse(dt.Rows[0][maxId].ToString()!);
                    }
                }

                _logger.LogInformation("RetrieveMaxIdInServiceId : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveMaxIdInServiceId Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return maxId;
        }

        /// <summary>
        /// Returns one page of services that match the search criteria, in the order the caller
        /// requests. GetCountAsync applies the same filters, so its result gives the total this
        /// method pages through.
        /// </summary>
        public async Task<List<Models.ServiceDTO.ServiceList>> GetAllAsync(Helpers.Filters.PaginationFilter filter, Models.ServiceDTO.SearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetAllAsync : Started");

            List<Models.ServiceDTO.ServiceList> modelList = new();
            try
            {
                int limit = filter.PageSize;
                // The offset is the number of rows to skip. Example: PageNumber 3 and PageSize 20
                // give offset 40, so the page holds rows 41 to 60. A PageNumber of 0 gives a
                // negative offset, which MySQL rejects.
                int offset = (filter.PageNumber - 1) * filter.PageSize;

                // WHERE 1 = 1 lets each optional filter below be appended as " AND ..." without
                // checking whether it is the first one.
                string statement = "SELECT R1.* FROM ( " +
                "SELECT A.SERVICE_ID As id" +
                ",A.type As type" +
                ",A.biztype As biztype" +
                ",A.bizdetail As bizdetail" +
                ",A.scnid  As scnid" +
                ",A.scnname  As scnname" +
                ",A.svcid As svcid" +
                ",A.svcname As  svcname" +
                ",A.team As team" +
                ",A.developer As developer" +
                ",A.priority As priority" +
                ",A.automation As automation " +
                "FROM APIRUN_SERVICE A " +
                " WHERE 1 = 1 ";

                // For Type, Team and Developer, an empty value or the literal "All" means no
                // filter. Any other value must match exactly.
                if (!String.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement += " AND A.type = '" + Esc(searchCriteria.Type) + "'";

                // BizType and SvcId are matched as substrings through LIKE '%value%', and "All"
                // has no special meaning for them.
                if (!String.IsNullOrEmpty(searchCriteria.BizType))
                    statement += " AND A.biztype like '%" + Esc(searchCriteria.BizType) + "%'";

                if (!String.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All")
                    statement += " AND A.team = '" + Esc(searchCriteria.Team) + "'";

                if (!String.IsNullOrEmpty(searchCriteria.Developer) && searchCriteria.Developer != "All")
                    statement += " AND A.developer = '" + Esc(searchCriteria.Developer) + "'";

                if (!String.IsNullOrEmpty(searchCriteria.SvcId))
                    statement += " AND A.svcid like '%" + Esc(searchCriteria.SvcId) + "%'";

                // The ORDER BY text comes from the caller. The regex removes every character that
                // is not a word character, whitespace, comma or dot. For example, "svcid desc;"
                // becomes "svcid desc". The clause is always emitted, so callers must supply a
                // non-empty OrderBy.
                statement += " ORDER BY  " + Regex.Replace(searchCriteria.OrderBy ?? "", @"[^\w\s,.]", "");

                // LIMIT and OFFSET are appended as integers outside the inner select. The inner
                // select is aliased R1.
                statement = statement + ") R1 LIMIT " + limit + " OFFSET " + offset;
                _logger.LogInformation("RetrieveServiceList statement : {statement}", statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            Models.ServiceDTO.ServiceList model = new();
                            // Each row becomes a new ServiceList object. Column lookups use the
                            // aliases from the inner select, ignoring case.
                            model.Id = row["id"].ToString()!;
                            model.Type = row["type"].ToString()!;
                            model.BizType = row["biztype"].ToString()!;
                            model.BizDetail = row["bizdetail"].ToString()!;
                            model.ScnId = row["scnId"].ToString()!;
                            model.ScnName = row["scnname"].ToString()!;
                            model.SvcId = row["svcId"].ToString()!;
                            model.SvcName = row["svcname"].ToString()!;
                            model.Team = row["team"].ToString()!;
                            model.Developer = row["developer"].ToString()!;
                            model.Priority = row["priority"].ToString()!;
                            model.Automation = row["automation"].ToString()!;
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetAllAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Counts the services that match the same Type, BizType, Team, Developer and SvcId rules
        /// as GetAllAsync, without ordering or paging. The two filter blocks must be kept in step,
        /// or the page totals will not match the listed rows.
        /// </summary>
        public async Task<int> GetCountAsync(Models.ServiceDTO.SearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetCountAsync : Started");

            int count = 0;

            try
            {
                string statement = "SELECT IFNULL(COUNT(SERVICE_ID),0) As count FROM APIRUN_SERVICE A WHERE 1 = 1";

                if (!String.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement += " AND A.type = '" + Esc(searchCriteria.Type) + "'";

                if (!String.IsNullOrEmpty(searchCriteria.BizType))
                    statement += " AND A.biztype like '%" + Esc(searchCriteria.BizType) + "%'";

                if (!String.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All")
                    statement += " AND A.team = '" + Esc(searchCriteria.Team) + "'";

                if (!String.IsNullOrEmpty(searchCriteria.Developer) && searchCriteria.Developer != "All")
                    statement += " AND A.developer = '" + Esc(searchCriteria.Developer) + "'";

                if (!String.IsNullOrEmpty(searchCriteria.SvcId))
                    statement += " AND A.svcid like '%" + Esc(searchCriteria.SvcId) + "%'";

                _logger.LogInformation("CountAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // COUNT always returns exactly one row, so the first row's count column is
                        // the result. The count stays 0 only if the table comes back empty.
                        count = int.Parse(dt.Rows[0]["count"].ToString()!);
                    }
                }

                _logger.LogInformation("GetCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return count;
        }
        #endregion
    }
}
