/*
 * Inserts scenario test rows into APIRUN_SCENARIO_TEST, each paired with a row in APIRUN_TUNING,
 * with one MySQL transaction per call. AddAsync adds a single test unless one with the same
 * scenario and case already exists. It returns either the id it found or the highest id after
 * inserting. AddCycleAsync copies every row of a test type's latest cycle into the next cycle,
 * clearing the run results, and then adds tuning rows for the copies. Both methods open the shared
 * _dbContext connection, roll back and rethrow on any error, and close the connection in finally
 * blocks before disposing the transaction and command.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using static Backend.Helpers.Util;
using Backend.Models;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;

namespace Backend.Repositories
{
	/// <summary>
	/// Represents a repository for managing scenario tests.
	/// </summary>
	public partial class ScenarioTestRepository : IScenarioTestRepository
	{
    /// <summary>
    /// Returns the SCENARIO_TEST_ID as a string. This is the existing id when the scenario/case
    /// pair is already stored, and otherwise the highest id read after the inserts. The initial "0"
    /// is replaced by any row read.
    /// </summary>
    public async Task<string> AddAsync(ScenarioTest scenarioTest)
    {
        _logger.LogInformation("AddAsync : Started");
        string result = "0";

        // The connection is opened before the command is created, since CreateCommand is called on
        // _dbContext.Connection. Once the transaction has begun, the finally blocks below close it
        // again.
        await _dbContext.OpenConnection();
        MySqlCommand cmd = _dbContext.Connection.CreateCommand();

        try
        {
            MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync();

            try
            {
                cmd.Connection = _dbContext.Connection;
                cmd.Transaction = transaction;
                try
                {
                    try
                    {
                        // A test is identified by the pair of testscenario and testcase. Null
                        // values are compared as empty strings, which matches how the insert below
                        // stores them.
                        cmd.CommandText = "SELECT SCENARIO_TEST_ID, testcase FROM APIRUN_SCENARIO_TEST WHERE testscenario = @testScenario AND testcase = @testCase";
                        cmd.Parameters.AddWithValue("@testScenario", scenarioTest.TestScenario ?? "");
                        cmd.Parameters.AddWithValue("@testCase", scenarioTest.TestCase ?? "");
                        _logger.LogInformation("AddAsync statement : " + cmd.CommandText);
                        DbDataReader rdr = await cmd.ExecuteReaderAsync();
                        try{
                        if (rdr.HasRows)
                        {

                            // If several rows match, the loop keeps the id of the last one read.
                            // The early return still runs the finally blocks, so the reader,
                            // connection, transaction and command are released without anything
                            // written or committed.
                            while (rdr.Read())
                            {
                                result = rdr["SCENARIO_TEST_ID"].ToString() ?? "";
                            }
                            await rdr.CloseAsync();
                            return result;
                        }
                        } finally {
                            rdr.Dispose();
                        }
                        // When Status equals TestStatus.미수행, ExecDate is replaced by an empty
                        // string, so an execution date is stored only with other statuses. Any
                        // other Status keeps the caller's ExecDate. The change is made on the
                        // object passed in.
                        scenarioTest.ExecDate = scenarioTest.Status != TestStatus.미수행.ToString() ? scenarioTest.ExecDate : "";
                        // CREATED_DATE is taken from the local clock and formatted into the SQL
                        // text rather than passed as a parameter.
                        string statement = "INSERT INTO APIRUN_SCENARIO_TEST(type, biztype, bizdetail, testscenario, ts_description, scnid, scnname, priority, interfacetype, devicename, testtype, testtool, automation, testcase, description, planneddate, tester, teststep, testdata, expectedresult, cycle, ts_status, status, execdate, testresult, CREATED_DATE) VALUES(@type, "
                        + "@bizType, @bizDetail, @testScenario, @tsDescription, @scnId, @scnName, "
                        + "@priority, @interfaceType, @deviceName, @testType, @testTool, @automation, @testCase, "
                        + "@description, @plannedDate, @tester, "
                        + "@testStep, @testData, @expectedResult, @cycle, "
                        + "@tsStatus, @status, @execDate, @testResult, '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}",DateTime.Now) + "')";

                        // Clearing is required because @testScenario and @testCase were already
                        // added for the duplicate check. Adding them again under the same names
                        // would collide.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@type", scenarioTest.Type ?? "");
                        cmd.Parameters.AddWithValue("@bizType", scenarioTest.BizType ?? "");
                        cmd.Parameters.AddWithValue("@bizDetail", scenarioTest.BizDetail ?? "");
                        cmd.Parameters.AddWithValue("@testScenario", scenarioTest.TestScenario ?? "");
                        cmd.Parameters.AddWithValue("@tsDescription", scenarioTest.Ts_Description ?? "");
                        cmd.Parameters.AddWithValue("@scnId", scenarioTest.ScnId ?? "");
                        cmd.Parameters.AddWithValue("@scnName", scenarioTest.ScnName ?? "");
                        cmd.Parameters.AddWithValue("@priority", scenarioTest.Priority ?? "");
                        cmd.Parameters.AddWithValue("@interfaceType", scenarioTest.InterfaceType ?? "");
                        cmd.Parameters.AddWithValue("@deviceName", scenarioTest.DeviceName ?? "");
                        cmd.Parameters.AddWithValue("@testType", scenarioTest.TestType ?? "");
                        cmd.Parameters.AddWithValue("@testTool", scenarioTest.TestTool ?? "");
                        cmd.Parameters.AddWithValue("@automation", scenarioTest.Automation ?? "");
                        cmd.Parameters.AddWithValue("@testCase", scenarioTest.TestCase ?? "");
                        cmd.Parameters.AddWithValue("@description", scenarioTest.Description ?? "");
                        cmd.Parameters.AddWithValue("@plannedDate", scenarioTest.PlannedDate ?? "");
                        cmd.Parameters.AddWithValue("@tester", scenarioTest.Tester ?? "");
                        cmd.Parameters.AddWithValue("@testStep", scenarioTest.TestStep ?? "");
                        cmd.Parameters.AddWithValue("@testData", scenarioTest.TestData ?? "");
                        cmd.Parameters.AddWithValue("@expectedResult", scenarioTest.ExpectedResult ?? "");
                        cmd.Parameters.AddWithValue("@cycle", scenarioTest.Cycle ?? "");
                        cmd.Parameters.AddWithValue("@tsStatus", scenarioTest.Ts_Status ?? "");
                        cmd.Parameters.AddWithValue("@status", scenarioTest.Status ?? "");
                        cmd.Parameters.AddWithValue("@execDate", scenarioTest.ExecDate ?? "");
                        cmd.Parameters.AddWithValue("@testResult", scenarioTest.TestResult ?? "");

                        cmd.CommandText = statement;
                        _logger.LogInformation("AddAsync statement : {statement}", statement);
                        await cmd.ExecuteNonQueryAsync();

                        // No Clear comes before this statement, so @testType is reused from the
                        // insert's parameters. The tuning row is linked to the highest
                        // SCENARIO_TEST_ID, with 1 used when the table has none. It starts with
                        // status TuningStatus.등록됨 and fixed 'NA'/'N' flags.
                        cmd.CommandText = "INSERT INTO APIRUN_TUNING (SCENARIO_TEST_ID, deftype, testtype, tuntype, updatetype, closetype, detailtype, status, CREATED_DATE ) " +
                        " VALUES((SELECT IFNULL(MAX(SCENARIO_TEST_ID),1) FROM APIRUN_SCENARIO_TEST),'NA',@testType,'N','N','N','NA','" + TuningStatus.등록됨.ToString() + "', '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}",DateTime.Now) + "')";
                        _logger.LogInformation("AddAsync  defectinfo statement : " + cmd.CommandText);
                        await cmd.ExecuteNonQueryAsync();

                        // Reads the highest id inside the same transaction, so it sees the row
                        // just inserted. This value becomes the method's return value.
                        cmd.CommandText = "SELECT MAX(SCENARIO_TEST_ID) As id FROM APIRUN_SCENARIO_TEST";

                        _logger.LogInformation("SchemaList statement : " + cmd.CommandText);
                        DbDataReader allSchemaRdr = await cmd.ExecuteReaderAsync();
                        try{

                        
                        while (await allSchemaRdr.ReadAsync())
                        {
                            result = allSchemaRdr["id"].ToString() ?? "";
                        }
                        await allSchemaRdr.CloseAsync();
                        } finally {
                            allSchemaRdr.Dispose();
                        }

                        // The commit happens only after both inserts and the id read succeed. Any
                        // failure before this point goes to the catch, which rolls both inserts
                        // back together.
                        await transaction.CommitAsync();
                        _logger.LogInformation("AddAsync : Ended");

                    }
                    catch (Exception ex)
                    {
                        // Logs the inner exception's message when there is one, and otherwise the
                        // outer message with its stack trace. The bare throw then passes the
                        // original exception and stack to the caller.
                        _logger.LogError("AddAsync Error : " + (ex.InnerException?.Message ?? (ex.Message + "\r\n" +ex.StackTrace)));
                        await transaction.RollbackAsync();
                        throw;
                    }
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            finally
            {
                transaction.Dispose();

            }
        }
        finally
        {
            cmd.Dispose();
        }

        return result;
    }

      /// <summary>
      /// Starts the next cycle for a test type by copying its latest cycle. Example: if the highest
      /// cycle for testType "A" is 2, every "A" row with cycle 2 is copied as cycle 3. The copies
      /// have tester, execdate and testresult set to NULL and both ts_status and status set to
      /// '미수행'. Returns true whenever no exception is thrown, including when no rows matched.
      /// </summary>
      public async Task<bool> AddCycleAsync(string? testType)
    {
        _logger.LogInformation("AddCycleAsync : Started");

        await _dbContext.OpenConnection();
        MySqlCommand cmd = _dbContext.Connection.CreateCommand();

        try
        {
            MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync();

            try
            {
                cmd.Connection = _dbContext.Connection;
                cmd.Transaction = transaction;
                try
                {
                    try
                    {
                        // Scenario, case, step, data and expected result are carried over
                        // unchanged, and only the run-specific columns are reset. A null testType
                        // is matched as an empty string.
                        string statement = "INSERT INTO APIRUN_SCENARIO_TEST( type, bizType, bizdetail, testscenario, ts_description, scnid, scnname, priority, interfacetype, devicename, testtype, testtool, automation, testcase, description, planneddate, tester, "
                        + "teststep, testdata, expectedresult, cycle, ts_status, status, "
                        + "execdate, testresult, CREATED_DATE) SELECT type,  bizType, bizdetail, testscenario, ts_description, scnid, scnname, priority, interfacetype, devicename, testtype, testtool, automation, "
                        + "testcase, description, planneddate, NULL, teststep, testdata, expectedresult, IFNULL(cycle,0)+1 , '미수행', "
                        + "'미수행', NULL, NULL,'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}",DateTime.Now) + "' FROM APIRUN_SCENARIO_TEST WHERE cycle = (SELECT MAX(cycle) FROM APIRUN_SCENARIO_TEST WHERE testType = @testType) AND testType = @testType";

                        cmd.Parameters.AddWithValue("@testType", testType ?? "");
                        cmd.CommandText = statement;
                        _logger.LogInformation("CreateScenarioTestCycle statement : " + cmd.CommandText);
                        await cmd.ExecuteNonQueryAsync();

                        // Runs after the copy in the same transaction, so MAX(cycle) now finds the
                        // new cycle and this selects the copied rows. Each copied row gets its own
                        // tuning row with status TuningStatus.등록됨.
                        cmd.CommandText = "INSERT INTO APIRUN_TUNING (SCENARIO_TEST_ID, deftype, testtype, tuntype, updatetype, closetype, detailtype, status, CREATED_DATE )" +
                        " SELECT SCENARIO_TEST_ID,'NA',@testType,'N','N','N','NA','" + TuningStatus.등록됨.ToString() + "','" + string.Format("{0:yyyy-MM-dd HH:mm:ss}",DateTime.Now) + "' FROM APIRUN_SCENARIO_TEST WHERE cycle = (SELECT MAX(cycle) FROM APIRUN_SCENARIO_TEST WHERE testType = @testType) AND testtype = @testType";
                        _logger.LogInformation("CreateScenarioTestCycle  statement1 : " + cmd.CommandText);
                        await cmd.ExecuteNonQueryAsync();

                        // Both inserts commit together. If the tuning insert fails, the catch
                        // rolls back the copied cycle as well.
                        await transaction.CommitAsync();
                        _logger.LogInformation("CreateScenarioTest : Ended");

                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("CreateScenarioTestCycle Error : " + (ex.InnerException?.Message ?? (ex.Message + "\r\n" +ex.StackTrace)));
                        await transaction.RollbackAsync();
                        throw;
                    }
                }
                finally
                {
                    // The connection is closed after either the commit or the rollback, and before
                    // the outer finally disposes the transaction.
                    await _dbContext.CloseConnection();
                }
            }
            finally
            {
                transaction.Dispose();
            }
        }
        finally
        {
            cmd.Dispose();
        }
        // Reached only when no exception escaped, so the true below means the transaction
        // committed.
        _logger.LogInformation("CreateScenarioTestCycle : Ended");
        return true;
    }
	}
}
