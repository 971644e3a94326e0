/*
 * Wraps a remote HTTP JSON API that reports projects, agents, hosts, CPU use and exceptions. For
 * every call, WhatapClient asks the injected factory for a new client named MyApiClient, adds the
 * token header (plus the project code header for project-scoped calls), and sends a GET to a path
 * appended to WhatApUrl. Most responses are streamed through Newtonsoft.Json into DTO types, some
 * of them declared here. Two endpoints are instead scanned as raw text for a values line, and the
 * CPU usage call splits a values string into CpuValue entries. WhatApUrl is the only shared state
 * and must be set before any call. Eight methods turn every failure, including the BizException
 * they raise for a non-success status, into a logged null, while GetHostTotal and
 * GetHostCpuCoreTotal log and rethrow.
 */
using Newtonsoft.Json;
using Backend.Helpers.Exceptions;
using System.Security.Cryptography;
using Backend.Models.SystemDTO;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
namespace Backend.Helpers.Integration
{
    /// <summary>
    /// Snapshot returned by GetApmSpotDetail. Newtonsoft runs these property initializers before
    /// reading JSON, so the ten counters preset to "0" stay "0" when the response omits them, while
    /// the other string properties stay null.
    /// </summary>
    public class WhatapSpotDetail
    {
        public string act_agent { get; set; } = "0";
        public string inact_agent { get; set; } = "0";
        public string host { get; set; } = "0";
        public string cpucore { get; set; } = "0";
        public string txcount { get; set; } = "0";
        public string tps { get; set; } = "0";
        public string user { get; set; } = "0";
        public string actx { get; set; } = "0";
        public string rtime { get; set; } = "0";
        public string cpu { get; set; } = "0";
        /// <summary>
        /// Only numeric member; an absent key leaves it at 0.
        /// </summary>
        public int pcode { get; set; }
        public string threadpool_active { get; set; }
        public string threadpool_queue { get; set; }
        public string dbconn_total { get; set; }
        public string dbconn_act { get; set; }
        public string dbconn_idle { get; set; }
        public string act_method { get; set; }
        public string act_sql { get; set; }
        public string act_httpc { get; set; }
        public string act_dbc { get; set; }
        public string act_socket { get; set; }
        public string apdex { get; set; }
    }

    /// <summary>
    /// Result of GetApmExceptionHistory, deserialized whole from the response. records starts as an
    /// empty list and the counts start at 0, so a body missing those keys still yields a non-null
    /// list and zero counts.
    /// </summary>
    public class WhatApExceptionHistory
    {
        public string ProjectCode { get; set; } = string.Empty;
        public string ProjectName { get; set; } = string.Empty;
        public List<ExceptionDetail> records { get; set; } = new List<ExceptionDetail>();
        public int total { get; set; } = 0;
        public int retrievedTotal { get; set; } = 0;
    }

    /// <summary>
    /// One entry of WhatApExceptionHistory.records, filled by Newtonsoft by matching JSON keys to
    /// these property names.
    /// </summary>
    public class ExceptionDetail
    {
        /// <summary>
        /// onodes, okinds and oids each start as a one-element list holding 0, so a record without
        /// these keys still has one element in each; onodesNames and onames have no initializer and
        /// stay null when absent.
        /// </summary>
        public List<int> onodes { get; set; } = [0];
        public List<int> okinds { get; set; } = [0];
        public List<int> oids { get; set; } = [0];
        public List<string> okindNames { get; set; } = new List<string>();
        public int classHash { get; set; }
        public string msg { get; set; }
        public string errorSnapId { get; set; }
        public int count { get; set; }
        public int serviceHash { get; set; }
        public List<string> onodesNames { get; set; }
        public string service { get; set; }
        public string snapSeq { get; set; }
        public long time { get; set; }
        public List<string> onames { get; set; }
        [JsonPropertyName("class")] // "class" 속성 이름 명시
        public string className { get; set; }
    }

    /// <summary>
    /// System.Text.Json converter for a string property that must accept any JSON value. It parses
    /// the current value into a JsonDocument and returns that element's raw JSON text, so an object
    /// such as {"a":1} arrives as the string {"a":1} instead of failing to bind.
    /// </summary>
    public class ValuesToStringConverter : System.Text.Json.Serialization.JsonConverter<string>
    {
        public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // ParseValue moves the reader past the whole value, as a converter's Read must; the
            // using block disposes the pooled document once the raw text has been copied out.
            using (var doc = JsonDocument.ParseValue(ref reader))
            {
                var root = doc.RootElement;
                return root.GetRawText();
            }
        }

        /// <summary>
        /// Only reading is implemented; serializing a property through this converter throws
        /// NotSupportedException.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }



    /// <summary>
    /// One server/usage pair produced by GetServerCpuUsage from the values string; CpuUsage already
    /// holds the number formatted to two decimals.
    /// </summary>
    public class CpuValue
    {
        public string Server { get; set; }
        public string CpuUsage { get; set; }
    }
    /// <summary>
    /// Holds no HTTP state of its own: each method asks the factory for a new MyApiClient instance.
    /// Headers added to DefaultRequestHeaders therefore belong to that one request and cannot pile
    /// up across calls.
    /// </summary>
    public class WhatapClient : IDisposable, IWhatapClient
    {
        /// <summary>
        /// Static NLog logger shared by all instances; every method logs its failures here, and the
        /// two curl-style debug lines mask the token.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IHttpClientFactory _httpClientFactory;
        bool IsDisposed = false;
        public WhatapClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }
        /// <summary>
        /// Base address that each endpoint path is appended to by plain string concatenation, so it
        /// must be set before the first call; a trailing slash here would put a double slash into
        /// every path.
        /// </summary>
        public string WhatApUrl { get; set; }
        /// <summary>
        /// Account-level call: only the account token header is sent, with no project code, and the
        /// body is streamed into ProjectList. Any exception, including the BizException raised
        /// below for a non-success status, is caught, logged with its stack trace and turned into
        /// null, so callers must check for null.
        /// </summary>
        public async Task<ProjectList> GetProjectInfo(string accountApiToken)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                // The client was created for this call, so adding the header cannot collide with a
                // value left over from an earlier request.
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", accountApiToken);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/api/json/projects");

                string url = builder.ToString();
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    // The body is logged before throwing because the BizException message carries
                    // only the method name, not the server's reply.
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetProjectInfo Error Message:" + error);
                    // Caught by this method's own catch block, so it never reaches the caller; it
                    // only routes the failure to the null return.
                    throw new BizException("GetProjectInfo Query API 호출 시 오류가 발생했습니다.");
                }

                // Streaming into a JsonTextReader lets Newtonsoft parse the body without first
                // buffering it as one string.
                var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                JsonSerializer serializer = JsonSerializer.CreateDefault();

                StreamReader streamReader = new StreamReader(stream);
                var summary = serializer.Deserialize<ProjectList>(new JsonTextReader(streamReader));
                // Reads Data.Count only for the debug log; a body that deserializes to null throws
                // here, and the catch turns that into a null result.
                _logger.Debug("GetProjectInfo:" + summary.Data.Count.ToString());
                return summary;
            }
            catch (Exception ex)
            {
                _logger.Error("GetProjectInfo Error : " + ex.Message + "\r\n " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Project-scoped: both the project token and the project code headers are sent, and the
        /// agent list is deserialized into AgentList. Failure handling matches GetProjectInfo: null
        /// on any error.
        /// </summary>
        public async Task<AgentList> GetAgentInfo(string projectApiToken, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/json/agents");

                string url = builder.ToString();
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetAgentInfo Error Message:" + error);
                    throw new BizException("GetAgentInfo Query API 호출 시 오류가 발생했습니다.");
                }

                var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                JsonSerializer serializer = JsonSerializer.CreateDefault();

                StreamReader streamReader = new StreamReader(stream);
                var summary = serializer.Deserialize<AgentList>(new JsonTextReader(streamReader));
                _logger.Debug("GetAgentInfo:" + summary.Data.Count.ToString());
                return summary;
            }
            catch (Exception ex)
            {
                _logger.Error("GetAgentInfo Error : " + ex.Message + "\r\n " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Same request pattern against the spot endpoint under /open/json, returning AgentSpot;
        /// GetApmSpotDetail uses a different path, /open/api/json/spot, and maps into
        /// WhatapSpotDetail.
        /// </summary>
        public async Task<AgentSpot> GetAgentSpotInfo(string projectApiToken, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/json/spot");

                string url = builder.ToString();
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetAgentSpotInfo Error Message:" + error);
                    throw new BizException("GetAgentSpotInfo Query API 호출 시 오류가 발생했습니다.");
                }

                var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                JsonSerializer serializer = JsonSerializer.CreateDefault();

                StreamReader streamReader = new StreamReader(stream);
                var summary = serializer.Deserialize<AgentSpot>(new JsonTextReader(streamReader));
                _logger.Debug("GetAgentSpotInfo:" + summary.Host);
                return summary;
            }
            catch (Exception ex)
            {
                _logger.Error("GetAgentSpotInfo Error : " + ex.Message + "\r\n " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns a single integer with no DTO by scanning the raw body line by line. Unlike the
        /// deserializing methods, it logs failures and rethrows them, so a non-success status
        /// reaches the caller as a BizException and a malformed number as a parse exception.
        /// </summary>
        public async Task<int> GetHostTotal(string projectApiToken, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/json/host");

                string url = builder.ToString();
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetHostTotal Error Message:" + error);
                    throw new BizException("GetHostTotal Query API 호출 시 오류가 발생했습니다.");
                }

                var result = await httpResponseMessage.Content.ReadAsStringAsync();

                _logger.Debug("GetHostTotal:" + result);
                if (!string.IsNullOrEmpty(result))
                {
                    // Relies on the body being split across lines with the values entry on its own
                    // line; the first line containing the text values wins.
                    var temp = result.Split('\n');

                    foreach (var line in temp)
                    {
                        if (line.Contains("values"))
                        {
                            // Takes the text after the first colon, strips quotes and a trailing
                            // comma, and parses it. For the line "values":12, the piece 12,
                            // becomes 12, and for "values":"7" the quotes are trimmed to give 7;
                            // int.Parse also allows surrounding whitespace.
                            return int.Parse(line.Split(':')[1].Trim('"').TrimEnd(','));
                        }
                    }
                }

                // Reached when the body is empty or has no values line, so a zero result can also
                // mean that no data came back.
                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error("GetHostTotal Error : " + ex.Message + "\r\n " + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Same line-scanning approach as GetHostTotal, against the cpucore endpoint, with the same
        /// rethrow behaviour and the same zero fallback.
        /// </summary>
        public async Task<int> GetHostCpuCoreTotal(string projectApiToken, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/json/cpucore");

                string url = builder.ToString();
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetHostCpuCoreTotal Error Message:" + error);
                    throw new BizException("GetHostCpuCoreTotal Query API 호출 시 오류가 발생했습니다.");
                }

                var result = await httpResponseMessage.Content.ReadAsStringAsync();

                _logger.Debug("GetHostCpuCoreTotal:" + result);
                if (!string.IsNullOrEmpty(result))
                {
                    var temp = result.Split('\n');

                    foreach (var line in temp)
                    {
                        if (line.Contains("values"))
                        {
                            // For example, "values":"48" yields "48" after the split and trims,
                            // then 48.
                            return int.Parse(line.Split(':')[1].Trim('"').TrimEnd(','));
                        }
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error("GetHostCpuCoreTotal Error : " + ex.Message + "\r\n " + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Fetches the server list into ServerList; the debug line reads Pname, so a null
        /// deserialization result falls into the catch and comes back as null.
        /// </summary>
        public async Task<ServerList> GetServerInfo(string projectApiToken, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/json/sm_servers");
                string url = builder.ToString();

                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetServerInfo Error Message:" + error);
                    throw new BizException("GetServerInfo Query API 호출 시 오류가 발생했습니다.");
                }

                var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                JsonSerializer serializer = JsonSerializer.CreateDefault();

                StreamReader streamReader = new StreamReader(stream);
                var summary = serializer.Deserialize<ServerList>(new JsonTextReader(streamReader));
                _logger.Debug("GetServerInfo:" + summary.Pname);
                return summary;
            }
            catch (Exception ex)
            {
                _logger.Error("GetServerInfo Error : " + ex.Message + "\r\n " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Deserializes the infra CPU response, then expands its Values string, which holds a JSON
        /// object as text, into CpuUsageList entries. Any failure, including a parse error in a
        /// single entry, discards the whole result and returns null.
        /// </summary>
        public async Task<ServerCpuUsageList> GetServerCpuUsage(string projectApiToken, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/json/infra_cpu");

                string url = builder.ToString();
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetServerCpuUsage Error Message:" + error);
                    throw new BizException("GetServerCpuUsage Query API 호출 시 오류가 발생했습니다.");
                }

                var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                JsonSerializer serializer = JsonSerializer.CreateDefault();

                StreamReader streamReader = new StreamReader(stream);
                var summary = serializer.Deserialize<ServerCpuUsageList>(new JsonTextReader(streamReader));
                _logger.Debug("GetServerCpuUsage:" + summary.Pname);
                if (summary.Values.Length > 0)
                {
                    // Splitting on commas and then colons requires that server names contain
                    // neither: {"web1":12.5,"web2":3} splits into {"web1":12.5 and "web2":3}.
                    var serverCpuList = summary.Values.Split(',');
                    foreach (var serverCpu in serverCpuList)
                    {
                        var cpuValue = new CpuValue();
                        // The server name is the part before the colon with quotes removed and the
                        // leading brace trimmed, so {"web1" becomes web1.
                        cpuValue.Server = serverCpu.Split(':')[0].Replace("\"", "").TrimStart('{');
                        // Usage is the part after the colon with a closing brace trimmed, parsed
                        // as float and formatted with F2: 12.5 becomes "12.50" and 3} becomes
                        // "3.00". float.Parse without a culture follows the current culture's
                        // decimal separator.
                        cpuValue.CpuUsage = float.Parse(serverCpu.Split(':')[1].TrimEnd('}')).ToString("F2");
                        summary.CpuUsageList.Add(cpuValue);
                    }
                }
                return summary;
            }
            catch (Exception ex)
            {
                _logger.Error("GetServerCpuUsage Error : " + ex.Message + "\r\n " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Historical server statistics for the object id oid over a time window. startTime and
        /// endTime are strings converted by Util.ConvertToUnixTimestamp before they go into the
        /// query.
        /// </summary>
        public async Task<ServerStatistics> GetServerCpuUsageHistory(string projectApiToken, string startTime, string endTime, int oid, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/json/stat/sm_stat");
                // Appending the literal 000 multiplies each converted value by 1000 as text, so
                // 1000 becomes 1000000; filter=s5 and oid are passed through unchanged.
                builder.Query = $"stime={Util.ConvertToUnixTimestamp(startTime)}000&etime={Util.ConvertToUnixTimestamp(endTime)}000&filter=s5&oid={oid}";

                string url = builder.ToString();
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetServerCpuUsageHistory Error Message:" + error);
                    throw new BizException("GetServerCpuUsageHistory Query API 호출 시 오류가 발생했습니다.");
                }

                var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                JsonSerializer serializer = JsonSerializer.CreateDefault();

                StreamReader streamReader = new StreamReader(stream);
                var summary = serializer.Deserialize<ServerStatistics>(new JsonTextReader(streamReader));
                // Counts servers only for the debug log; a null result throws here and comes back
                // from the catch as null.
                _logger.Debug("ServerCpuUsageHistory:" + summary.servers.Count.ToString());
                return summary;
            }
            catch (Exception ex)
            {
                _logger.Error("GetServerCpuUsageHistory Error : " + ex.Message + "\r\n " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Calls /open/api/json/spot and returns WhatapSpotDetail, whose "0" defaults fill any
        /// counters the response leaves out; null on any error.
        /// </summary>
        public async Task<WhatapSpotDetail> GetApmSpotDetail(string projectApiToken, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder(WhatApUrl + "/open/api/json/spot");

                string url = builder.ToString();
                // Logs a curl command that reproduces the request, with the token replaced by ***
                // while the project code and full URL appear as sent.
                _logger.Debug($"GetApmSpotDetail : curl -L -w \"\\n\" -H \"x-whatap-token:***\" -H \"x-whatap-pcode:{projectCode}\" \"{url}\"");
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetApmSpotDetail Error Message:" + error);
                    throw new BizException("GetApmSpotDetail Query API 호출 시 오류가 발생했습니다.");
                }

                var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                JsonSerializer serializer = JsonSerializer.CreateDefault();

                StreamReader streamReader = new StreamReader(stream);
                var summary = serializer.Deserialize<WhatapSpotDetail>(new JsonTextReader(streamReader));

                return summary;
            }
            catch (Exception ex)
            {
                _logger.Error("GetApmSpotDetail Error : " + ex.Message + "\r\n " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Exception history between startTime and endTime. The two timestamps are path segments
        /// rather than query parameters, each with 000 appended as in GetServerCpuUsageHistory.
        /// </summary>
        public async Task<WhatApExceptionHistory> GetApmExceptionHistory(string projectApiToken, string startTime, string endTime, string projectCode)
        {
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("MyApiClient");
                httpClient.DefaultRequestHeaders.Add("x-whatap-token", projectApiToken);
                httpClient.DefaultRequestHeaders.Add("x-whatap-pcode", projectCode);

                UriBuilder builder = new UriBuilder($"{WhatApUrl}/open/api/json/exception/{Util.ConvertToUnixTimestamp(startTime)}000/{Util.ConvertToUnixTimestamp(endTime)}000");

                string url = builder.ToString();
                _logger.Debug($"GetApmExceptionHistory : curl -L -w \"\\n\" -H \"x-whatap-token:***\" -H \"x-whatap-pcode:{projectCode}\" \"{url}\"");
                using HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var error = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Error("GetApmExceptionHistory Error Message:" + error);
                    throw new BizException("GetApmExceptionHistory Query API 호출 시 오류가 발생했습니다.");
                }

                var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                JsonSerializer serializer = JsonSerializer.CreateDefault();

                StreamReader streamReader = new StreamReader(stream);
                // records, total and retrievedTotal are filled straight from matching keys;
                // ProjectCode and ProjectName keep their empty defaults unless the body carries
                // keys with those names.
                var summary = serializer.Deserialize<WhatApExceptionHistory>(new JsonTextReader(streamReader));

                return summary;
            }
            catch (Exception ex)
            {
                _logger.Error("GetApmExceptionHistory Error : " + ex.Message + "\r\n " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Nothing needs releasing because every HttpClient is scoped to a single call, so disposal
        /// only records that it happened.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Makes a second Dispose call return at once.
            if (IsDisposed) return;
            IsDisposed = true;
        }
    }
}
