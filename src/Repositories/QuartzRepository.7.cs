/*
 * Rebuilds per-project daily summary tables for tuning items and operational readiness tests, and
 * stores an APM metrics snapshot for selected projects from the Whatap client. The two summary
 * methods work the same way. They read the active project list through the base connection string.
 * For each project they open a connection that names its database, collect the distinct (type,
 * testtype, cycle) groups, and then, inside one transaction, insert or update today's summary row
 * for each group, depending on a count check. The APM method reads tool settings, keeps only the
 * projects whose codes appear in a filter taken from those settings, and inserts one row per
 * project unless a row with the same timestamp exists. Errors are logged and rethrown, which stops
 * the loop over the remaining projects.
 */
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading.Tasks;
using Backend.Helpers;
using Backend.Helpers.Integration;
using Backend.Helpers.Quartz;
using static Backend.Helpers.Util;
using Backend.Models;
using Backend.Models.SystemDTO;
using static System.Net.WebRequestMethods;
using MySql.Data.MySqlClient;
using NLog;

namespace Backend.Repositories
{
    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true once every active project has been processed; any exception propagates
        /// instead of producing a false result.
        /// </summary>
        public async Task<bool> UpdateTuningSummaryAsync(string connectionString)
        {
            _logger.Info("UpdateTuningSummaryAsync : Started");
            // Holds the result of the latest existence check; it is overwritten before each
            // insert-or-update decision.
            int count = 0;
            // These three lists are parallel: entry i of each describes the same group, and the
            // loop below reads them with a shared index.
            List<string> typeList = new();
            List<string> testTypeList = new();
            List<string> cycleList = new();
            List<string> activeProjectList = new();
            // This first connection only reads the project list and is closed before any
            // per-project work starts.
            using (MySqlDbConnectForQuartz dc = new(connectionString))
            {
                await dc.OpenConnection();

                activeProjectList = await dc.GetActiveProjectList(string.Empty);

                await dc.CloseConnection();
            }


            // With no active projects the method skips straight to returning true.
            if (activeProjectList.Count > 0)
            {
                foreach (string project in activeProjectList)
                {
                    // Cleared for each project so that groups read from the previous database do
                    // not leak into this one.
                    typeList.Clear();
                    testTypeList.Clear();
                    cycleList.Clear();

                    StringBuilder sb = new();
                    sb.Append(connectionString);
                    // The database name is appended with no separator, so the resulting string is
                    // well formed only when connectionString already ends with a semicolon.
                    sb.Append("database=" + project);

                    using (MySqlDbConnectForQuartz dc = new(sb.ToString()))
                    {
                        await dc.OpenConnection();

                        using (MySqlCommand command = dc.Connection.CreateCommand())
                        {
                            /* INSERT 구문 생성 */
                            using (var myTrans = await dc.Connection.BeginTransactionAsync())
                            {
                                try
                                {
                                    // Binding the command to the transaction makes every statement
                                    // for this project part of one unit that commits or rolls back
                                    // together.
                                    command.Connection = dc.Connection;
                                    command.Transaction = myTrans;
                                    // The first UNION half yields one row per service type that
                                    // has tuning items with tuntype 'Y', with a fixed testtype
                                    // literal and cycle 1. The second half yields one row per
                                    // scenario type and testtype with the highest cycle. Example:
                                    // scenario rows of type X, testtype T and cycles 1, 2 and 3
                                    // give the single group (X, T, 3).
                                    command.CommandText = "SELECT A.type,    '서비스테스트' As testtype,    1 AS cycle    FROM APIRUN_SERVICE A    INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID    INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID    WHERE C.tuntype = 'Y'    GROUP BY A.type UNION ALL    SELECT A.type,    A.testtype,    MAX(A.cycle) AS cycle    FROM APIRUN_SCENARIO_TEST A    INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID    WHERE B.tuntype = 'Y'    GROUP BY A.type, A.testtype";
                                    _logger.Info("UpdateTuningSummaryAsync statement : " + command.CommandText);

                                    using (var mdr = await command.ExecuteReaderAsync())
                                    {
                                        while (await mdr.ReadAsync())
                                        {
                                            typeList.Add(mdr["type"].ToString());
                                            testTypeList.Add(mdr["testtype"].ToString());
                                            cycleList.Add(mdr["cycle"].ToString());

                                        }

                                        // The reader must be closed before the same command and
                                        // connection run the next statement, because the
                                        // connection cannot have two readers open at once.
                                        await mdr.CloseAsync();
                                    }

                                    // This index walks testTypeList and cycleList in step with the
                                    // foreach over typeList.
                                    int i = 0;
                                    if (typeList.Count > 0)
                                    {
                                        foreach (string type in typeList)
                                        {
                                            // The command is reused for every group, so the old
                                            // parameters are removed first; re-adding the same
                                            // names without clearing would duplicate them.
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@testType", testTypeList[i]);
                                            command.Parameters.AddWithValue("@type", type);
                                            command.Parameters.AddWithValue("@cycle", cycleList[i]);
                                            // Counts today's summary rows for this exact type,
                                            // testtype and cycle. DATE(NOW()) is evaluated on the
                                            // database server.
                                            command.CommandText = "SELECT COUNT(EXEC_DATE) As cnt  FROM APIRUN_TUNING_SUMMARY WHERE EXEC_DATE = DATE(NOW()) AND TEST_TYPE = @testType AND TYPE = @type AND CYCLE = @cycle";
                                            _logger.Info("UpdateTuningSummaryAsync statement : " + command.CommandText);
                                            using (var mdr = await command.ExecuteReaderAsync())
                                            {

                                                while (await mdr.ReadAsync())
                                                {
                                                    // COUNT always returns a single row, so the loop
                                                    // assigns count exactly once per group.
                                                    count = int.Parse(mdr["cnt"].ToString());
                                                }

                                                await mdr.CloseAsync();
                                            }

                                            // Rows from the first UNION half carry this literal as
                                            // their testtype; those groups are aggregated through
                                            // the service tables, and all others through the
                                            // scenario table.
                                            if(testTypeList[i] == "서비스테스트")
                                            {
                                                // A count of zero means today's row is missing and
                                                // must be inserted; otherwise the existing row is
                                                // refreshed.
                                                if (count == 0)
                                                {
                                                    // Aggregates the service tuning items of this type
                                                    // and testtype into one new row. Each status literal
                                                    // feeds one column, and both statuses in the IN list
                                                    // count as CLOSED. IFNULL turns empty sums into 0.
                                                    // EXEC_DATE and CREATED_DATE come from the
                                                    // application clock.
                                                    command.CommandText = " INSERT INTO APIRUN_TUNING_SUMMARY(  EXEC_DATE,   TYPE, TEST_TYPE, CYCLE, TOTAL,   NEW,    REOPEN,  OPEN,    IN_PROGRESS,   FIXED,    CLOSED, CREATED_DATE) SELECT '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "',@type,@testType,@cycle, IFNULL(COUNT(*),0), IFNULL(SUM(CASE WHEN A.status = '등록됨' THEN 1 ELSE 0 END),0),   IFNULL(SUM(CASE WHEN A.status = '재결함' THEN 1 ELSE 0 END),0),    IFNULL(SUM(CASE WHEN A.status = '조치자지정' THEN 1 ELSE 0 END),0),  IFNULL(SUM(CASE WHEN A.status = '조치중' THEN 1 ELSE 0 END),0),    IFNULL(SUM(CASE WHEN A.status = '조치완료' THEN 1 ELSE 0 END),0),    IFNULL(SUM(CASE WHEN A.status IN ('확인완료','조건부확인완료') THEN 1 ELSE 0 END),0),'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' FROM APIRUN_TUNING A  INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID INNER JOIN APIRUN_SERVICE C ON B.SERVICE_ID = C.SERVICE_ID WHERE A.tuntype = 'Y' AND C.type = @type AND A.testtype = @testType";
                                                }
                                                else
                                                {
                                                    // The derived table counts all tuntype 'Y' items of
                                                    // the type, grouped by type. It then overwrites the
                                                    // counters and UPDATED_DATE of today's rows whose
                                                    // TYPE and TEST_TYPE match; CYCLE is not part of the
                                                    // match.
                                                    command.CommandText = " UPDATE APIRUN_TUNING_SUMMARY AS TS,  (SELECT  C.type, A.testtype, IFNULL(COUNT(C.type),0) AS TOTAL,  IFNULL(SUM(CASE WHEN A.status = '등록됨' THEN 1 ELSE 0 END),0) AS NEW,   IFNULL(SUM(CASE WHEN A.status = '재결함' THEN 1 ELSE 0 END),0) AS REOPEN,    IFNULL(SUM(CASE WHEN A.status = '조치자지정' THEN 1 ELSE 0 END),0) AS OPEN,    IFNULL(SUM(CASE WHEN A.status = '조치중' THEN 1 ELSE 0 END),0) AS IN_PROGRESS,   IFNULL(SUM(CASE WHEN A.status = '조치완료' THEN 1 ELSE 0 END),0) AS FIXED, IFNULL(SUM(CASE WHEN A.status IN ('확인완료','조건부확인완료') THEN 1 ELSE 0 END),0) AS CLOSED  FROM APIRUN_TUNING A INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID INNER JOIN APIRUN_SERVICE C ON B.SERVICE_ID = C.SERVICE_ID WHERE A.tuntype = 'Y' AND C.type = @type GROUP BY C.type) D  SET TS.TOTAL = D.TOTAL,    TS.NEW = D.NEW,    TS.REOPEN = D.REOPEN,    TS.OPEN = D.OPEN,    TS.IN_PROGRESS = D.IN_PROGRESS,    TS.FIXED = D.FIXED,    TS.CLOSED = D.CLOSED,    TS.UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' WHERE TS.TYPE = D.type AND TS.TEST_TYPE = D.testtype AND TS.EXEC_DATE = '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                                                }
                                            }
                                            else
                                            {
                                                if (count == 0)
                                                {
                                                    // Only scenario rows with this exact cycle are
                                                    // counted, and the cycle is the group's maximum, so
                                                    // the summary reflects the latest cycle alone.
                                                    command.CommandText = " INSERT INTO APIRUN_TUNING_SUMMARY(  EXEC_DATE,   TYPE, TEST_TYPE, CYCLE, TOTAL,   NEW,    REOPEN,   OPEN,    IN_PROGRESS,   FIXED,    CLOSED, CREATED_DATE) SELECT '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "',@type,@testType,@cycle, IFNULL(COUNT(*),0), IFNULL(SUM(CASE WHEN A.status = '등록됨' THEN 1 ELSE 0 END),0),   IFNULL(SUM(CASE WHEN A.status = '재결함' THEN 1 ELSE 0 END),0),    IFNULL(SUM(CASE WHEN A.status = '조치자지정' THEN 1 ELSE 0 END),0),  IFNULL(SUM(CASE WHEN A.status = '조치중' THEN 1 ELSE 0 END),0),    IFNULL(SUM(CASE WHEN A.status = '조치완료' THEN 1 ELSE 0 END),0),    IFNULL(SUM(CASE WHEN A.status IN ('확인완료','조건부확인완료') THEN 1 ELSE 0 END),0),'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' FROM APIRUN_TUNING A  INNER JOIN APIRUN_SCENARIO_TEST B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE A.tuntype = 'Y' AND B.type = @type AND B.testtype = @testType AND B.cycle = @cycle";
                                                }
                                                else
                                                {
                                                    // The match here includes CYCLE, so only today's row
                                                    // for this type, testtype and cycle changes. If no
                                                    // tuning items qualify, the derived table is empty
                                                    // and no row is updated.
                                                    command.CommandText = " UPDATE APIRUN_TUNING_SUMMARY AS TS,  (SELECT  B.type, B.testtype, B.cycle, IFNULL(COUNT(B.type),0) AS TOTAL,  IFNULL(SUM(CASE WHEN A.status = '등록됨' THEN 1 ELSE 0 END),0) AS NEW,   IFNULL(SUM(CASE WHEN A.status = '재결함' THEN 1 ELSE 0 END),0) AS REOPEN,    IFNULL(SUM(CASE WHEN A.status = '조치자지정' THEN 1 ELSE 0 END),0) AS OPEN,    IFNULL(SUM(CASE WHEN A.status = '조치중' THEN 1 ELSE 0 END),0) AS IN_PROGRESS,   IFNULL(SUM(CASE WHEN A.status = '조치완료' THEN 1 ELSE 0 END),0) AS FIXED, IFNULL(SUM(CASE WHEN A.status IN ('확인완료','조건부확인완료') THEN 1 ELSE 0 END),0) AS CLOSED  FROM APIRUN_TUNING A INNER JOIN APIRUN_SCENARIO_TEST B  ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE A.tuntype = 'Y' AND B.type = @type AND B.testtype = @testType AND B.cycle = @cycle GROUP BY B.type) C  SET TS.TOTAL = C.TOTAL,    TS.NEW = C.NEW,    TS.REOPEN = C.REOPEN,    TS.OPEN = C.OPEN,    TS.IN_PROGRESS = C.IN_PROGRESS,    TS.FIXED = C.FIXED,    TS.CLOSED = C.CLOSED,    TS.UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' WHERE TS.TYPE = C.type AND TS.TEST_TYPE = C.testtype AND TS.CYCLE = C.cycle AND TS.EXEC_DATE = '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                                                }
                                            }
                                            _logger.Info("UpdateTuningSummaryAsync statement1 : " + command.CommandText);
                                            // Runs whichever INSERT or UPDATE was chosen above,
                                            // still inside this project's transaction.
                                            await command.ExecuteNonQueryAsync();
                                            i++;
                                        }

                                        // A single commit after all groups means a project's
                                        // summary rows become visible together. When the project
                                        // has no groups, this line is never reached.
                                        await myTrans.CommitAsync();

                                        _logger.Info("UpdateTuningSummaryAsync : Ended");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Logs only the inner exception's message when there is one;
                                    // otherwise it logs the outer message plus its stack trace.
                                    _logger.Error("UpdateTuningSummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                                    // The rollback undoes only this project's writes; projects
                                    // committed in earlier iterations keep their rows. The rethrow
                                    // then ends the loop.
                                    await myTrans.RollbackAsync();
                                    throw;
                                }
                                finally
                                {
                                    // The connection is closed on both success and failure before
                                    // the using block disposes it.
                                    await dc.CloseConnection();
                                }
                            }

                        }
                    }
                }
            }


            // Reached only when no exception escaped, including the case of no active projects.
            return true;

        }

        /// <summary>
        /// Follows the same per-project, per-group, single-transaction flow as the tuning summary,
        /// but reads the readiness test table directly with no tuntype filter. It returns true when
        /// no exception escapes.
        /// </summary>
        public async Task<bool> UpdateOperationalReadinessTestSummaryAsync(string connectionString)
        {
            _logger.Info("UpdateOperationalReadinessTestSummaryAsync : Started");
            int count = 0;
            List<string> typeList = new();
            List<string> testTypeList = new();
            List<string> cycleList = new();
            List<string> activeProjectList = new();
            using (MySqlDbConnectForQuartz dc = new(connectionString))
            {
                await dc.OpenConnection();

                activeProjectList = await dc.GetActiveProjectList(string.Empty);

                await dc.CloseConnection();
            }

            // An empty project list leaves every summary table untouched.
            if (activeProjectList.Count > 0)
            {
                foreach (string project in activeProjectList)
                {
                    typeList.Clear();
                    testTypeList.Clear();
                    cycleList.Clear();

                    StringBuilder sb = new();
                    sb.Append(connectionString);
                    sb.Append("database=" + project);

                    using (MySqlDbConnectForQuartz dc = new(sb.ToString()))
                    {
                        await dc.OpenConnection();

                        using (MySqlCommand command = dc.Connection.CreateCommand())
                        {
                            /* INSERT 구문 생성 */
                            using (var myTrans = await dc.Connection.BeginTransactionAsync())
                            {
                                // The command is bound to the transaction before the try block, so
                                // the catch can roll back everything this project wrote.
                                command.Connection = dc.Connection;
                                command.Transaction = myTrans;

                                try
                                {
                                    // Every type and testtype pair in the table becomes one group,
                                    // tagged with its highest cycle.
                                    command.CommandText = " SELECT A.type,    A.testtype,    MAX(A.cycle) AS cycle    FROM APIRUN_OPERATIONAL_READINESS_TEST A    GROUP BY A.type, A.testtype";
                                    _logger.Info("UpdateOperationalReadinessTestSummaryAsync statement : " + command.CommandText);

                                    using (var mdr = await command.ExecuteReaderAsync())
                                    {
                                        while (await mdr.ReadAsync())
                                        {
                                            typeList.Add(mdr["type"].ToString());
                                            testTypeList.Add(mdr["testtype"].ToString());
                                            cycleList.Add(mdr["cycle"].ToString());

                                        }

                                        // Closed before the loop reuses the command on the same
                                        // connection.
                                        await mdr.CloseAsync();
                                    }

                                    int i = 0;
                                    if (typeList.Count > 0)
                                    {
                                        foreach (string type in typeList)
                                        {
                                            // Parameters are rebuilt for each group because the
                                            // command object is shared.
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@testType", testTypeList[i]);
                                            command.Parameters.AddWithValue("@type", type);
                                            command.Parameters.AddWithValue("@cycle", cycleList[i]);
                                            command.CommandText = "SELECT COUNT(EXEC_DATE) As cnt  FROM APIRUN_OPERATIONAL_READINESS_TEST_SUMMARY WHERE EXEC_DATE = DATE(NOW()) AND TEST_TYPE = @testType AND TYPE = @type AND CYCLE = @cycle";
                                            _logger.Info("UpdateOperationalReadinessTestSummaryAsync statement : " + command.CommandText);
                                            using (var mdr = await command.ExecuteReaderAsync())
                                            {

                                                while (await mdr.ReadAsync())
                                                {
                                                    // COUNT yields exactly one row, so count is set once
                                                    // per group.
                                                    count = int.Parse(mdr["cnt"].ToString());
                                                }

                                                await mdr.CloseAsync();
                                            }

                                            // Zero means there is no row for today yet, so one is
                                            // inserted; otherwise the existing row is updated in
                                            // place.
                                            if (count == 0)
                                            {
                                                // The status literals come from TestStatus enum
                                                // member names, so renaming a member changes which
                                                // stored values match. PASS_RATE is passes over
                                                // non-excluded rows times 100, rounded to an
                                                // integer, and EXECUTED_RATE uses passes plus
                                                // failures over the same base. GREATEST(...,1) keeps
                                                // the divisor at least 1. Example: 10 rows, 2
                                                // excluded, 5 passed, 1 failed gives TOTAL 10,
                                                // EXECUTED 6, PASS_RATE 63 (from 62.5) and
                                                // EXECUTED_RATE 75.
                                                command.CommandText = " INSERT INTO APIRUN_OPERATIONAL_READINESS_TEST_SUMMARY(  EXEC_DATE,   TYPE, TEST_TYPE, CYCLE, TOTAL,   NORUN,    EXCLUDE,   PASS,    FAIL,   EXECUTED,    PASS_RATE, EXECUTED_RATE, CREATED_DATE) SELECT '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "',@type,@testType,@cycle, IFNULL(COUNT(*),0), IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ELSE 0 END),0),   IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0),    IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0),  IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.실패.ToString() + "' THEN 1 ELSE 0 END),0),    IFNULL(SUM(CASE WHEN A.status IN ('" + TestStatus.성공.ToString() + "', '" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0),    IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "'  THEN 1 ELSE 0 END),0), 1) * 100,0),0), IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status IN ('" + TestStatus.성공.ToString() + "','" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0),'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' FROM APIRUN_OPERATIONAL_READINESS_TEST A WHERE A.type = @type AND A.testtype = @testType AND A.cycle = @cycle";
                                            }
                                            else
                                            {
                                                // Recomputes the same counters and rates for this
                                                // type, testtype and cycle, then writes them onto
                                                // today's matching row. If the derived table is
                                                // empty, nothing is updated.
                                                command.CommandText = " UPDATE APIRUN_OPERATIONAL_READINESS_TEST_SUMMARY AS STS,  (SELECT  A.type, A.testtype, A.cycle, IFNULL(COUNT(A.type),0) AS TOTAL,  IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ELSE 0 END),0) AS NORUN,   IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0) AS EXCLUDE,    IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) AS PASS,    IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.실패.ToString() + "' THEN 1 ELSE 0 END),0) AS FAIL,   IFNULL(SUM(CASE WHEN A.status IN ('" + TestStatus.성공.ToString() + "', '" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) AS EXECUTED, IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "'  THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS PASS_RATE,  IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status IN ('" + TestStatus.성공.ToString() + "','" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS EXECUTED_RATE  FROM APIRUN_OPERATIONAL_READINESS_TEST A  WHERE A.type = @type AND A.testtype = @testType AND A.cycle = @cycle GROUP BY A.type) C  SET STS.TOTAL = C.TOTAL,    STS.NORUN = C.NORUN,    STS.EXCLUDE = C.EXCLUDE,    STS.PASS = C.PASS,    STS.FAIL = C.FAIL,    STS.EXECUTED = C.EXECUTED,    STS.PASS_RATE = C.PASS_RATE,    STS.EXECUTED_RATE = C.EXECUTED_RATE,    STS.UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' WHERE STS.TYPE = C.type AND STS.TEST_TYPE = C.testtype AND STS.CYCLE = C.cycle AND STS.EXEC_DATE = '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                                            }
                                            _logger.Info("UpdateOperationalReadinessTestSummaryAsync statement1 : " + command.CommandText);
                                            // Runs the chosen INSERT or UPDATE within the
                                            // project's transaction.
                                            await command.ExecuteNonQueryAsync();
                                            i++;
                                        }

                                        // Commits all groups of this project at once.
                                        await myTrans.CommitAsync();

                                        _logger.Info("UpdateOperationalReadinessTestSummaryAsync : Ended");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // This log entry uses the prefix
                                    // "UpdateScenarioTestSummaryAsync", so searching the logs for
                                    // this method's failures needs that text. The rollback
                                    // discards this project's pending writes.
                                    _logger.Error("UpdateScenarioTestSummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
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

            return true;
        }

        /// <summary>
        /// Returns false when the filter is empty or when the first matching project already has a
        /// row for the current second. It returns true when the loop finishes, and rethrows any
        /// error after logging it.
        /// </summary>
        public async Task<bool> SaveWhatApApmDetailAsync(string connectionString)
        {
            try
            {
                // One summary object is reused for every matching project, and every field read
                // below is reassigned before each insert.
                WhatApApmUsageSummary whatApApmSummary = new WhatApApmUsageSummary();
                ToolSetting toolSetting = await GetToolSetting(connectionString);

                // Takes the segment after the first semicolon; for example, "x;101,102" gives
                // "101,102". A value with no semicolon makes the index throw, and the outer catch
                // then logs and rethrows the error.
                string filter = toolSetting.WhatapProjectCode.Split(";")[1];
                if (string.IsNullOrEmpty(filter))
                {
                    // Returns before any API call when no project codes are configured.
                    return false;
                }

                // Codes are compared as exact strings, so an entry with surrounding spaces will
                // not match any project.
                string[] filterList = filter.Split(",");

                // The base URL has to be set before the client makes its calls.
                _whatapClient.WhatApUrl = toolSetting.WhatapUrl;

                //프로젝트 목록 호출
                ProjectList projectList = Task.Run(async () => await _whatapClient.GetProjectInfo(toolSetting.WhatapToken)).Result;

                // The project list above is obtained by blocking on .Result, so failures in that
                // call arrive wrapped in an AggregateException, and the logs show that wrapper's
                // message.
                if (projectList.Data.Count > 0)
                {
                    foreach (Project project in projectList.Data)
                    {
                        // Only projects whose numeric code, converted to a string, equals a filter
                        // entry are stored.
                        if (filterList.Any(data => project.ProjectCode.ToString() == data))
                        {

                            //프로젝트별 상세 내역 조회
                            WhatapSpotDetail spotDetail = Task.Run(async () => await _whatapClient.GetApmSpotDetail(project.ApiToken, project.ProjectCode.ToString())).Result;

                            whatApApmSummary.ProjectCode = project.ProjectCode.ToString();
                            whatApApmSummary.ProjectName = project.ProjectName;
                            // Empty metric strings become "0" or 0. Non-empty values are parsed
                            // with the current culture, and a non-numeric value throws, which
                            // aborts the remaining projects.
                            whatApApmSummary.ActiveAgent = string.IsNullOrEmpty(spotDetail.act_agent) ? "0" : spotDetail.act_agent;
                            whatApApmSummary.Host = string.IsNullOrEmpty(spotDetail.host) ? "0" : spotDetail.host;
                            whatApApmSummary.CpuUsage = string.IsNullOrEmpty(spotDetail.cpu) ? 0 : float.Parse(spotDetail.cpu);
                            whatApApmSummary.ActiveUser = string.IsNullOrEmpty(spotDetail.user) ? 0 : int.Parse(spotDetail.user);
                            whatApApmSummary.Tps = string.IsNullOrEmpty(spotDetail.tps) ? 0 : float.Parse(spotDetail.tps);
                            whatApApmSummary.Rt = string.IsNullOrEmpty(spotDetail.rtime) ? 0 : float.Parse(spotDetail.rtime);
                            // The timestamp is precise to the second and also serves as the
                            // duplicate key checked below.
                            whatApApmSummary.ExecDate = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                            whatApApmSummary.ApiToken = project.ApiToken;

                            // Each matching project gets its own connection.
                            using (MySqlDbConnectForQuartz dc = new(connectionString))
                            {
                                try
                                {
                                    /*whatapApmDetail 정보 체크*/
                                    string statement = $@"SELECT COUNT(*) AS CNT
                                                    FROM APIRUN_WHATAP_APM
                                                    WHERE EXEC_DATE = '{whatApApmSummary.ExecDate}'
                                                    AND project_code = '{MySqlHelper.EscapeString(whatApApmSummary.ProjectCode ?? string.Empty)}'";

                                    // Counts rows for this project that carry the same
                                    // second-precision timestamp.
                                    int count = await dc.Count(statement);
                                    if (count > 0)
                                    {
                                        // Returns false at once, so any matching projects later in
                                        // the list are not processed on this run.
                                        return false;
                                    }

                                    /* whatapApmDetailData 추가 */
                                    statement =
                                    $@"INSERT INTO" + " APIRUN_WHATAP_APM (project_code,  project_name,  active_agent,  host, cpu_usage, active_user, tps, rt, EXEC_DATE) "
                                    + $@" VALUES('{MySqlHelper.EscapeString(whatApApmSummary.ProjectCode ?? string.Empty)}','{MySqlHelper.EscapeString(whatApApmSummary.ProjectName ?? string.Empty)}','{MySqlHelper.EscapeString(whatApApmSummary.ActiveAgent)}','{MySqlHelper.EscapeString(whatApApmSummary.Host)}',"
                                    + $@"{whatApApmSummary.CpuUsage},"
                                    + $@"{whatApApmSummary.ActiveUser},"
                                    + $@"{whatApApmSummary.Tps},"
                                    + $@"{whatApApmSummary.Rt},"
                                    + $@"'{whatApApmSummary.ExecDate}')";

                                    // The complete INSERT text is logged only at Debug level.
                                    _logger.Debug("SaveWhatapApmDetail statement : " + statement);
                                    // Values are inlined into the statement, with text fields
                                    // passed through MySqlHelper.EscapeString; the ApiToken set
                                    // above is not stored.
                                    await dc.NonQueryAsync(statement);

                                    _logger.Info("SaveWhatapApmDetail : Ended");
                                }
                                catch (Exception ex)
                                {
                                    // The error is logged here and again by the outer catch before
                                    // it reaches the caller, producing two log entries.
                                    _logger.Error("SaveWhatapApmDetail Error : " + ex.Message);
                                    throw;
                                }
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SaveWhatapApmDetail Error : " + ex.Message);
                throw;
            }

            // Also returned when the project list is empty or no project matches the filter.
            return true;
        }
    }
}
