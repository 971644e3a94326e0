/*
 * Recomputes daily pass and fail summary rows for scenario tests and service tests in each active
 * project database. Each method first opens a connection on the given base connection string only
 * to fetch the active project names. It then opens one connection per project by appending that
 * name as the database, and inside one transaction per project either inserts today's summary row
 * or updates it from fresh aggregates over the detail tables. All statements for a project run in
 * turn on one reused command, so each reader is closed before the next statement starts. A failure
 * rolls back that project's transaction and rethrows, which ends the run for the remaining
 * projects.
 */
using Backend.Helpers.Quartz;
using static Backend.Helpers.Util;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;

namespace Backend.Repositories
{
    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// For each active project, takes every (type, testtype) pair in APIRUN_SCENARIO_TEST at
        /// its highest cycle and writes one APIRUN_SCENARIO_TEST_SUMMARY row per pair for today's
        /// date. It inserts the row the first time and updates it on later runs the same day.
        /// Returns true once all projects are processed; a database error is rethrown rather than
        /// turned into a false result.
        /// </summary>
        public async Task<bool> UpdateScenarioTestSummaryAsync(string connectionString)
        {
            _logger.Info("UpdateScenarioTestSummaryAsync : Started");
            // Holds the result of the existence check. It is reassigned by the COUNT query for
            // every pair, because COUNT without GROUP BY always returns exactly one row.
            int count = 0;
            // The three lists are filled in step from the same reader rows, so index i in one
            // matches the same group in the others. They are cleared for each project and reused.
            List<string> typeList = [];
            List<string> testTypeList = [];
            List<string> cycleList = [];
            List<string> activeProjectList = [];

            // This first connection serves only to read the list of active projects and is closed
            // before any per-project work begins.
            using (MySqlDbConnectForQuartz dc = new(connectionString)) //Create Connection to connect MySQL
            {
                await dc.OpenConnection();
                // Each returned entry is later appended as a database name, so this list decides
                // which schemas get summarized.
                activeProjectList = await dc.GetActiveProjectList("");
                await dc.CloseConnection();
            }

            // With no active projects, no project connection is opened and the method still
            // returns true.
            if (activeProjectList.Count > 0)
            {

                foreach (string project in activeProjectList)
                {
                    typeList.Clear();
                    testTypeList.Clear();
                    cycleList.Clear();
                    // The project's database is appended straight onto the base string, so the
                    // base string must already end with a setting separator for the new key to
                    // parse on its own. For example, "server=h;uid=u;" becomes
                    // "server=h;uid=u;database=proj1".
                    StringBuilder sb = new();
                    sb.Append(connectionString);
                    sb.Append("database=" + project);

                    using (MySqlDbConnectForQuartz dc = new(sb.ToString())) //Create Connection to connect MySQL
                    {
                        await dc.OpenConnection();
                        // The command is created from the project connection and reused for every
                        // statement run against this project.
                        using (MySqlCommand command = dc.Connection.CreateCommand())
                        {
                            // One transaction per project groups all inserts and updates for that
                            // database, so a failure partway leaves none of that project's summary
                            // changes.
                            using (MySqlTransaction myTrans = await dc.Connection.BeginTransactionAsync())
                            {
                                // Binding the transaction to the command makes every statement
                                // below, including the reads, run inside it.
                                command.Connection = dc.Connection;
                                command.Transaction = myTrans;

                                try
                                {
                                    // Grouping by type and testtype with MAX(cycle) keeps only the
                                    // latest cycle of each pair. For example, rows (API, smoke, 1)
                                    // and (API, smoke, 3) yield a single group with cycle "3", so
                                    // older cycles are not re-summarized.
                                    command.CommandText = " SELECT A.type, " +
                                                          "   A.testtype, " +
                                                          "   MAX(A.cycle) AS cycle " +
                                                          "   FROM APIRUN_SCENARIO_TEST A " +
                                                          "   GROUP BY A.type, A.testtype";

                                    _logger.Info("UpdateScenarioTestSummaryAsync statement : " + command.CommandText);

                                    // The reader must be fully closed before the command runs
                                    // again, because a MySQL connection carries only one open
                                    // reader at a time.
                                    using (DbDataReader mdr1 = await command.ExecuteReaderAsync())
                                    {
                                        while (await mdr1.ReadAsync())
                                        {
                                            // Values are read as strings, cycle included, and are
                                            // sent back to the server as string parameters that
                                            // MySQL compares against the columns.
                                            typeList.Add(mdr1["type"].ToString());
                                            testTypeList.Add(mdr1["testtype"].ToString());
                                            cycleList.Add(mdr1["cycle"].ToString());
                                        }
                                        await mdr1.CloseAsync();
                                    }

                                    // i walks the parallel lists in step with the foreach over
                                    // typeList.
                                    int i = 0;
                                    if (typeList.Count > 0)
                                    {
                                        foreach (string type in typeList)
                                        {
                                            // Parameters are cleared on each pass because the same
                                            // command carries them across iterations. Without
                                            // this, AddWithValue would add duplicate names and the
                                            // statement would fail.
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@type", type);
                                            command.Parameters.AddWithValue("@testType", testTypeList[i]);
                                            command.Parameters.AddWithValue("@cycle", cycleList[i]);

                                            // Counts today's summary rows for this exact type,
                                            // test type and cycle, which decides between INSERT
                                            // and UPDATE.
                                            command.CommandText = "SELECT COUNT(EXEC_DATE) As cnt" +
                                                                  " FROM APIRUN_SCENARIO_TEST_SUMMARY" +
                                                                  " WHERE EXEC_DATE = DATE(NOW())" +
                                                                  " AND TEST_TYPE = @testType" +
                                                                  " AND TYPE = @type" +
                                                                  " AND CYCLE = @cycle";

                                            _logger.Info("UpdateScenarioTestSummaryAsync statement : " + command.CommandText);

                                            // This reader must also be closed before the INSERT or
                                            // UPDATE runs on the same connection.
                                            using (DbDataReader mdr1 = await command.ExecuteReaderAsync())
                                            {
                                                while (await mdr1.ReadAsync())
                                                {
                                                    // Because COUNT returns one row, count ends up as 0
                                                    // or as the number of matching summary rows.
                                                    count = int.Parse(mdr1["cnt"].ToString());
                                                }
                                                await mdr1.CloseAsync();
                                            }

                                            // A zero count means no row exists for today yet, so
                                            // one is created. Any other count updates the existing
                                            // row in place.
                                            if (count == 0)
                                            {
                                                // INSERT ... SELECT with aggregates and no GROUP BY
                                                // always yields one row, so a summary row is written
                                                // even when no detail rows match, with totals and
                                                // rates of 0. Each status count is a SUM of CASE
                                                // flags, and EXECUTED counts TestStatus.성공 plus
                                                // TestStatus.실패. Both rates divide by the rows not
                                                // in TestStatus.제외, floored at 1 by GREATEST, and
                                                // are rounded to whole percentages. For example, 10
                                                // rows with 2 제외, 5 성공, 2 실패 and 1 미수행 give EXECUTED
                                                // 7 and rates ROUND(5/8*100)=63 and
                                                // ROUND(7/8*100)=88.
                                                command.CommandText = " INSERT INTO APIRUN_SCENARIO_TEST_SUMMARY(" +
                                                                      "  EXEC_DATE, " +
                                                                      "  TYPE, TEST_TYPE, CYCLE, TOTAL, " +
                                                                      "  NORUN, " +
                                                                      "  EXCLUDE, " +
                                                                      "  PASS, " +
                                                                      "  FAIL, " +
                                                                      "  EXECUTED, " +
                                                                      "  EXECUTED_RATE, " +
                                                                      "  PASS_RATE, " +
                                                                      "  CREATED_DATE)" +
                                                                      " SELECT " +
                                                                      " '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'," +
                                                                      " @type," +
                                                                      " @testType," +
                                                                      " @cycle, " +
                                                                      " IFNULL(COUNT(*),0), " +
                                                                      " IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ELSE 0 END),0), " +
                                                                      "   IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), " +
                                                                      "    IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0), " +
                                                                      "  IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.실패.ToString() + "' THEN 1 ELSE 0 END),0), " +
                                                                      "    IFNULL(SUM(CASE WHEN A.status IN ('" + TestStatus.성공.ToString() + "', '" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0), " +
                                                                      "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "'  THEN 1 ELSE 0 END),0), 1) * 100,0),0), " +
                                                                      " IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status IN ('" + TestStatus.성공.ToString() + "','" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0)," +
                                                                      " '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                                                      " FROM APIRUN_SCENARIO_TEST A WHERE" +
                                                                      " A.type = @type" +
                                                                      " AND A.testtype = @testType" +
                                                                      " AND A.cycle = @cycle";
                                            }
                                            else
                                            {
                                                // The derived table C recomputes the same aggregates
                                                // for one type, test type and cycle and is joined to
                                                // today's summary row on those keys. Because C uses
                                                // GROUP BY, it yields no row when no detail rows
                                                // match, and the UPDATE then changes nothing,
                                                // leaving the earlier values in place. PASS_RATE
                                                // counts 성공 rows and EXECUTED_RATE counts 성공 plus 실패
                                                // rows, each over the non-제외 rows with a floor of 1.
                                                // A group whose rows are all excluded therefore gets
                                                // 0 instead of a division error.
                                                command.CommandText = " UPDATE APIRUN_SCENARIO_TEST_SUMMARY AS STS," +
                                                                      " (SELECT  A.type, " +
                                                                      " A.testtype, " +
                                                                      " A.cycle, " +
                                                                      " IFNULL(COUNT(A.type),0) AS TOTAL, " +
                                                                      " IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ELSE 0 END),0) AS NORUN, " +
                                                                      "  IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0) AS EXCLUDE, " +
                                                                      "   IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) AS PASS, " +
                                                                      "   IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.실패.ToString() + "' THEN 1 ELSE 0 END),0) AS FAIL," +
                                                                      "  IFNULL(SUM(CASE WHEN A.status IN ('" + TestStatus.성공.ToString() + "', '" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) AS EXECUTED," +
                                                                      "IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "'  THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS PASS_RATE, " +
                                                                      "IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status IN ('" + TestStatus.성공.ToString() + "','" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS EXECUTED_RATE " +
                                                                      " FROM APIRUN_SCENARIO_TEST A " +
                                                                      " WHERE " +
                                                                      " A.type = @type " +
                                                                      " AND A.testtype = @testType " +
                                                                      " AND A.cycle = @cycle" +
                                                                      " GROUP BY A.type) C " +
                                                                      " SET STS.TOTAL = C.TOTAL, " +
                                                                      "   STS.NORUN = C.NORUN, " +
                                                                      "   STS.EXCLUDE = C.EXCLUDE, " +
                                                                      "   STS.PASS = C.PASS, " +
                                                                      "   STS.FAIL = C.FAIL, " +
                                                                      "   STS.EXECUTED = C.EXECUTED, " +
                                                                      "   STS.PASS_RATE = C.PASS_RATE, " +
                                                                      "   STS.EXECUTED_RATE = C.EXECUTED_RATE, " +
                                                                      "   STS.UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                                                      " WHERE STS.TYPE = C.type " +
                                                                      " AND STS.TEST_TYPE = C.testtype " +
                                                                      " AND STS.CYCLE = C.cycle " +
                                                                      " AND STS.EXEC_DATE = '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                                            }

                                            _logger.Info("UpdateScenarioTestSummaryAsync statement1 : " + command.CommandText);
                                            // Runs the chosen INSERT or UPDATE; its affected-row
                                            // count is not used.
                                            await command.ExecuteNonQueryAsync();
                                            // Keeps i aligned with the foreach, so testTypeList[i]
                                            // and cycleList[i] belong to the current type on the
                                            // next pass.
                                            i = i + 1;
                                        }


                                        // The commit runs only when at least one group was found.
                                        // With none, no statement wrote anything and the
                                        // transaction is disposed without a commit.
                                        await myTrans.CommitAsync();
                                        _logger.Info("UpdateScenarioTestSummaryAsync : Ended");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // `??` binds more loosely than `+`, so the log gets only the
                                    // inner exception's message when there is one, and otherwise
                                    // the outer message followed by the stack trace.
                                    _logger.Error("UpdateScenarioTestSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                                    // Rolling back undoes every summary written for this project
                                    // so far. The rethrow then skips all later projects, and the
                                    // caller sees the exception instead of a return value.
                                    await myTrans.RollbackAsync();
                                    throw;
                                }
                                finally
                                {
                                    // Runs on success and on failure alike, closing the project
                                    // connection before the using block disposes it.
                                    await dc.CloseConnection();
                                }
                            }
                        }
                    }
                }

            }

            // Reached only when every project has finished without an exception.
            return true;
        }


        /// <summary>
        /// For each active project, groups APIRUN_SERVICE by type and writes one
        /// APIRUN_SERVICE_TEST_SUMMARY row per type for today, counting the APIRUN_SERVICE_TEST
        /// results of the services of that type. It follows the same flow as the scenario method:
        /// list the projects, open a transaction per project, then check and insert or update. The
        /// service summary has no test-type or cycle key, so each day's row for a type covers every
        /// test result joined to it.
        /// </summary>
        public async Task<bool> UpdateServiceTestSummaryAsync(string connectionString)
        {
            _logger.Info("UpdateServiceTestSummaryAsync : Started");
            // Set by the COUNT read, which returns one row for each type and so assigns it on
            // every pass.
            int count = 0;
            // Holds only types, since the service summary has no test-type or cycle key; it is
            // cleared for each project.
            List<string> typeList = [];
            List<string> activeProjectList = [];

            // Opened only to read the active project names, then closed before the per-project
            // loop.
            using (MySqlDbConnectForQuartz dc = new(connectionString)) //Create Connection to connect MySQL
            {
                await dc.OpenConnection();
                activeProjectList = await dc.GetActiveProjectList("");
                await dc.CloseConnection();
            }

            if (activeProjectList.Count > 0)
            {

                foreach (string project in activeProjectList)
                {
                    typeList.Clear();
                    StringBuilder sb = new();
                    sb.Append(connectionString);
                    // The same precondition as in the scenario method applies: the base connection
                    // string must end with a separator so that "database=" starts its own setting.
                    sb.Append("database=" + project);

                    using (MySqlDbConnectForQuartz dc = new(sb.ToString())) //Create Connection to connect MySQL
                    {
                        await dc.OpenConnection();
                        using (MySqlCommand command = dc.Connection.CreateCommand())
                        {
                            // One transaction per project database, so the summaries for all types
                            // in a project commit or roll back together.
                            using (MySqlTransaction myTrans = await dc.Connection.BeginTransactionAsync())
                            {
                                try
                                {
                                    command.Connection = dc.Connection;
                                    command.Transaction = myTrans;
                                    // Types come from the service table itself, so a type that has
                                    // services but no test rows still goes through a summary pass.
                                    command.CommandText = " SELECT A.type FROM APIRUN_SERVICE A GROUP BY A.type";
                                    _logger.Info("UpdateServiceTestSummaryAsync statement : " + command.CommandText);


                                    // Closed before the command is reused, because the connection
                                    // can hold only one open reader.
                                    using (DbDataReader mdr1 = await command.ExecuteReaderAsync())
                                    {
                                        while (await mdr1.ReadAsync())
                                        {
                                            typeList.Add(mdr1["type"].ToString());
                                        }
                                        await mdr1.CloseAsync();
                                    }

                                    int i = 0;
                                    if (typeList.Count > 0)
                                    {
                                        foreach (string type in typeList)
                                        {
                                            command.Parameters.Clear();
                                            // Only @type is needed here; clearing first keeps the
                                            // reused command from carrying a duplicate parameter.
                                            command.Parameters.AddWithValue("@type", type);

                                            // Checks for an existing summary row for this type
                                            // dated today according to the server's DATE(NOW()).
                                            command.CommandText = "SELECT COUNT(EXEC_DATE) As cnt" +
                                                                  " FROM APIRUN_SERVICE_TEST_SUMMARY" +
                                                                  " WHERE EXEC_DATE = DATE(NOW())" +
                                                                  " AND TYPE = @type";
                                            _logger.Info("UpdateServiceTestSummaryAsync statement : " + command.CommandText);

                                            // Closed before the INSERT or UPDATE runs on the same
                                            // connection.
                                            using (DbDataReader mdr1 = await command.ExecuteReaderAsync())
                                            {
                                                while (await mdr1.ReadAsync())
                                                {
                                                    count = int.Parse(mdr1["cnt"].ToString());
                                                }
                                                await mdr1.CloseAsync();
                                            }

                                            // With no row for today yet the type gets an insert;
                                            // otherwise its existing row is updated.
                                            if (count == 0)
                                            {
                                                // Joins each service of this type to its test
                                                // results, so TOTAL counts test rows rather than
                                                // services. For example, 2 services with 3 and 4
                                                // test rows give TOTAL 7. Without GROUP BY the
                                                // select always returns one row, so a type whose
                                                // services have no test rows still gets a row with
                                                // all counts at 0. Status flags and rates follow the
                                                // same formulas as the scenario summary.
                                                command.CommandText = " INSERT INTO APIRUN_SERVICE_TEST_SUMMARY(" +
                                                                      "  EXEC_DATE, " +
                                                                      "  TYPE, TOTAL, " +
                                                                      "  NORUN, " +
                                                                      "  EXCLUDE, " +
                                                                      "  PASS, " +
                                                                      "  FAIL, " +
                                                                      "  EXECUTED, " +
                                                                      "  EXECUTED_RATE, " +
                                                                      "  PASS_RATE, " +
                                                                      "  CREATED_DATE)" +
                                                                      " SELECT " +
                                                                      " '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'," +
                                                                      " @type," +
                                                                      " IFNULL(COUNT(*),0), " +
                                                                      " IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ELSE 0 END),0), " +
                                                                      "   IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), " +
                                                                      "    IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0), " +
                                                                      "  IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.실패.ToString() + "' THEN 1 ELSE 0 END),0), " +
                                                                      "    IFNULL(SUM(CASE WHEN B.status IN ('" + TestStatus.성공.ToString() + "', '" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0), " +
                                                                      "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN B.status <> '" + TestStatus.제외.ToString() + "'  THEN 1 ELSE 0 END),0), 1) * 100,0),0), " +
                                                                      " IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TestStatus.성공.ToString() + "','" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN B.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0)," +
                                                                      " '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                                                      " FROM APIRUN_SERVICE A " +
                                                                      " INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID" +
                                                                      " WHERE  A.type = @type";
                                            }
                                            else
                                            {
                                                // C aggregates the joined rows for one type and is
                                                // matched to today's row by TYPE alone; its constant
                                                // testtype column is not used by SET or WHERE. Rates
                                                // divide by the non-제외 rows with a floor of 1. For
                                                // example, 4 성공 and 2 실패 out of 6 non-excluded rows
                                                // give PASS_RATE 67 and EXECUTED_RATE 100. An inner
                                                // join with no test rows leaves C empty, and the
                                                // UPDATE then changes nothing.
                                                command.CommandText = " UPDATE APIRUN_SERVICE_TEST_SUMMARY AS STS," +
                                                                      " (SELECT  A.type, '서비스테스트' As testtype, " +
                                                                      " IFNULL(COUNT(A.type),0) AS TOTAL, " +
                                                                      " IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ELSE 0 END),0) AS NORUN, " +
                                                                      "  IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0) AS EXCLUDE, " +
                                                                      "   IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) AS PASS, " +
                                                                      "   IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.실패.ToString() + "' THEN 1 ELSE 0 END),0) AS FAIL," +
                                                                      "  IFNULL(SUM(CASE WHEN B.status IN ('" + TestStatus.성공.ToString() + "', '" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) AS EXECUTED," +
                                                                      "IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN B.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS PASS_RATE, " +
                                                                      "IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TestStatus.성공.ToString() + "','" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN B.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS EXECUTED_RATE " +
                                                                      " FROM APIRUN_SERVICE A " +
                                                                      " INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID" +
                                                                      " WHERE " +
                                                                      " A.type = @type " +
                                                                      " GROUP BY A.type) C " +
                                                                      " SET STS.TOTAL = C.TOTAL, " +
                                                                      "   STS.NORUN = C.NORUN, " +
                                                                      "   STS.EXCLUDE = C.EXCLUDE, " +
                                                                      "   STS.PASS = C.PASS, " +
                                                                      "   STS.FAIL = C.FAIL, " +
                                                                      "   STS.EXECUTED = C.EXECUTED, " +
                                                                      "   STS.PASS_RATE = C.PASS_RATE, " +
                                                                      "   STS.EXECUTED_RATE = C.EXECUTED_RATE, " +
                                                                      "   STS.UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                                                      " WHERE STS.TYPE = C.type " +
                                                                      " AND STS.EXEC_DATE = '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                                            }

                                            _logger.Info("UpdateServiceTestSummaryAsync statement1 : " + command.CommandText);
                                            // Executes the insert or update; the affected-row
                                            // count is ignored.
                                            await command.ExecuteNonQueryAsync();
                                            i = i + 1;
                                        }


                                        // The commit runs only when the project had at least one
                                        // service type. Otherwise nothing was written and the
                                        // transaction is disposed without a commit.
                                        await myTrans.CommitAsync();
                                        _logger.Info("UpdateServiceTestSummaryAsync : Ended");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Logs the inner message alone, or the outer message plus the
                                    // stack trace, because `??` is evaluated after the
                                    // concatenation.
                                    _logger.Error("UpdateServiceTestSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                                    // Undoes this project's writes, then rethrows, so later
                                    // projects are not processed and the caller receives the
                                    // exception.
                                    await myTrans.RollbackAsync();
                                    throw;
                                }
                                finally
                                {
                                    // Closes the project connection whether the transaction
                                    // committed or failed.
                                    await dc.CloseConnection();
                                }
                            }
                        }
                    }
                }

            }

            // Returned only after all active projects have completed without an exception.
            return true;


        }
    }
}
