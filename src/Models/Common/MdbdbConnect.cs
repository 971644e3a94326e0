/*
 * Reads test-result data from an .mdb database file through the ACE OLE DB provider and maps the
 * rows into DTOs. Each query method opens a connection, runs one query and closes the connection
 * in a finally block, so no connection stays open between calls. The file path comes from FileName
 * when it is set, and otherwise from the current request's "mdbFileName" item; OpenConnection
 * rebuilds the connection from that path on every call. GetDataset fills a DataSet from any SQL,
 * while ShowVuser and ExportMDB run fixed queries and copy each column into string properties.
 * Errors are logged and rethrown.
 */
using Backend.Models.LoadRunnerDTO;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Backend.Models.Common;

internal class MdbdbConnect : IDisposable, IMdbdbConnect
{
    private readonly ILogger<MdbdbConnect> _logger;
    /// <summary>
    /// Gives access to the request whose Items may hold the file path.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Replaced by Initialize on each OpenConnection; it keeps its previous value, possibly null,
    /// when neither path source is set.
    /// </summary>
    public OleDbConnection Connection { get; set; }
    /// <summary>
    /// When non-empty, this path takes precedence over the request item.
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// Set by Dispose(bool), so later Dispose calls do nothing more.
    /// </summary>
    bool IsDisposed = false;

    public MdbdbConnect(ILogger<MdbdbConnect> logger, IHttpContextAccessor httpContextAccessor)
    {
        _logger = logger;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Chooses FileName first and otherwise the request's "mdbFileName" item, then creates a new
    /// OleDbConnection for that data source. With neither source set it changes nothing. When
    /// FileName is empty outside a request, HttpContext is null and the item lookup throws.
    /// </summary>
    public void Initialize()
    {
        if (!string.IsNullOrEmpty(this.FileName))
        {
            var connectString = "Provider=Microsoft.ACE.OLEDB.12.0; Data Source=" + this.FileName + ";Jet OLEDB:Database Password=";
            _logger.LogInformation(connectString);
            this.Connection = new OleDbConnection(connectString);
        }
        else if (string.IsNullOrEmpty(this.FileName) && this._httpContextAccessor.HttpContext.Items["mdbFileName"] != null)
        {
            var connectString = "Provider=Microsoft.ACE.OLEDB.12.0; Data Source=" + this._httpContextAccessor.HttpContext.Items["mdbFileName"].ToString() + ";Jet OLEDB:Database Password=";
            _logger.LogInformation(connectString);
            this.Connection = new OleDbConnection(connectString);
        }
    }

    /// <summary>
    /// DB연결을 open합니다.
    /// </summary>
    public void OpenConnection()
    {
        // A freshly built connection is always closed, so the State check only skips Open when
        // Initialize left an earlier, still-open connection in place.
        try
        {
            //MDB 파일 연결
            this.Initialize();

            // A null Connection here throws NullReferenceException, which is logged and rethrown
            // like any other open failure.
            if (this.Connection.State != System.Data.ConnectionState.Open)
            {
                this.Connection.Open();
            }
        }
        catch (Exception ex)
        {
            // Logs the inner exception's message when there is one, and otherwise the message with
            // the stack trace. The bare throw keeps the original stack; the other methods use the
            // same pattern.
            _logger.LogError($"OpenConnection Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
            throw;
        }
    }

    /// <summary>
    /// DB연결을 close합니다.
    /// </summary>
    public void CloseConnection()
    {
        try
        {
            // Skips the close when no connection was ever created; closing an OleDbConnection that
            // is already closed does not throw.
            if (this.Connection != null)
                this.Connection.Close();
        }
        catch (Exception ex)
        {
            _logger.LogError($"CloseConnection Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
            throw;
        }
    }

    /// <summary>
    /// SQL문을 받아 조회합니다.
    /// </summary>
    /// <param name="sql">SQL 문제</param>
    /// <returns></returns>
    public DataSet GetDataset(string sql)
    {
        // The open happens outside the try, so an open failure is logged only by OpenConnection
        // and the finally close does not run.
        OpenConnection();
        DataSet ds = new DataSet();

        try
        {
            // The connection is already open, so Fill leaves it open after reading and the finally
            // closes it.
            OleDbDataAdapter adpt = new OleDbDataAdapter(sql, Connection);
            adpt.Fill(ds); // DataAdapter를 사용하여 DATA TABLE로 채움
            // The finally runs before the caller receives ds; a DataSet holds its rows in memory,
            // so it stays usable after the close.
            return ds;
        }
        catch (Exception ex)
        {
            _logger.LogError($"GetDatasetAsync Error statement : {sql}");
            _logger.LogError($"GetDatasetAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
            throw;
        }
        finally
        {
            this.CloseConnection();
        }
    }

    /// <summary>
    /// Returns one VuserMdb per matching event row in End Time order, or an empty list when nothing
    /// matches.
    /// </summary>
    public List<VuserMdb> ShowVuser()
    {
        List<VuserMdb> vlist = new List<VuserMdb>();

        try
        {
            // Takes events with InOut Flag 1, a non-negative VUser ID and status 2 or 4, joined to
            // VuserStatus for the name. For each row, the subqueries count all such status-2 and
            // status-4 events ending at or before its End Time, and RunningVusers is their
            // difference. For example, 5 and 2 give StatusRun 5, StatusQuit 2 and RunningVusers 3.
            string sql = "SELECT  M.[End Time] AS ElapsedTimeInSeconds "
                       + ",M.[VUser ID] AS VuserID "
                       + ",M.[VUser Status ID] AS StatusID "
                       + ",S.[Vuser Status Name] AS StatusName "
                       + ",(SELECT Count( VuserEvent_Meter.[VUser Status ID] ) "
                       + "FROM VuserEvent_Meter "
                       + "WHERE VuserEvent_Meter.[InOut Flag]=1 "
                       + "AND VuserEvent_Meter.[End Time]<=M.[End Time] "
                       + "AND VuserEvent_Meter.[VUser ID]>=0 "
                       + "AND VuserEvent_Meter.[VUser Status ID]=2) AS StatusRun"
                       + ",  (SELECT Count( VuserEvent_Meter.[VUser Status ID] ) "
                       + "FROM VuserEvent_Meter "
                       + "WHERE VuserEvent_Meter.[InOut Flag]=1 "
                       + "AND VuserEvent_Meter.[End Time]<=M.[End Time] "
                       + "AND VuserEvent_Meter.[VUser ID]>=0 "
                       + "AND VuserEvent_Meter.[VUser Status ID]=4) AS StatusQuit"
                       + ", ([StatusRun]-[StatusQuit]) AS RunningVusers "
                       + "FROM VuserEvent_Meter AS M INNER JOIN VuserStatus AS S ON M.[VUser Status ID] = S.[Vuser Status ID] " 
                       + "WHERE (((M.[VUser ID])>=0) "
                       + "AND ((M.[VUser Status ID]) In (2,4)) " 
                       + "AND ((M.[InOut Flag])=1)) " 
                       + "ORDER BY M.[End Time]";

            _logger.LogInformation($"BtnImport_Click statement : {sql}");

            // Because the open is inside the try, an open failure is logged here as well and the
            // finally still calls CloseConnection.
            OpenConnection();

            var command = new OleDbCommand(sql);
            command.Connection = this.Connection;

            // The using block disposes the reader before the finally closes the connection.
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    VuserMdb dto = new VuserMdb();

                    // ToString turns a database null into an empty string, so none of these
                    // properties is set to null.
                    dto.ElapsedTimeInSeconds = reader["ElapsedTimeInSeconds"].ToString();
                    dto.VuserID = reader["VuserID"].ToString();
                    dto.StatusID = reader["StatusID"].ToString();
                    dto.StatusName = reader["StatusName"].ToString();
                    dto.StatusRun = reader["StatusRun"].ToString();
                    dto.StatusQuit = reader["StatusQuit"].ToString();

                    vlist.Add(dto);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"ShowVuser Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
            throw;
        }
        finally
        {
            this.CloseConnection();
        }

        return vlist;
    }

    /// <summary>
    /// startTime and endTime must be integer strings on the same scale as End Time; Int32.Parse
    /// throws on anything else, and that exception is logged and rethrown. Their difference is the
    /// Tps divisor: for example, 100 and 400 give 300, so a [pass count] of 600 becomes 2.
    /// </summary>
    public List<TestResultMdb> ExportMDB(string startTime, string endTime)
    {
        // 테스트결과파일 (.mdb) 파일에 트랜 잭션별로 측정한 값들을
        // Mininum, Average, Maxinum, StdDeviation,
        // PassCount*, FailCount*, ErrorPercentage*, TPS* 정보를 테이블로 생성합니다.
        // * LRE 버전10 부터 제공합니다. 

        // PASS COUNT, FAIL COUNT, ERROR PROPROTION,  TES COUNT,

        List<TestResultMdb> tlist = new List<TestResultMdb>();

        try
        {
            // Start Time and Result End Time are read as seconds since 1970-01-01 and formatted as
            // date and clock text. The minimum, average, maximum and standard deviation use value
            // where status1 is 1 and 0 elsewhere. ErrorPercentage and Tps read the [fail count]
            // and [pass count] columns. The derived table counts the distinct pairs of group and
            // breakdown event for each transaction name as ObjectCount. Only Transaction events
            // whose End Time falls in [startTime, endTime] are kept, except the three listed
            // names.
            string sql = "SELECT "
                       + "[Event Name] as Transactionname, "
                       + "   Format(DateAdd(\"s\", [Start Time], \"1970-1-1\"), \"yyyy-mm-dd\") as Date, "
                       + "   Format(DateAdd(\"s\", [Start Time], \"1970-1-1\"), \"HH:MM:SS\") as StartTime, "
                       + "   Format(DateAdd(\"s\", [Result End Time], \"1970-1-1\"), \"HH:MM:SS\") as EndTime, "
                       + "   ROUND(MIN(iif ([status1] = 1, [value], 0)),2) as Mininum, "
                       + "   ROUND(AVG(iif ([status1] = 1, [value], 0)),2) as Average, "
                       + "   ROUND(MAX(iif ([status1] = 1, [value], 0)),2) as Maxinum, "
                       + "   ROUND(STDEV(iif ([status1] = 1, [value], 0)),2) as Stdev, "
                       + "   sum(iif ([status1] = 1, 1, 0)) as PassCount, "
                       + "   sum(iif ([status1] = 0, 1, 0)) as FailCount, "
                       + "   ROUND((([fail count]/([pass count]+[fail count]))*100),2) as ErrorPercentage, "
                       + "   ROUND(([pass count] / " + (Int32.Parse(endTime) - Int32.Parse(startTime)) + "),2) as Tps, "
                       + "   [comp count] as ObjectCount "
                       + "FROM (Event_meter "
                       + "   inner join Event_map on (Event_meter.[Event ID] = Event_map.[Event ID])), Result, "
                       + "  (SELECT a.[Tr name], count(a.[Tr name]) as [comp count] "
                       + "      FROM (SELECT t1.[Tr name], Breakdown_meter.[Group ID], count(Breakdown_meter.[value]) as [Res] "
                       + "                FROM Breakdown_meter inner join "
                       + "                          (SELECT Event_map.[Event Name] as [Tr name], Event_meter.[Group ID] as [Gr_ID] "
                       + "                          FROM Event_map, Event_meter "
                       + "                          WHERE Event_map.[Event Type] = 'Transaction' and Event_map.[Event ID] = Event_meter.[Event ID] "
                       + "                          GROUP BY Event_map.[Event Name], Event_meter.[Group ID]) t1 on Breakdown_meter.[Group ID]=t1.[Gr_ID] "
                       + "                GROUP BY t1.[Tr name], Breakdown_meter.[Group ID],Breakdown_meter.[Event ID]) a "
                       + "      GROUP BY a.[Tr name]) "
                       + "  WHERE (([Event Type] = 'Transaction')) "
                       + "  and [Event Name] = [Tr name] "
                       + "  and(" + Int32.Parse(startTime) + " <= [End Time]) "
                       + "  and(" + Int32.Parse(endTime) + " >= [End Time]) "
                       + "  AND [Event Name] not in ('Action_Transaction','vuser_init_Transaction','vuser_end_Transaction') "
                       + "GROUP BY Event_meter.[Event ID], "
                       + "   [Event Name], "
                       + "   [Start Time], "
                       + "   [Result End Time], "
                       + "   [comp count] "
                       + "ORDER BY [Event Name]";

            _logger.LogInformation($"BtnImport_Click statement : {sql}");

            OpenConnection();

            var command = new OleDbCommand(sql);
            command.Connection = this.Connection;

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    TestResultMdb dto = new TestResultMdb();

                    // Columns are read by their SQL aliases, so renaming an alias in the query
                    // means changing the matching name here.
                    dto.Transactionname = reader["Transactionname"].ToString();
                    dto.Date = reader["Date"].ToString();
                    dto.StartTime = reader["StartTime"].ToString();
                    dto.EndTime = reader["EndTime"].ToString();
                    dto.Mininum = reader["Mininum"].ToString();
                    dto.Average = reader["Average"].ToString();
                    dto.Maxinum = reader["Maxinum"].ToString();
                    dto.Stdev = reader["Stdev"].ToString();
                    dto.PassCount = reader["PassCount"].ToString();
                    dto.FailCount = reader["FailCount"].ToString();
                    dto.ErrorPercentage = reader["ErrorPercentage"].ToString();
                    dto.Tps = reader["Tps"].ToString();
                    dto.ObjectCount = reader["ObjectCount"].ToString();

                    tlist.Add(dto);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"BtnExport_Click Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
            throw;
        }
        finally
        {
            this.CloseConnection();
        }

        return tlist;
    }

    /// <summary>
    /// Disposal only sets IsDisposed; each query method already closes the connection in its own
    /// finally block.
    /// </summary>
    public void Dispose()
    {
        // 해당 Class 안에서 사용할 변수 초기화
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool isDisposing)
    {
        if (IsDisposed) return;

        // 메모리 초기화 조건 생성
        if (isDisposing)
        {
        }

        IsDisposed = true;
    }
}
