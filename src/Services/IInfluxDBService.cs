/*
 * Declares access to an InfluxDB store: bucket and organization lookups, a host list, CPU usage
 * for a server over a time window, and live test metrics. The live metrics are keyed by a
 * connection string, a run id and, for all but the active-user figures, a sampler type. Most
 * metrics come in pairs, a Task-returning method and a blocking method with the same parameters.
 * The response code list exists only in the async form. Counts come back as strings and rates as
 * floats. The two generic members hand a caller's delegate the client library's query or write
 * API.
 */
using Backend.Models.InfluxdDBDTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IInfluxDBService
    {
        Task<bool> CreateBucketAsync(string orgId);
        Task<BucketList> GetBucketAsync();
        Task<double> GetCpuUsageAsync(string server, string startTime, string endTime);
        Task<List<string>> GetHostListAsync();
        Task<OrgList> GetOrgAsync();
        /// <summary>
        /// Runs a caller-supplied query. The delegate receives a QueryApi and returns a Task of T,
        /// the same type this method returns.
        /// </summary>
        Task<T> QueryAsync<T>(System.Func<InfluxDB.Client.QueryApi, Task<T>> action);
        /// <summary>
        /// Counterpart for writes. The delegate receives a WriteApi and returns nothing, so the
        /// awaited Task carries no value back.
        /// </summary>
        Task WriteAsync(System.Action<InfluxDB.Client.WriteApi> action);
        Task<string> GetActiveUserAsync(string connectionString, string runId);
        Task<List<RealTimeChartData>> GetActiveUserTrendAsync(string connectionString, string runId);
        Task<string> GetErrorCountAsync(string connectionString, string runId, string samplerType);
        Task<List<RealTimeErrorList>> GetErrorListAsync(string connectionString, string runId, string samplerType);
        Task<float> GetErrorRateAsync(string connectionString, string runId, string samplerType);
        Task<List<RealTimeResponseCodeList>> GetResponseCodeListAsync(string connectionString, string runId, string samplerType);
        /// <summary>
        /// The response-time and per-transaction TPS trends also take a list of transaction names,
        /// while the total TPS trend takes none.
        /// </summary>
        Task<List<RealTimeChartData>> GetResponseTimeTrendAsync(string connectionString, string runId, string samplerType, List<string> transactionList);
        Task<float> GetSuccessRateAsync(string connectionString, string runId, string samplerType);
        Task<string> GetTotalCountAsync(string connectionString, string runId, string samplerType);
        Task<List<RealTimeChartData>> GetTotalTpsTrendAsync(string connectionString, string runId, string samplerType);
        Task<string> GetTpsAsync(string connectionString, string runId, string samplerType);
        Task<List<RealTimeChartData>> GetTpsTrendAsync(string connectionString, string runId, string samplerType, List<string> transactionList);

        /// <summary>
        /// Blocking counterparts of the methods above, with the same parameters. There is no
        /// synchronous response code list.
        /// </summary>
        string GetActiveUser(string connectionString, string runId);
        List<RealTimeChartData> GetActiveUserTrend(string connectionString, string runId);
        string GetErrorCount(string connectionString, string runId, string samplerType);
        List<RealTimeErrorList> GetErrorList(string connectionString, string runId, string samplerType);
        float GetErrorRate(string connectionString, string runId, string samplerType);
        List<RealTimeChartData> GetResponseTimeTrend(string connectionString, string runId, string samplerType, List<string> transactionList);
        float GetSuccessRate(string connectionString, string runId, string samplerType);
        string GetTotalCount(string connectionString, string runId, string samplerType);
        List<RealTimeChartData> GetTotalTpsTrend(string connectionString, string runId, string samplerType);
        string GetTps(string connectionString, string runId, string samplerType);
        List<RealTimeChartData> GetTpsTrend(string connectionString, string runId, string samplerType, List<string> transactionList);
    }
}
