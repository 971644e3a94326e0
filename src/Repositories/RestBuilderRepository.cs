using System.Data;
using System.Security;
using System.Text;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Models;
using Backend.Models.RestBuilderDTO;
using Backend.Models.SystemDTO;
using Backend.Models.TestDTO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using static Backend.Helpers.Util;
using QueryString = Backend.Models.SystemDTO.QueryString;

namespace Backend.Repositories;

/// <summary>
/// REST steps in APIRUN_REST_BUILDER, owned by a service (SERVICE_ID, testType "0"), a performance
/// test (TEST_ID, "1") or a scenario test (SCENARIO_TEST_ID, "2"); an unlinked owner id is -1.
/// The request definition (a HAR document) is stored Base64-encoded in jsonstring. ParamData holds
/// comma-separated data-file entries "name;...;csvPath;column;mode". Every statement binds its
/// values as parameters. The URL and body substitutions are the ones the scheduled runs use
/// (QuartzRepository).
/// </summary>
public class RestBuilderRepository : IRestBuilderRepository
{
    private readonly ILogger<RestBuilderRepository> _logger;
    private readonly IMySqldbConnect _dbContext;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly ISystemRepository _systemRepository;
    private readonly ITestRepository _testRepository;
    private readonly IFileRepository _fileRepository;
    private readonly IQuartzRepository _quartzRepository;
    private readonly IMessageReplayRepository _messageReplayRepository;

    private const string Columns = "REST_BUILDER_ID AS id, stepno, step, apitype, url, baseuri, jsonstring, binaryfile, paramdata, variable, verification, status, VERSION, TEST_ID, SERVICE_ID, SCENARIO_TEST_ID";

    public RestBuilderRepository(ILogger<RestBuilderRepository> logger, IMySqldbConnect dbContext, IHttpContextAccessor httpContextAccessor,
        IWebHostEnvironment webHostEnvironment, ISystemRepository systemRepository, ITestRepository testRepository, IFileRepository fileRepository,
        Backend.Helpers.Integration.IWhatapClient whatapClient, IMessageReplayRepository messageReplayRepository)
    {
        _messageReplayRepository = messageReplayRepository;
        _logger = logger;
        _dbContext = dbContext;
        _httpContextAccessor = httpContextAccessor;
        _webHostEnvironment = webHostEnvironment;
        _systemRepository = systemRepository;
        _testRepository = testRepository;
        _fileRepository = fileRepository;
        _quartzRepository = new QuartzRepository(whatapClient);
    }

    #region Helpers

    /// <summary>
    /// Runs one SELECT with bound parameters on the shared connection and closes it again.
    /// </summary>
    private async Task<DataTable> SelectAsync(string statement, Dictionary<string, object> parameters)
    {
        DataTable dt = new DataTable();

        await _dbContext.OpenConnection();

        try
        {
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                command.CommandText = statement;

                foreach (var parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }

                using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                {
                    await adapter.FillAsync(dt);
                }
            }
        }
        finally
        {
            await _dbContext.CloseConnection();
        }

        return dt;
    }

    private async Task<string> CountAsync(string statement, Dictionary<string, object> parameters)
    {
        using DataTable dt = await SelectAsync(statement, parameters);
        return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "0";
    }

    /// <summary>
    /// Owner column of a test type: "0" service, "1" performance test, "2" scenario test.
    /// </summary>
    private static string OwnerColumn(string testType)
    {
        return testType switch
        {
            "0" => "SERVICE_ID",
            "1" => "TEST_ID",
            "2" => "SCENARIO_TEST_ID",
            _ => throw new BadRequestException("테스트 유형이 올바르지 않습니다.")
        };
    }

    /// <summary>
    /// One step row, read the way the scheduled runs read it: the URL with {BaseUri} resolved, the
    /// request JSON decoded, and headers, query strings, body and method taken from the first HAR
    /// entry.
    /// </summary>
    private static RestBuilder ToRestBuilder(DataRow row)
    {
        RestBuilder rb = new RestBuilder();
        rb.Id = row["id"].ToString();
        rb.StepNo = row["stepno"].ToString();
        rb.Step = row["step"].ToString();
        rb.ApiType = row["apitype"].ToString();
        rb.Url = row["url"].ToString();
        rb.BaseUri = new Uri(row["baseuri"].ToString());
        rb.RealUrl = new Uri(rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));
        rb.TestUrl = rb.RealUrl;
        rb.JsonString = Util.DecodeMessageFromBase64(row["jsonstring"].ToString());
        rb.BinaryFile = row["binaryfile"].ToString();
        rb.ParamData = row["paramdata"].ToString();
        rb.Variable = row["variable"].ToString();
        rb.Verification = row["verification"].ToString();
        rb.Status = row["status"].ToString();
        rb.Version = row["VERSION"].ToString();
        rb.Test_Id = row["TEST_ID"].ToString();
        rb.Service_Id = row["SERVICE_ID"].ToString();
        rb.ScenarioTest_Id = row["SCENARIO_TEST_ID"].ToString();
        rb.Server = GetServerInfo(rb.RealUrl);

        HttpRoot jsonObject = JsonConvert.DeserializeObject<HttpRoot>(rb.JsonString) ?? new HttpRoot();
        rb.QueryStrings = new List<QueryString>();
        if (jsonObject.log.entries.Count > 0)
        {
            rb.RequestHeaders = jsonObject.log.entries[0].request.headers;
            rb.QueryStrings = jsonObject.log.entries[0].request.queryString;
            rb.PostDataDb = jsonObject.log.entries[0].request.postData?.text;
            rb.Method = jsonObject.log.entries[0].request.method;
            // The designer and the runner read the headers as "type:name:value" joined by '@'.
            rb.RequestHeader = string.Join("@", rb.RequestHeaders.Select(h => $"{h.type}:{h.name}:{h.value}"));

            foreach (Header item in jsonObject.log.entries[0].request.headers)
            {
                if (item.name == "Content-Type")
                    rb.ContentType = item.value;
            }
        }

        rb.Modified = false;
        rb.NewType = false;

        return rb;
    }

    /// <summary>
    /// The stored request (HAR) of a step. A step edited through the REST builder carries its
    /// request as fields: method, headers "type:name:value" joined by '@', query parameters and
    /// form fields "name:value:comment:parameter" joined by ',', and the body.
    /// </summary>
    private static string ToJsonString(RestBuilder rb)
    {
        if (!string.IsNullOrEmpty(rb.JsonString))
            return rb.JsonString;

        Request request = new Request { method = rb.Method, url = rb.Url };
        foreach (string h in (rb.RequestHeader ?? string.Empty).Split('@', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = h.Split(':', 3);
            if (parts.Length == 3)
                request.headers.Add(new Header { type = parts[0], name = parts[1], value = parts[2] });
        }
        foreach (string q in (rb.QueryParam ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = q.Split(':');
            QueryString queryString = new QueryString { name = parts[0], value = parts.Length > 1 ? parts[1] : string.Empty };
            if (parts.Length > 2) queryString.comment = parts[2];
            if (parts.Length > 3) queryString.parameter = parts[3];
            request.queryString.Add(queryString);
        }
        request.postData.text = rb.PostDataDb;
        request.postData.mimeType = request.headers.FirstOrDefault(h => h.name == "Content-Type")?.value;

        HttpRoot httpRoot = new HttpRoot();
        httpRoot.log.entries.Add(new Entry { request = request });
        return JsonConvert.SerializeObject(httpRoot);
    }

    /// <summary>
    /// Scheme, host and port of the URL.
    /// </summary>
    private static string GetServerInfo(Uri url)
    {
        return url.GetLeftPart(UriPartial.Authority);
    }

    private async Task<RestBuilder> GetOneAsync(string where, Dictionary<string, object> parameters)
    {
        using DataTable dt = await SelectAsync($"SELECT {Columns} FROM APIRUN_REST_BUILDER WHERE {where} ORDER BY REST_BUILDER_ID LIMIT 1", parameters);
        return dt.Rows.Count > 0 ? ToRestBuilder(dt.Rows[0]) : new RestBuilder();
    }

    /// <summary>
    /// The data-file entries of the steps: each "name;...;csvPath;column;mode" split on ';'.
    /// </summary>
    private static IEnumerable<string[]> ParamEntries(IEnumerable<RestBuilder> rbList)
    {
        return rbList.Where(x => !string.IsNullOrEmpty(x.ParamData))
                     .SelectMany(x => x.ParamData.Split(','))
                     .Select(x => x.Split(';'))
                     .Where(x => x.Length > 2);
    }

    #endregion

    public async Task<string> AddAsync(RestBuilder restBuilder)
    {
        _logger.LogInformation("AddAsync : Started");

        string id = "0";

        await _dbContext.OpenConnection();

        using (MySqlCommand command = _dbContext.Connection.CreateCommand())
        {
            using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = transaction;

                try
                {
                    command.CommandText = "INSERT INTO APIRUN_REST_BUILDER(TEST_ID, SERVICE_ID, SCENARIO_TEST_ID, stepno, step, apitype, url, baseuri, jsonstring, binaryfile, paramdata, variable, verification, status, VERSION, CREATED_DATE) " +
                                          "VALUES(@testId, @serviceId, @scenarioTestId, @stepNo, @step, @apiType, @url, @baseUri, @jsonString, @binaryFile, @paramData, @variable, @verification, @status, @version, @createdDate)";
                    command.Parameters.AddWithValue("@testId", restBuilder.Test_Id);
                    command.Parameters.AddWithValue("@serviceId", restBuilder.Service_Id);
                    command.Parameters.AddWithValue("@scenarioTestId", restBuilder.ScenarioTest_Id);
                    command.Parameters.AddWithValue("@stepNo", restBuilder.StepNo);
                    command.Parameters.AddWithValue("@step", restBuilder.Step ?? string.Empty);
                    command.Parameters.AddWithValue("@apiType", restBuilder.ApiType ?? string.Empty);
                    command.Parameters.AddWithValue("@url", restBuilder.Url ?? string.Empty);
                    command.Parameters.AddWithValue("@baseUri", restBuilder.BaseUri.ToString().TrimEnd('/'));
                    command.Parameters.AddWithValue("@jsonString", Util.EncodeMessageToBase64(ToJsonString(restBuilder)));
                    command.Parameters.AddWithValue("@binaryFile", restBuilder.BinaryFile ?? string.Empty);
                    command.Parameters.AddWithValue("@paramData", restBuilder.ParamData ?? string.Empty);
                    command.Parameters.AddWithValue("@variable", restBuilder.Variable ?? string.Empty);
                    command.Parameters.AddWithValue("@verification", restBuilder.Verification ?? string.Empty);
                    command.Parameters.AddWithValue("@status", restBuilder.Status ?? string.Empty);
                    command.Parameters.AddWithValue("@version", restBuilder.Version ?? string.Empty);
                    command.Parameters.AddWithValue("@createdDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));

                    _logger.LogInformation("AddAsync statement : " + command.CommandText);

                    await command.ExecuteNonQueryAsync();

                    command.Parameters.Clear();
                    command.CommandText = "SELECT LAST_INSERT_ID()";
                    id = (await command.ExecuteScalarAsync()).ToString();

                    await transaction.CommitAsync();

                    _logger.LogInformation("AddAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("AddAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    await transaction.RollbackAsync();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
        }

        return id;
    }

    /// <summary>
    /// Writes into the named project's database instead of the current request's.
    /// </summary>
    public async Task<string> AddAsync(string projectName, RestBuilder restBuilder)
    {
        _dbContext.ProjectName = projectName;
        return await AddAsync(restBuilder);
    }

    public async Task<bool> DeleteAsync(string step, string id)
    {
        _logger.LogInformation("DeleteAsync : Started");

        await _dbContext.OpenConnection();

        using (MySqlCommand command = _dbContext.Connection.CreateCommand())
        {
            using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = transaction;

                try
                {
                    command.CommandText = "DELETE FROM APIRUN_REST_BUILDER WHERE REST_BUILDER_ID = @id AND step = @step";
                    command.Parameters.AddWithValue("@id", id);
                    command.Parameters.AddWithValue("@step", step);

                    _logger.LogInformation("DeleteAsync statement : " + command.CommandText);

                    await command.ExecuteNonQueryAsync();
                    await transaction.CommitAsync();

                    _logger.LogInformation("DeleteAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeleteAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    await transaction.RollbackAsync();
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

    public async Task<RestBuilder> GetByStepAsync(string step, string id)
    {
        return await GetOneAsync("REST_BUILDER_ID = @id AND step = @step", new Dictionary<string, object> { { "@id", id }, { "@step", step } });
    }

    public async Task<RestBuilder> GetByIdAsync(string id)
    {
        return await GetOneAsync("REST_BUILDER_ID = @id", new Dictionary<string, object> { { "@id", id } });
    }

    public async Task<RestBuilder> GetByServiceIdAsync(string serviceId, string step)
    {
        return await GetOneAsync("SERVICE_ID = @id AND step = @step", new Dictionary<string, object> { { "@id", serviceId }, { "@step", step } });
    }

    public async Task<RestBuilder> GetByTestIdAsync(string testId, string step)
    {
        return await GetOneAsync("TEST_ID = @id AND step = @step", new Dictionary<string, object> { { "@id", testId }, { "@step", step } });
    }

    public async Task<RestBuilder> GetByScenarioTestIdAsync(string scenarioTestId, string step)
    {
        return await GetOneAsync("SCENARIO_TEST_ID = @id AND step = @step", new Dictionary<string, object> { { "@id", scenarioTestId }, { "@step", step } });
    }

    /// <summary>
    /// The steps of one or more owners (comma-separated ids) in run order; with initEnabled the
    /// common pre-processing steps (owner id 0) come first. The dictionary maps each data-file
    /// parameter of those steps to its CSV path.
    /// </summary>
    public async Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetRestBuilderAllAsync(string id, string testType, bool initEnabled)
    {
        _logger.LogInformation("GetRestBuilderAllAsync : Started");

        // testType "3" replays the recorded messages of a RUN_ID.
        if (testType == "3")
        {
            return await _messageReplayRepository.GetMessageReplayAllAync(id);
        }

        List<RestBuilder> rbList = new List<RestBuilder>();
        Dictionary<string, string> csvDic = new Dictionary<string, string>();

        try
        {
            string column = OwnerColumn(testType);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<string> names = new List<string>();

            if (initEnabled)
            {
                names.Add("0");
            }

            string[] ids = id.Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                names.Add("@id" + i);
                parameters.Add("@id" + i, ids[i].Trim());
            }

            string statement = $"SELECT {Columns} FROM APIRUN_REST_BUILDER WHERE {column} IN ({string.Join(",", names)}) ORDER BY {column}, stepno";

            _logger.LogInformation("GetRestBuilderAllAsync statement : " + statement);

            using (DataTable dt = await SelectAsync(statement, parameters))
            {
                foreach (DataRow row in dt.Rows)
                {
                    rbList.Add(ToRestBuilder(row));
                }
            }

            foreach (string[] entry in ParamEntries(rbList))
            {
                csvDic[entry[0]] = entry[2];
            }

            _logger.LogInformation("GetRestBuilderAllAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetRestBuilderAllAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return new Tuple<List<RestBuilder>, Dictionary<string, string>>(rbList, csvDic);
    }

    /// <summary>
    /// Updates one step and, in the same transaction, marks its service automated when the step
    /// passed, or its test or scenario test when every one of their steps has passed.
    /// </summary>
    public async Task<bool> UpdateAsync(string id, RestBuilder rb)
    {
        _logger.LogInformation("UpdateAsync : Started");

        string now = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

        await _dbContext.OpenConnection();

        using (MySqlCommand command = _dbContext.Connection.CreateCommand())
        {
            using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = transaction;

                try
                {
                    command.CommandText = "UPDATE APIRUN_REST_BUILDER SET url = @url, stepno = @stepNo, step = @step, apitype = @apiType, baseuri = @baseUri, jsonstring = @jsonString, binaryfile = @binaryFile, paramdata = @paramData, variable = @variable, verification = @verification, status = @status, TEST_ID = @testId, SERVICE_ID = @serviceId, SCENARIO_TEST_ID = @scenarioTestId, UPDATED_DATE = @updatedDate, VERSION = @version WHERE REST_BUILDER_ID = @id";
                    command.Parameters.AddWithValue("@url", rb.Url ?? string.Empty);
                    command.Parameters.AddWithValue("@stepNo", rb.StepNo);
                    command.Parameters.AddWithValue("@step", rb.Step ?? string.Empty);
                    command.Parameters.AddWithValue("@apiType", rb.ApiType ?? string.Empty);
                    command.Parameters.AddWithValue("@baseUri", rb.BaseUri.ToString().TrimEnd('/'));
                    command.Parameters.AddWithValue("@jsonString", Util.EncodeMessageToBase64(ToJsonString(rb)));
                    command.Parameters.AddWithValue("@binaryFile", rb.BinaryFile ?? string.Empty);
                    command.Parameters.AddWithValue("@paramData", rb.ParamData ?? string.Empty);
                    command.Parameters.AddWithValue("@variable", rb.Variable ?? string.Empty);
                    command.Parameters.AddWithValue("@verification", rb.Verification ?? string.Empty);
                    command.Parameters.AddWithValue("@status", rb.Status ?? string.Empty);
                    command.Parameters.AddWithValue("@testId", rb.Test_Id);
                    command.Parameters.AddWithValue("@serviceId", rb.Service_Id);
                    command.Parameters.AddWithValue("@scenarioTestId", rb.ScenarioTest_Id);
                    command.Parameters.AddWithValue("@updatedDate", now);
                    command.Parameters.AddWithValue("@version", rb.Version ?? string.Empty);
                    command.Parameters.AddWithValue("@id", id);

                    _logger.LogInformation("UpdateAsync statement : " + command.CommandText);

                    await command.ExecuteNonQueryAsync();

                    if (rb.Status == TestStatus.성공.ToString())
                    {
                        string ownerTable = null;
                        string ownerColumn = null;
                        string ownerId = null;

                        if (rb.Service_Id != "-1" && rb.ScenarioTest_Id == "-1" && rb.Test_Id == "-1")
                        {
                            (ownerTable, ownerColumn, ownerId) = ("APIRUN_SERVICE", "SERVICE_ID", rb.Service_Id);
                        }
                        else if (rb.Service_Id == "-1" && rb.ScenarioTest_Id == "-1" && rb.Test_Id != "-1")
                        {
                            (ownerTable, ownerColumn, ownerId) = ("APIRUN_TEST", "TEST_ID", rb.Test_Id);
                        }
                        else if (rb.Service_Id == "-1" && rb.ScenarioTest_Id != "-1" && rb.Test_Id == "-1")
                        {
                            (ownerTable, ownerColumn, ownerId) = ("APIRUN_SCENARIO_TEST", "SCENARIO_TEST_ID", rb.ScenarioTest_Id);
                        }

                        if (ownerTable != null)
                        {
                            bool allPassed = true;

                            // A passing service step marks the service at once; tests and scenario
                            // tests need every step passed.
                            if (ownerTable != "APIRUN_SERVICE")
                            {
                                command.Parameters.Clear();
                                command.CommandText = $"SELECT status FROM APIRUN_REST_BUILDER WHERE {ownerColumn} = @ownerId";
                                command.Parameters.AddWithValue("@ownerId", ownerId);

                                using (var reader = await command.ExecuteReaderAsync())
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        if (reader["status"].ToString() != TestStatus.성공.ToString())
                                        {
                                            allPassed = false;
                                        }
                                    }
                                }
                            }

                            if (allPassed)
                            {
                                command.Parameters.Clear();
                                command.CommandText = $"UPDATE {ownerTable} SET automation = 'Y', UPDATED_DATE = @updatedDate WHERE {ownerColumn} = @ownerId";
                                command.Parameters.AddWithValue("@updatedDate", now);
                                command.Parameters.AddWithValue("@ownerId", ownerId);
                                await command.ExecuteNonQueryAsync();
                            }
                        }
                    }

                    await transaction.CommitAsync();

                    _logger.LogInformation("UpdateAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    await transaction.RollbackAsync();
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
    /// Writes into the named project's database instead of the current request's.
    /// </summary>
    public async Task<bool> UpdateAsync(string projectName, string id, RestBuilder rb)
    {
        _dbContext.ProjectName = projectName;
        return await UpdateAsync(id, rb);
    }

    /// <summary>
    /// Builds the test's 단위부하 JMeter script from the owner's steps: the scenario template is
    /// copied with the user count, pacing (ms), workload ramp-up/steps/duration and InfluxDB
    /// listener settings (FileMgmt.CopyScenario), then one HTTP request per step, addressed for
    /// the test environment, is placed in the script's transaction controller.
    /// </summary>
    public async Task<bool> ConvertToJmeterAsync(string id, string testId, string testCase, string testType, string sstVuser, string sstPacingTime, string testEnv)
    {
        _logger.LogInformation("ConvertToJmeterAsync : Started");

        try
        {
            var runTimeSetting = await GetRunTimeSettingAsync(id, testType);
            var rbList = (await GetRestBuilderAllAsync(id, testType, runTimeSetting.InitYN == "Y")).Item1;
            if (rbList.Count == 0)
            {
                throw new NotFoundException("변환 대상 항목이 없습니다.");
            }

            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            string rootFolder = _systemRepository.GetProjectFolderPath();
            ToolSetting ti = await _systemRepository.GetToolSettingAsync();
            WorkloadSetting wm = await _testRepository.GetWorkloadAsync();
            string testName = testId + "_" + testCase;

            if (!FileMgmt.CopyScenario(projectName, _webHostEnvironment.WebRootPath, rootFolder, ti.TestTool, testName, PerfTestType.단위부하.ToString(), rbList.Count.ToString(), sstVuser, sstPacingTime,
                    wm.RampUp, wm.StepCount, wm.Duration, _dbContext.Connection.ConnectionString, ti.InfluxDbUrl, ti.InfluxDbToken))
            {
                return false;
            }

            if (ti.TestTool != "JM")
            {
                return true;
            }

            StringBuilder samplers = new StringBuilder();
            foreach (RestBuilder rb in rbList)
            {
                string testUrl = await SetRealUrlWithEnvironmentAsync(rb, testEnv);
                samplers.Append(ToHttpSampler(rb, new Uri(string.IsNullOrEmpty(testUrl) ? rb.RealUrl.ToString() : testUrl)));
            }

            string scriptFile = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", PerfTestType.단위부하.ToString(), testName + ".jmx");
            List<string> lines = File.ReadAllLines(scriptFile, Encoding.UTF8).ToList();

            int controller = lines.FindIndex(x => x.Contains("testclass=\"TransactionController\""));
            int tree = controller < 0 ? -1 : lines.FindIndex(controller + 1, x => x.Trim().StartsWith("<hashTree"));
            if (tree < 0)
            {
                throw new BizException("트랜잭션 컨트롤러가 정의되어 있지 않습니다.");
            }

            string indent = lines[tree].Substring(0, lines[tree].IndexOf('<'));
            if (lines[tree].Trim() == "<hashTree/>")
            {
                lines[tree] = indent + "<hashTree>";
                lines.Insert(tree + 1, indent + "</hashTree>");
            }
            lines.Insert(tree + 1, samplers.ToString().TrimEnd('\r', '\n'));

            File.WriteAllLines(scriptFile, lines, Encoding.UTF8);

            _logger.LogInformation("ConvertToJmeterAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("ConvertToJmeterAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return true;
    }

    /// <summary>
    /// One JMeter HTTP Request (HTTPSamplerProxy) for a step, with its request headers in a
    /// Header Manager; HTTP/2 pseudo-headers and Content-Length are left to JMeter.
    /// </summary>
    private static string ToHttpSampler(RestBuilder rb, Uri url)
    {
        static string X(string value) => SecurityElement.Escape(value ?? string.Empty);

        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"          <HTTPSamplerProxy guiclass=\"HttpTestSampleGui\" testclass=\"HTTPSamplerProxy\" testname=\"{X(rb.Step)}\" enabled=\"true\">");
        if (!string.IsNullOrEmpty(rb.PostDataDb))
        {
            sb.AppendLine("            <boolProp name=\"HTTPSampler.postBodyRaw\">true</boolProp>");
            sb.AppendLine("            <elementProp name=\"HTTPsampler.Arguments\" elementType=\"Arguments\">");
            sb.AppendLine("              <collectionProp name=\"Arguments.arguments\">");
            sb.AppendLine("                <elementProp name=\"\" elementType=\"HTTPArgument\">");
            sb.AppendLine("                  <boolProp name=\"HTTPArgument.always_encode\">false</boolProp>");
            sb.AppendLine($"                  <stringProp name=\"Argument.value\">{X(rb.PostDataDb)}</stringProp>");
            sb.AppendLine("                  <stringProp name=\"Argument.metadata\">=</stringProp>");
            sb.AppendLine("                </elementProp>");
            sb.AppendLine("              </collectionProp>");
            sb.AppendLine("            </elementProp>");
        }
        else
        {
            sb.AppendLine("            <elementProp name=\"HTTPsampler.Arguments\" elementType=\"Arguments\" guiclass=\"HTTPArgumentsPanel\" testclass=\"Arguments\" enabled=\"true\">");
            sb.AppendLine("              <collectionProp name=\"Arguments.arguments\"/>");
            sb.AppendLine("            </elementProp>");
        }
        sb.AppendLine($"            <stringProp name=\"HTTPSampler.domain\">{X(url.Host)}</stringProp>");
        sb.AppendLine($"            <stringProp name=\"HTTPSampler.port\">{url.Port}</stringProp>");
        sb.AppendLine($"            <stringProp name=\"HTTPSampler.protocol\">{X(url.Scheme)}</stringProp>");
        sb.AppendLine($"            <stringProp name=\"HTTPSampler.path\">{X(url.PathAndQuery)}</stringProp>");
        sb.AppendLine($"            <stringProp name=\"HTTPSampler.method\">{X(string.IsNullOrEmpty(rb.Method) ? "GET" : rb.Method)}</stringProp>");
        sb.AppendLine("            <boolProp name=\"HTTPSampler.follow_redirects\">true</boolProp>");
        sb.AppendLine("            <boolProp name=\"HTTPSampler.use_keepalive\">true</boolProp>");
        sb.AppendLine("          </HTTPSamplerProxy>");
        sb.AppendLine("          <hashTree>");
        var headers = (rb.RequestHeaders ?? new List<Header>()).Where(h => !string.IsNullOrEmpty(h.name) && !h.name.StartsWith(':') && !h.name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)).ToList();
        if (headers.Count > 0)
        {
            sb.AppendLine("            <HeaderManager guiclass=\"HeaderPanel\" testclass=\"HeaderManager\" testname=\"HTTP Header Manager\" enabled=\"true\">");
            sb.AppendLine("              <collectionProp name=\"HeaderManager.headers\">");
            foreach (Header header in headers)
            {
                sb.AppendLine("                <elementProp name=\"\" elementType=\"Header\">");
                sb.AppendLine($"                  <stringProp name=\"Header.name\">{X(header.name)}</stringProp>");
                sb.AppendLine($"                  <stringProp name=\"Header.value\">{X(header.value)}</stringProp>");
                sb.AppendLine("                </elementProp>");
            }
            sb.AppendLine("              </collectionProp>");
            sb.AppendLine("            </HeaderManager>");
            sb.AppendLine("            <hashTree/>");
        }
        sb.AppendLine("          </hashTree>");
        return sb.ToString();
    }

    /// <summary>
    /// CSV path of the named data-file parameter of the owner's steps; empty when there is none.
    /// </summary>
    public async Task<string> GetTestDataLocationAsync(string id, string testType, string parameter)
    {
        var rbList = (await GetRestBuilderAllAsync(id, testType, false)).Item1;
        return ParamEntries(rbList).Where(x => x[0] == parameter).Select(x => x[2]).FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Links the service's steps to the performance test made from it.
    /// </summary>
    public async Task<bool> UpdateTestAsync(string serviceId, string testId)
    {
        _logger.LogInformation("UpdateTestAsync : Started");

        await _dbContext.OpenConnection();

        using (MySqlCommand command = _dbContext.Connection.CreateCommand())
        {
            using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = transaction;

                try
                {
                    command.CommandText = "UPDATE APIRUN_REST_BUILDER SET TEST_ID = @testId, UPDATED_DATE = @updatedDate WHERE SERVICE_ID = @serviceId";
                    command.Parameters.AddWithValue("@testId", testId);
                    command.Parameters.AddWithValue("@updatedDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    command.Parameters.AddWithValue("@serviceId", serviceId);

                    _logger.LogInformation("UpdateTestAsync statement : " + command.CommandText);

                    await command.ExecuteNonQueryAsync();
                    await transaction.CommitAsync();

                    _logger.LogInformation("UpdateTestAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateTestAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    await transaction.RollbackAsync();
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
    /// Number of steps with exactly this name, as text.
    /// </summary>
    public async Task<string> GetStepDuplicateCheckAsync(string step)
    {
        return await CountAsync("SELECT COUNT(REST_BUILDER_ID) FROM APIRUN_REST_BUILDER WHERE step = @step", new Dictionary<string, object> { { "@step", step } });
    }

    /// <summary>
    /// Number of steps whose name starts with the given text, as text.
    /// </summary>
    public async Task<string> GetStepCountAsync(string step)
    {
        return await CountAsync("SELECT COUNT(REST_BUILDER_ID) FROM APIRUN_REST_BUILDER WHERE step LIKE CONCAT(@step, '%')", new Dictionary<string, object> { { "@step", step } });
    }

    public List<DataTable> GetDataFileAsync(List<RestBuilder> rbList, string step)
    {
        return _quartzRepository.GetDataFile(rbList, step);
    }

    /// <summary>
    /// Stores a run's result: the APIRUN_PERF_DATA row of the service or scenario test (the INIT
    /// row is turned into an AT row, otherwise an AT row is added) with testResult as its comment,
    /// and the test row itself with testResult1, status, tester and the job#build number.
    /// </summary>
    public async Task<bool> UpdateTestResultAsync(string id, string testType, string tester, string buildno, float overallElapsedTime, string testResult, string testResult1, string overallStatus, string execDate, string favoriteId)
    {
        _logger.LogInformation("UpdateTestResultAsync : Started");

        string svcid = testType switch
        {
            "0" => "(SELECT svcid FROM APIRUN_SERVICE WHERE SERVICE_ID = @id)",
            "1" => "(SELECT testcase FROM APIRUN_TEST WHERE TEST_ID = @id)",
            "2" => "(SELECT testcase FROM APIRUN_SCENARIO_TEST WHERE SCENARIO_TEST_ID = @id)",
            _ => throw new BadRequestException("테스트 유형이 올바르지 않습니다.")
        };

        string jobId = string.Empty;
        string buildNo = string.Empty;
        if (!string.IsNullOrEmpty(buildno) && buildno.Contains('#'))
        {
            jobId = buildno.Split('#')[0];
            buildNo = buildno.Split('#')[1];
        }

        await _dbContext.OpenConnection();

        using (MySqlCommand command = _dbContext.Connection.CreateCommand())
        {
            using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = transaction;

                try
                {
                    command.Parameters.AddWithValue("@id", id);
                    command.Parameters.AddWithValue("@now", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    command.Parameters.AddWithValue("@avgtime", overallElapsedTime);
                    command.Parameters.AddWithValue("@status", overallStatus);
                    command.Parameters.AddWithValue("@message", Util.EncodeMessageToBase64(testResult));
                    command.Parameters.AddWithValue("@testResult", Util.EncodeMessageToBase64(testResult1));
                    command.Parameters.AddWithValue("@favoriteId", long.TryParse(favoriteId, out var favorite) ? (object)favorite : DBNull.Value);
                    command.Parameters.AddWithValue("@tester", tester ?? string.Empty);
                    command.Parameters.AddWithValue("@jobId", jobId);
                    command.Parameters.AddWithValue("@buildNo", buildNo);

                    command.CommandText = $"UPDATE APIRUN_PERF_DATA SET sourcetype = 'AT', execdate = @now, cnt = 1, avgtime = @avgtime, status = @status, comment = @message, FAVORITE_ID = @favoriteId, UPDATED_DATE = @now WHERE svcid = {svcid} AND sourcetype = 'INIT'";
                    _logger.LogInformation("UpdateTestResultAsync statement1 : " + command.CommandText);

                    if (await command.ExecuteNonQueryAsync() == 0)
                    {
                        command.CommandText = $"INSERT INTO APIRUN_PERF_DATA( sourcetype, svcid, execdate, cnt, avgtime, status, comment, FAVORITE_ID, CREATED_DATE) VALUES('AT', {svcid}, @now, 1, @avgtime, @status, @message, @favoriteId, @now)";
                        _logger.LogInformation("UpdateTestResultAsync statement2 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();
                    }

                    if (testType == "0" || testType == "2")
                    {
                        string table = testType == "0" ? "APIRUN_SERVICE_TEST" : "APIRUN_SCENARIO_TEST";
                        string key = testType == "0" ? "SERVICE_ID" : "SCENARIO_TEST_ID";
                        command.CommandText = $"UPDATE {table} SET testresult = @testResult, execdate = @now, tester = @tester, jobid = @jobId, buildno = @buildNo, status = @status, comment = 'automatically updated by RestBuilder', UPDATED_DATE = @now WHERE {key} = @id";
                        _logger.LogInformation("UpdateTestResultAsync statement3 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();
                    }

                    await transaction.CommitAsync();

                    _logger.LogInformation("UpdateTestResultAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateTestResultAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    await transaction.RollbackAsync();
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
    /// The step's URL for the test environment (DEFAULT, DEV, STG or PRD of the project settings);
    /// empty for an unknown environment or one with no URL configured.
    /// </summary>
    public async Task<string> SetRealUrlWithEnvironmentAsync(RestBuilder rb, string testEnv)
    {
        string testUrl = string.Empty;

        EnvironmentInfo env = await _systemRepository.GetEnvironmentAsync();
        switch (testEnv)
        {
            case "DEFAULT":
                testUrl = rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/'));
                break;
            case "DEV":
                if (!string.IsNullOrEmpty(env.DevUrl))
                    testUrl = rb.Url.Replace("{BaseUri}", env.DevUrl.TrimEnd('/'));
                break;
            case "STG":
                if (!string.IsNullOrEmpty(env.StgUrl))
                    testUrl = rb.Url.Replace("{BaseUri}", env.StgUrl.TrimEnd('/'));
                break;
            case "PRD":
                if (!string.IsNullOrEmpty(env.PrdUrl))
                    testUrl = rb.Url.Replace("{BaseUri}", env.PrdUrl.TrimEnd('/'));
                break;
        }

        return testUrl;
    }

    public string ChangeUrlWithQueryParamAsync(string url, List<QueryString> queryStrings, string paramDataList, int seq, List<ResponseVariable> varList)
    {
        return _quartzRepository.ChangeUrlWithQueryParamAsync(url, queryStrings, paramDataList, seq, varList);
    }

    public string ChangePostDataWithParamAsync(RestBuilder rb, List<ResponseVariable> varList, string paramDataList, int seq)
    {
        return _quartzRepository.ChangePostDataWithParamAsync(rb, varList, paramDataList, seq);
    }

    /// <summary>
    /// Writes a service-test run's result text to
    /// {root}/{project}/300_수행/310_서비스테스트수행/{testName}.txt.
    /// </summary>
    public bool UpdateTestResultFile(string testName, string testResult)
    {
        try
        {
            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            string folder = Path.Combine(_systemRepository.GetProjectFolderPath(), projectName, "300_수행", "310_서비스테스트수행");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, testName + ".txt"), testResult, Encoding.UTF8);
        }
        catch (Exception ex)
        {
            _logger.LogError("UpdateTestResultFile Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return true;
    }

    /// <summary>
    /// Stores init, iteration and think time on the service test, performance test or scenario
    /// test row.
    /// </summary>
    public async Task<bool> SaveRunTimeSettingAsync(string id, string testType, ServiceTestRunTimeSetting model)
    {
        _logger.LogInformation("SaveRunTimeSettingAsync : Started");

        string table = testType switch
        {
            "0" => "APIRUN_SERVICE_TEST",
            "1" => "APIRUN_TEST",
            "2" => "APIRUN_SCENARIO_TEST",
            _ => throw new BadRequestException("테스트 유형이 올바르지 않습니다.")
        };

        await _dbContext.OpenConnection();

        using (MySqlCommand command = _dbContext.Connection.CreateCommand())
        {
            using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = transaction;

                try
                {
                    command.CommandText = $"UPDATE {table} SET init_yn = @initYN, iteration = @iteration, thinktime = @thinkTime, UPDATED_DATE = @updatedDate WHERE {OwnerColumn(testType)} = @id";
                    command.Parameters.AddWithValue("@initYN", model.InitYN);
                    command.Parameters.AddWithValue("@iteration", model.Iteration);
                    command.Parameters.AddWithValue("@thinkTime", model.ThinkTime);
                    command.Parameters.AddWithValue("@updatedDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    command.Parameters.AddWithValue("@id", id);

                    _logger.LogInformation("SaveRunTimeSettingAsync statement : " + command.CommandText);

                    await command.ExecuteNonQueryAsync();
                    await transaction.CommitAsync();

                    _logger.LogInformation("SaveRunTimeSettingAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("SaveRunTimeSettingAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    await transaction.RollbackAsync();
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
    /// Init, iteration and think time of the service test, performance test or scenario test; the
    /// defaults (no init, one iteration) for any other test type or a missing row.
    /// </summary>
    public async Task<ServiceTestRunTimeSetting> GetRunTimeSettingAsync(string id, string testType)
    {
        ServiceTestRunTimeSetting model = new ServiceTestRunTimeSetting();

        string table = testType switch
        {
            "0" => "APIRUN_SERVICE_TEST",
            "1" => "APIRUN_TEST",
            "2" => "APIRUN_SCENARIO_TEST",
            _ => null
        };
        if (table == null)
        {
            return model;
        }

        using (DataTable dt = await SelectAsync($"SELECT init_yn, iteration, thinktime FROM {table} WHERE {OwnerColumn(testType)} = @id", new Dictionary<string, object> { { "@id", id } }))
        {
            foreach (DataRow row in dt.Rows)
            {
                model.InitYN = row["init_yn"].ToString();
                model.Iteration = row["iteration"].ToString();
                model.ThinkTime = row["thinktime"].ToString();
            }
        }

        return model;
    }

    /// <summary>
    /// Names of the data-file parameters of the owner's steps.
    /// </summary>
    public async Task<List<string>> GetParameterListAsync(string id, string testType)
    {
        var rbList = (await GetRestBuilderAllAsync(id, testType, false)).Item1;
        return ParamEntries(rbList).Select(x => x[0]).Distinct().ToList();
    }

    public async Task<string> GetCountByServiceIdAsync(string serviceId)
    {
        return await CountAsync("SELECT COUNT(REST_BUILDER_ID) FROM APIRUN_REST_BUILDER WHERE SERVICE_ID = @serviceId", new Dictionary<string, object> { { "@serviceId", serviceId } });
    }

    public async Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string realfilePath, string fileName)
    {
        return await _fileRepository.SaveAttachmentAsync(id, testType, creator, realfilePath, fileName);
    }
}
