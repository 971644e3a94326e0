using Backend.Helpers.Quartz;
using Backend.Models.InfluxdDBDTO;
using Backend.Repositories;
using InfluxDB.Client;
using InfluxDB.Client.Core.Flux.Domain;
using Microsoft.AspNetCore.Http;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System.Data;
using System.Net.Http.Headers;

namespace Backend.Services;

/// <summary>
/// Reads and writes the project's InfluxDB v2 (organisation "testmanager", one bucket per project,
/// named after the project). The URL and token are the INFLUXDB_URL/INFLUXDB_TOKEN of the
/// project's APIRUN_PROJECT row: for the members without a connection string, the project of the
/// current request; for the real-time members, the project database the caller's connection
/// string names. Real-time data is what the JMeter backend listener writes per run: measurement =
/// samplerType (e.g. "transaction") with tag runId, tags requestName/responseCode/errorMessage/
/// errorResponseBody and fields count/errorCount/responseTime; active users in "virtualUsers"
/// (field maxActiveThreads, one series per nodeName).
/// </summary>
public class InfluxDBService : IInfluxDBService
{
    private const string Org = "testmanager";

    private readonly ISystemRepository _systemRepository;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<InfluxDBService> _logger;

    public InfluxDBService(ISystemRepository systemRepository, IHttpContextAccessor httpContextAccessor, ILogger<InfluxDBService> logger)
    {
        _systemRepository = systemRepository;
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    #region Connection

    private string ProjectName => _httpContextAccessor.HttpContext.Items["projectName"].ToString();

    /// <summary>
    /// URL and token of the current request's project.
    /// </summary>
    private async Task<(string url, string token)> GetSettingAsync()
    {
        var toolSetting = await _systemRepository.GetToolSettingAsync();
        return (toolSetting.InfluxDbUrl, toolSetting.InfluxDbToken);
    }

    /// <summary>
    /// URL and token of the project whose database the connection string names.
    /// </summary>
    private static async Task<(string url, string token)> GetSettingAsync(string connectionString)
    {
        using var dc = new MySqlDbConnectForQuartz(connectionString);
        using DataTable dt = await dc.Dt("SELECT INFLUXDB_URL, INFLUXDB_TOKEN FROM APIRUN_PROJECT WHERE PROJECT_ID = 1");
        if (dt.Rows.Count == 0)
        {
            throw new Helpers.Exceptions.NotFoundException("InfluxDB 설정 정보가 없습니다.");
        }
        return (dt.Rows[0]["INFLUXDB_URL"].ToString(), dt.Rows[0]["INFLUXDB_TOKEN"].ToString());
    }

    /// <summary>
    /// The bucket of a project is named after it, and the project's database carries the same name.
    /// </summary>
    private static string GetBucket(string connectionString)
    {
        return new MySqlConnectionStringBuilder(connectionString).Database;
    }

    /// <summary>
    /// Text placed inside a Flux string literal.
    /// </summary>
    private static string FluxText(string value)
    {
        return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    private static async Task<List<FluxTable>> RunQueryAsync(string url, string token, string flux)
    {
        using var client = new InfluxDBClient(url, token);
        return await client.GetQueryApi().QueryAsync(flux, Org);
    }

    private async Task<List<FluxTable>> RunQueryAsync(string connectionString, string flux)
    {
        var (url, token) = await GetSettingAsync(connectionString);
        return await RunQueryAsync(url, token, flux);
    }

    private static IEnumerable<FluxRecord> Records(List<FluxTable> tables)
    {
        return tables.SelectMany(t => t.Records);
    }

    private static double ToDouble(object value)
    {
        return value == null ? 0 : Convert.ToDouble(value);
    }

    private static string ToTime(FluxRecord record)
    {
        return string.Format("{0:yyyy-MM-dd HH:mm:ss}", record.GetTimeInDateTime()?.ToLocalTime());
    }

    /// <summary>
    /// Every point of one run in the given measurement.
    /// </summary>
    private static string RunFilter(string bucket, string measurement, string runId)
    {
        return $"from(bucket: \"{FluxText(bucket)}\")" +
               " |> range(start: 0)" +
               $" |> filter(fn: (r) => r._measurement == \"{FluxText(measurement)}\" and r.runId == \"{FluxText(runId)}\")";
    }

    /// <summary>
    /// (r.requestName == "a" or r.requestName == "b"); no transaction matches an empty list.
    /// </summary>
    private static string TransactionFilter(List<string> transactionList)
    {
        if (transactionList == null || transactionList.Count == 0)
        {
            return "false";
        }
        return "(" + string.Join(" or ", transactionList.Select(x => $"r.requestName == \"{FluxText(x)}\"")) + ")";
    }

    private async Task<double> GetFieldSumAsync(string connectionString, string runId, string samplerType, string field)
    {
        string flux = RunFilter(GetBucket(connectionString), samplerType, runId) +
                      $" |> filter(fn: (r) => r._field == \"{field}\")" +
                      " |> group()" +
                      " |> sum()";
        var tables = await RunQueryAsync(connectionString, flux);
        return Records(tables).Sum(x => ToDouble(x.GetValue()));
    }

    #endregion

    #region Project (current request)

    public async Task<bool> CreateBucketAsync(string orgId)
    {
        var (url, token) = await GetSettingAsync();
        using var client = new InfluxDBClient(url, token);
        await client.GetBucketsApi().CreateBucketAsync(ProjectName, orgId);
        _logger.LogInformation($"CreateBucketAsync : bucket {ProjectName} created");
        return true;
    }

    public async Task<BucketList> GetBucketAsync()
    {
        return JsonConvert.DeserializeObject<BucketList>(await GetApiAsync("/api/v2/buckets"));
    }

    public async Task<OrgList> GetOrgAsync()
    {
        return JsonConvert.DeserializeObject<OrgList>(await GetApiAsync("/api/v2/orgs"));
    }

    /// <summary>
    /// Raw JSON of an InfluxDB API resource; the DTOs mirror that JSON.
    /// </summary>
    private async Task<string> GetApiAsync(string path)
    {
        var (url, token) = await GetSettingAsync();
        using HttpClient client = new();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", token);
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        using HttpResponseMessage response = await client.GetAsync(url.TrimEnd('/') + path);
        string result = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError($"GetApiAsync {path} Error : {result}");
            throw new Helpers.Exceptions.BizException($"InfluxDB 조회 중 오류가 발생했습니다. ({(int)response.StatusCode})");
        }
        return result;
    }

    /// <summary>
    /// Mean CPU usage (100 - usage_idle of cpu-total, in percent) that Telegraf recorded for the
    /// host between the two times.
    /// </summary>
    public async Task<double> GetCpuUsageAsync(string server, string startTime, string endTime)
    {
        var (url, token) = await GetSettingAsync();
        string flux = $"from(bucket: \"{FluxText(ProjectName)}\")" +
                      $" |> range(start: {Util.ConvertToUnixTimestamp(startTime)}, stop: {Util.ConvertToUnixTimestamp(endTime)})" +
                      $" |> filter(fn: (r) => r._measurement == \"cpu\" and r.host == \"{FluxText(server)}\" and r._field == \"usage_idle\" and r.cpu == \"cpu-total\")" +
                      " |> mean()";
        var records = Records(await RunQueryAsync(url, token, flux)).ToList();
        if (records.Count == 0)
        {
            return 0;
        }
        return Math.Round(100 - ToDouble(records[0].GetValue()), 2);
    }

    /// <summary>
    /// Hosts that Telegraf writes into the project's bucket.
    /// </summary>
    public async Task<List<string>> GetHostListAsync()
    {
        var (url, token) = await GetSettingAsync();
        string flux = "import \"influxdata/influxdb/schema\"\n" +
                      $"schema.tagValues(bucket: \"{FluxText(ProjectName)}\", tag: \"host\")";
        return Records(await RunQueryAsync(url, token, flux)).Select(x => x.GetValue()?.ToString()).ToList();
    }

    public async Task<T> QueryAsync<T>(Func<QueryApi, Task<T>> action)
    {
        var (url, token) = await GetSettingAsync();
        using var client = new InfluxDBClient(url, token);
        return await action(client.GetQueryApi());
    }

    /// <summary>
    /// The write API batches; disposing it flushes what the action wrote.
    /// </summary>
    public async Task WriteAsync(Action<WriteApi> action)
    {
        var (url, token) = await GetSettingAsync();
        using var client = new InfluxDBClient(url, token);
        using var writeApi = client.GetWriteApi();
        action(writeApi);
    }

    #endregion

    #region Real-time (connection string)

    /// <summary>
    /// Active threads now: the latest maxActiveThreads of each load-generator node, summed.
    /// </summary>
    public async Task<string> GetActiveUserAsync(string connectionString, string runId)
    {
        string flux = RunFilter(GetBucket(connectionString), "virtualUsers", runId) +
                      " |> filter(fn: (r) => r._field == \"maxActiveThreads\")" +
                      " |> group(columns: [\"nodeName\"])" +
                      " |> last()" +
                      " |> group()" +
                      " |> sum()";
        var tables = await RunQueryAsync(connectionString, flux);
        return Records(tables).Sum(x => ToDouble(x.GetValue())).ToString();
    }

    /// <summary>
    /// Active threads over all nodes per 5 seconds.
    /// </summary>
    public async Task<List<RealTimeChartData>> GetActiveUserTrendAsync(string connectionString, string runId)
    {
        string flux = RunFilter(GetBucket(connectionString), "virtualUsers", runId) +
                      " |> filter(fn: (r) => r._field == \"maxActiveThreads\")" +
                      " |> aggregateWindow(every: 5s, fn: max, createEmpty: false)" +
                      " |> group(columns: [\"_time\"])" +
                      " |> sum()" +
                      " |> group()" +
                      " |> sort(columns: [\"_time\"])";
        var tables = await RunQueryAsync(connectionString, flux);
        return Records(tables).Select(x => new RealTimeChartData
        {
            Transaction = "ActiveUser",
            Time = ToTime(x),
            Value = ToDouble(x.GetValue())
        }).ToList();
    }

    public async Task<string> GetErrorCountAsync(string connectionString, string runId, string samplerType)
    {
        return (await GetFieldSumAsync(connectionString, runId, samplerType, "errorCount")).ToString();
    }

    /// <summary>
    /// Failed samples grouped by request, response code, message and body, with the time of the
    /// latest one.
    /// </summary>
    public async Task<List<RealTimeErrorList>> GetErrorListAsync(string connectionString, string runId, string samplerType)
    {
        string flux = RunFilter(GetBucket(connectionString), samplerType, runId) +
                      " |> filter(fn: (r) => r._field == \"errorCount\" and r._value > 0)";
        var tables = await RunQueryAsync(connectionString, flux);
        return Records(tables)
            .GroupBy(x => new
            {
                RequestName = x.GetValueByKey("requestName")?.ToString(),
                ResponseCode = x.GetValueByKey("responseCode")?.ToString(),
                ErrorMessage = x.GetValueByKey("errorMessage")?.ToString(),
                ErrorResponseBody = x.GetValueByKey("errorResponseBody")?.ToString()
            })
            .Select(g => new RealTimeErrorList
            {
                Time = ToTime(g.OrderBy(x => x.GetTimeInDateTime()).Last()),
                RequestName = g.Key.RequestName,
                ResponseCode = g.Key.ResponseCode,
                ErrorMessage = g.Key.ErrorMessage,
                ErrorResponseBody = g.Key.ErrorResponseBody,
                Count = g.Sum(x => ToDouble(x.GetValue())).ToString()
            })
            .OrderByDescending(x => x.Time)
            .ToList();
    }

    /// <summary>
    /// Percentage of failed samples, two decimals; 0 before the first sample.
    /// </summary>
    public async Task<float> GetErrorRateAsync(string connectionString, string runId, string samplerType)
    {
        double total = await GetFieldSumAsync(connectionString, runId, samplerType, "count");
        double error = await GetFieldSumAsync(connectionString, runId, samplerType, "errorCount");
        return total == 0 ? 0 : (float)Math.Round(error / total * 100, 2);
    }

    public async Task<List<RealTimeResponseCodeList>> GetResponseCodeListAsync(string connectionString, string runId, string samplerType)
    {
        string flux = RunFilter(GetBucket(connectionString), samplerType, runId) +
                      " |> filter(fn: (r) => r._field == \"count\")" +
                      " |> group(columns: [\"responseCode\"])" +
                      " |> sum()";
        var tables = await RunQueryAsync(connectionString, flux);
        return Records(tables).Select(x => new RealTimeResponseCodeList
        {
            ResponseCode = x.GetValueByKey("responseCode")?.ToString(),
            Count = ToDouble(x.GetValue())
        }).ToList();
    }

    /// <summary>
    /// Mean response time (ms) of each listed transaction per 5 seconds.
    /// </summary>
    public async Task<List<RealTimeChartData>> GetResponseTimeTrendAsync(string connectionString, string runId, string samplerType, List<string> transactionList)
    {
        string flux = RunFilter(GetBucket(connectionString), samplerType, runId) +
                      $" |> filter(fn: (r) => r._field == \"responseTime\" and {TransactionFilter(transactionList)})" +
                      " |> group(columns: [\"requestName\"])" +
                      " |> aggregateWindow(every: 5s, fn: mean, createEmpty: false)";
        var tables = await RunQueryAsync(connectionString, flux);
        return Records(tables).Select(x => new RealTimeChartData
        {
            Transaction = x.GetValueByKey("requestName")?.ToString(),
            Time = ToTime(x),
            Value = Math.Round(ToDouble(x.GetValue()), 2)
        }).ToList();
    }

    public async Task<float> GetSuccessRateAsync(string connectionString, string runId, string samplerType)
    {
        double total = await GetFieldSumAsync(connectionString, runId, samplerType, "count");
        double error = await GetFieldSumAsync(connectionString, runId, samplerType, "errorCount");
        return total == 0 ? 0 : (float)Math.Round((total - error) / total * 100, 2);
    }

    public async Task<string> GetTotalCountAsync(string connectionString, string runId, string samplerType)
    {
        return (await GetFieldSumAsync(connectionString, runId, samplerType, "count")).ToString();
    }

    /// <summary>
    /// Samples per second of all transactions, per 5-second window.
    /// </summary>
    public async Task<List<RealTimeChartData>> GetTotalTpsTrendAsync(string connectionString, string runId, string samplerType)
    {
        string flux = RunFilter(GetBucket(connectionString), samplerType, runId) +
                      " |> filter(fn: (r) => r._field == \"count\")" +
                      " |> group()" +
                      " |> aggregateWindow(every: 5s, fn: sum, createEmpty: false)";
        var tables = await RunQueryAsync(connectionString, flux);
        return Records(tables).Select(x => new RealTimeChartData
        {
            Transaction = "Total",
            Time = ToTime(x),
            Value = Math.Round(ToDouble(x.GetValue()) / 5, 2)
        }).ToList();
    }

    /// <summary>
    /// Average samples per second since the run's first sample.
    /// </summary>
    public async Task<string> GetTpsAsync(string connectionString, string runId, string samplerType)
    {
        string filter = RunFilter(GetBucket(connectionString), samplerType, runId) +
                        " |> filter(fn: (r) => r._field == \"count\")" +
                        " |> group()";
        var first = Records(await RunQueryAsync(connectionString, filter + " |> first()")).FirstOrDefault();
        var last = Records(await RunQueryAsync(connectionString, filter + " |> last()")).FirstOrDefault();
        if (first == null || last == null)
        {
            return "0";
        }

        double total = await GetFieldSumAsync(connectionString, runId, samplerType, "count");
        double seconds = Math.Max(1, (last.GetTimeInDateTime().Value - first.GetTimeInDateTime().Value).TotalSeconds);
        return Math.Round(total / seconds, 2).ToString();
    }

    /// <summary>
    /// Samples per second of each listed transaction, per 5-second window.
    /// </summary>
    public async Task<List<RealTimeChartData>> GetTpsTrendAsync(string connectionString, string runId, string samplerType, List<string> transactionList)
    {
        string flux = RunFilter(GetBucket(connectionString), samplerType, runId) +
                      $" |> filter(fn: (r) => r._field == \"count\" and {TransactionFilter(transactionList)})" +
                      " |> group(columns: [\"requestName\"])" +
                      " |> aggregateWindow(every: 5s, fn: sum, createEmpty: false)";
        var tables = await RunQueryAsync(connectionString, flux);
        return Records(tables).Select(x => new RealTimeChartData
        {
            Transaction = x.GetValueByKey("requestName")?.ToString(),
            Time = ToTime(x),
            Value = Math.Round(ToDouble(x.GetValue()) / 5, 2)
        }).ToList();
    }

    #endregion

    #region Blocking forms

    public string GetActiveUser(string connectionString, string runId)
    {
        return Task.Run(async () => await GetActiveUserAsync(connectionString, runId)).Result;
    }

    public List<RealTimeChartData> GetActiveUserTrend(string connectionString, string runId)
    {
        return Task.Run(async () => await GetActiveUserTrendAsync(connectionString, runId)).Result;
    }

    public string GetErrorCount(string connectionString, string runId, string samplerType)
    {
        return Task.Run(async () => await GetErrorCountAsync(connectionString, runId, samplerType)).Result;
    }

    public List<RealTimeErrorList> GetErrorList(string connectionString, string runId, string samplerType)
    {
        return Task.Run(async () => await GetErrorListAsync(connectionString, runId, samplerType)).Result;
    }

    public float GetErrorRate(string connectionString, string runId, string samplerType)
    {
        return Task.Run(async () => await GetErrorRateAsync(connectionString, runId, samplerType)).Result;
    }

    public List<RealTimeChartData> GetResponseTimeTrend(string connectionString, string runId, string samplerType, List<string> transactionList)
    {
        return Task.Run(async () => await GetResponseTimeTrendAsync(connectionString, runId, samplerType, transactionList)).Result;
    }

    public float GetSuccessRate(string connectionString, string runId, string samplerType)
    {
        return Task.Run(async () => await GetSuccessRateAsync(connectionString, runId, samplerType)).Result;
    }

    public string GetTotalCount(string connectionString, string runId, string samplerType)
    {
        return Task.Run(async () => await GetTotalCountAsync(connectionString, runId, samplerType)).Result;
    }

    public List<RealTimeChartData> GetTotalTpsTrend(string connectionString, string runId, string samplerType)
    {
        return Task.Run(async () => await GetTotalTpsTrendAsync(connectionString, runId, samplerType)).Result;
    }

    public string GetTps(string connectionString, string runId, string samplerType)
    {
        return Task.Run(async () => await GetTpsAsync(connectionString, runId, samplerType)).Result;
    }

    public List<RealTimeChartData> GetTpsTrend(string connectionString, string runId, string samplerType, List<string> transactionList)
    {
        return Task.Run(async () => await GetTpsTrendAsync(connectionString, runId, samplerType, transactionList)).Result;
    }

    #endregion
}
