using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using MySql.Data.MySqlClient;

namespace Backend.Tests;

/// <summary>Functional tests (F1-F13): services, service tests, REST steps and runs, scenario and
/// operational-readiness tests, schedules and recorded messages.</summary>
[Collection("app")]
public class FunctionalTests(TestApp app)
{
    /// <summary>The system under test: POST /calc {"a":..,"b":..} answers {"sum":a+b}; records each body.</summary>
    private sealed class CalcServer : IDisposable
    {
        private readonly HttpListener listener = new();
        public readonly List<string> Bodies = new();
        public string Url { get; }

        public CalcServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    string body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
                    lock (Bodies) Bodies.Add(body);
                    using var doc = JsonDocument.Parse(body);
                    int sum = doc.RootElement.GetProperty("a").GetInt32() + doc.RootElement.GetProperty("b").GetInt32();
                    byte[] reply = Encoding.UTF8.GetBytes($"{{\"sum\":{sum}}}");
                    ctx.Response.ContentType = "application/json";
                    await ctx.Response.OutputStream.WriteAsync(reply);
                    ctx.Response.Close();
                }
            });
        }

        public void Dispose() => listener.Close();
    }

    private static string Q(string project, string query = "") => $"projectName={project}{(query == "" ? "" : "&" + query)}";

    /// <summary>A licensed project with a logged-in administrator whose DEV URL is the stand-in.</summary>
    private async Task<(HttpClient client, string project)> ProjectAsync(string devUrl = "http://127.0.0.1:1")
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/system/environment?{Q(project)}", new { devUrl, stgUrl = devUrl, prdUrl = devUrl }));
        return (client, project);
    }

    private static async Task AddServiceAsync(HttpClient client, string project, string svcId = "ORD001") =>
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/service?{Q(project)}", new
        {
            type = "API", bizType = "주문", svcId, svcName = "주문조회", team = "A", developer = "kim", priority = "CP", automation = "Y",
        }));

    /// <summary>A REST step POST {BaseUri}/calc with body a,b and the given check.</summary>
    private static object Step(string owner, string ownerId, int a, int b, string verification) => new Dictionary<string, string>
    {
        [owner] = ownerId, ["step"] = "calc", ["stepNo"] = "1", ["apiType"] = "본처리", ["url"] = "{BaseUri}/calc",
        ["baseUri"] = "http://localhost", ["requestHeader"] = "H:Content-Type:application/json",
        ["postDataDb"] = $"{{\"a\":{a},\"b\":{b}}}", ["method"] = "POST", ["verification"] = verification, ["status"] = "성공",
    };

    private static async Task<JsonElement> RunAsync(HttpClient client, string project, string id, string testCase, string testType) =>
        await TestApp.Json(await client.PostAsync($"api/v1/restbuilder/runall?{Q(project, $"id={id}&testcase={testCase}&testType={testType}&tester=KimA&dataType=responseSummary&testEnv=DEV&runMode=1")}", null));

    private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    [Fact]
    public async Task F1_service_catalogue_adds_searches_and_edits_a_service()
    {
        var (client, project) = await ProjectAsync();
        await AddServiceAsync(client, project);

        JsonElement page = await TestApp.Json(await client.GetAsync($"api/v1/service?{Q(project, "SvcId=ORD")}"));
        Assert.Equal(1, page.GetProperty("totalRecords").GetInt32());
        string id = page.GetProperty("data")[0].GetProperty("id").GetString()!;
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/service/dupcheck?{Q(project, "svcId=ORD001")}"))).ToString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/service/{id}?{Q(project)}", new
        {
            type = "API", bizType = "주문", svcId = "ORD001", svcName = "주문변경", team = "B", developer = "lee", priority = "CP", automation = "Y",
        }));
        JsonElement service = await TestApp.Json(await client.GetAsync($"api/v1/service/{id}?{Q(project)}"));
        Assert.Equal("주문변경", service.GetProperty("svcName").GetString());
        Assert.Equal("lee", service.GetProperty("developer").GetString());
    }

    [Fact]
    public async Task F2_service_test_board_records_a_result_and_filters_by_status()
    {
        var (client, project) = await ProjectAsync();
        await AddServiceAsync(client, project);

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/servicetest/1?{Q(project)}", new
        {
            id = "1", cycle = "1", execDate = Today, status = "성공", tester = "홍길동", testResult = "ok", comment = "", history = "",
        }));
        JsonElement test = await TestApp.Json(await client.GetAsync($"api/v1/servicetest/1?{Q(project)}"));
        Assert.Equal("성공", test.GetProperty("status").GetString());
        Assert.Equal("ok", test.GetProperty("testResult").GetString());
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/servicetest/cycle?{Q(project)}"))).ToString());

        // The page and its total count use the same status filter.
        JsonElement passed = await TestApp.Json(await client.GetAsync($"api/v1/servicetest?{Q(project, "Status=%EC%84%B1%EA%B3%B5&JobId=All")}"));
        Assert.Equal(1, passed.GetProperty("totalRecords").GetInt32());
        Assert.Equal("ORD001", passed.GetProperty("data")[0].GetProperty("svcId").GetString());
        JsonElement failed = await TestApp.Json(await client.GetAsync($"api/v1/servicetest?{Q(project, "Status=%EC%8B%A4%ED%8C%A8")}"));
        Assert.Equal(0, failed.GetProperty("totalRecords").GetInt32());
    }

    [Fact]
    public async Task F9_rest_step_design_stores_the_request_and_its_runtime_setting()
    {
        var (client, project) = await ProjectAsync();
        await AddServiceAsync(client, project);
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/restbuilder?{Q(project)}", Step("service_Id", "1", 2, 3, "\"sum\":5")));

        JsonElement steps = await TestApp.Json(await client.GetAsync($"api/v1/restbuilder?{Q(project, "id=1&testType=0")}"));
        Assert.Equal("POST", steps[0].GetProperty("method").GetString());
        Assert.Equal("{\"a\":2,\"b\":3}", steps[0].GetProperty("postDataDb").GetString());
        string stepId = steps[0].GetProperty("id").GetString()!;
        JsonElement headers = await TestApp.Json(await client.GetAsync($"api/v1/restbuilder/apispec/{stepId}?{Q(project, "dataType=requestHeader")}"));
        Assert.Equal("Content-Type", headers[0].GetProperty("headerKey").GetString());
        Assert.Equal("application/json", headers[0].GetProperty("headerValue").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/restbuilder/runtime-setting?{Q(project, "id=1&testType=0")}", new { initYN = "N", iteration = "2", thinkTime = "1" }));
        JsonElement setting = await TestApp.Json(await client.GetAsync($"api/v1/restbuilder/runtime-setting/1?{Q(project, "testType=0")}"));
        Assert.Equal("2", setting.GetProperty("iteration").GetString());
    }

    [Fact]
    public async Task F10_F3_run_on_demand_calls_the_system_under_test_and_feeds_history_trend_and_ratio()
    {
        using var sut = new CalcServer();
        var (client, project) = await ProjectAsync(sut.Url);
        await AddServiceAsync(client, project);
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/restbuilder?{Q(project)}", Step("service_Id", "1", 2, 3, "\"sum\":5")));

        JsonElement run = await RunAsync(client, project, "1", "ORD001", "0");
        Assert.True(run[0].GetProperty("result").GetBoolean());
        Assert.Equal($"{sut.Url}/calc", run[0].GetProperty("url").GetString());
        Assert.Contains("{\"a\":2,\"b\":3}", sut.Bodies);

        // The same step with a check the answer does not meet fails.
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/restbuilder/1?{Q(project)}", Step("service_Id", "1", 2, 3, "\"sum\":6")));
        Assert.False((await RunAsync(client, project, "1", "ORD001", "0"))[0].GetProperty("result").GetBoolean());

        JsonElement history = await TestApp.Json(await client.GetAsync($"api/v1/servicetest/test-history/1?{Q(project)}"));
        Assert.Equal(2, history.GetProperty("totalRecords").GetInt32());
        string range = $"startDate={Today}&endDate={Today}%2023:59:59";
        JsonElement ratio = await TestApp.Json(await client.GetAsync($"api/v1/servicetest/test-ratio/1?{Q(project, range)}"));
        Assert.Equal("50,50", string.Join(",", ratio.EnumerateArray().Select(r => r.GetProperty("count").GetString())));
        JsonElement trend = await TestApp.Json(await client.GetAsync($"api/v1/servicetest/test-trend/1?{Q(project, range)}"));
        Assert.Equal(2, trend.GetArrayLength());
        JsonElement board = await TestApp.Json(await client.GetAsync($"api/v1/servicetest/1?{Q(project)}"));
        Assert.Equal("실패", board.GetProperty("status").GetString());
    }

    [Fact]
    public async Task F5_F3_scenario_test_case_cycle_and_run_history()
    {
        using var sut = new CalcServer();
        var (client, project) = await ProjectAsync(sut.Url);
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/scenariotest?{Q(project, "creator=KimA")}", new
        {
            type = "UI", testScenario = "TS01", testCase = "TC01", description = "login", testType = "단위테스트", status = "미수행", testTool = "MANUAL",
        }));
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/scenariotest/dupcheck?{Q(project, "testCase=TC01")}"))).ToString());
        JsonElement scenario = await TestApp.Json(await client.GetAsync($"api/v1/scenariotest/1?{Q(project)}"));
        Assert.Equal("MANUAL", scenario.GetProperty("testTool").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/scenariotest/1?{Q(project, "creator=KimA")}", new
        {
            id = "1", type = "UI", testScenario = "TS01", testCase = "TC01", description = "login", testType = "단위테스트", status = "성공", testTool = "MANUAL", cycle = "1", tester = "KimA", testResult = "ok",
        }));
        await TestApp.Json(await client.PostAsync($"api/v1/scenariotest/cycles?{Q(project, "testType=%EB%8B%A8%EC%9C%84%ED%85%8C%EC%8A%A4%ED%8A%B8")}", null));
        JsonElement cycles = await TestApp.Json(await client.GetAsync($"api/v1/scenariotest/cycle-history?{Q(project, "testCase=TC01")}"));
        Assert.Equal("성공,미수행", string.Join(",", cycles.EnumerateArray().Select(c => c.GetProperty("status").GetString())));

        // A REST step of the scenario, run on demand, lands in the scenario's history.
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/restbuilder?{Q(project)}", Step("scenarioTest_Id", "1", 1, 1, "\"sum\":2")));
        Assert.True((await RunAsync(client, project, "1", "TC01", "2"))[0].GetProperty("result").GetBoolean());
        JsonElement history = await TestApp.Json(await client.GetAsync($"api/v1/scenariotest/test-history/1?{Q(project)}"));
        Assert.Equal(1, history.GetProperty("totalRecords").GetInt32());
        Assert.Equal("성공", history.GetProperty("data")[0].GetProperty("status").GetString());
    }

    [Fact]
    public async Task F7_operational_readiness_test_case_edit_and_cycles()
    {
        var (client, project) = await ProjectAsync();
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/operationalreadinesstest?{Q(project)}", new
        {
            type = "DR", hostName = "web01", hostType = "LINUX", testScenario = "OR01", testCase = "ORC01", description = "failover", testType = "운영준비", status = "미수행",
        }));
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/operationalreadinesstest/dupcheck?{Q(project, "testCase=ORC01")}"))).ToString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/operationalreadinesstest/1?{Q(project)}", new
        {
            id = "1", type = "DR", hostName = "web01", hostType = "LINUX", testScenario = "OR01", testCase = "ORC01", description = "failover", testType = "운영준비", status = "성공", cycle = "1", tester = "KimA", testResult = "ok",
        }));
        JsonElement test = await TestApp.Json(await client.GetAsync($"api/v1/operationalreadinesstest/1?{Q(project)}"));
        Assert.Equal("성공", test.GetProperty("status").GetString());
        Assert.Equal("KimA", test.GetProperty("tester").GetString());
        // The scenario roll-up of the edit shows in the list.
        JsonElement list = await TestApp.Json(await client.GetAsync($"api/v1/operationalreadinesstest?{Q(project, "TestScenario=OR01")}"));
        Assert.Equal("성공", list.GetProperty("data")[0].GetProperty("ts_Status").GetString());

        string type = "testType=%EC%9A%B4%EC%98%81%EC%A4%80%EB%B9%84";
        await TestApp.Json(await client.PostAsync($"api/v1/operationalreadinesstest/cycles?{Q(project, type)}", null));
        Assert.Equal("2", (await TestApp.Json(await client.GetAsync($"api/v1/operationalreadinesstest/maxcycle?{Q(project, type)}"))).ToString());
        await TestApp.Json(await client.DeleteAsync($"api/v1/operationalreadinesstest/cycles?{Q(project, type + "&cycle=2")}"));
        JsonElement cycles = await TestApp.Json(await client.GetAsync($"api/v1/operationalreadinesstest/cycle-history?{Q(project, "testCase=ORC01")}"));
        Assert.Equal(1, cycles.GetArrayLength());
    }

    [Fact]
    public async Task F4_scheduled_service_test_runs_the_steps_against_the_system_under_test()
    {
        using var sut = new CalcServer();
        var (client, project) = await ProjectAsync(sut.Url);
        await AddServiceAsync(client, project);
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/restbuilder?{Q(project)}", Step("service_Id", "1", 4, 5, "\"sum\":9")));

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/servicetest/schedule?{Q(project)}", new
        {
            serviceId = "1", svcId = "ORD001", testEnv = "DEV", scheduleStr = DateTime.Now.AddSeconds(2).ToString("yyyy-MM-dd HH:mm:ss"), interval = "0", repeated = "0",
        }));
        JsonElement history = default;
        for (int i = 0; i < 40 && history.ValueKind == JsonValueKind.Undefined; i++)
        {
            await Task.Delay(500);
            JsonElement page = await TestApp.Json(await client.GetAsync($"api/v1/servicetest/test-history/1?{Q(project)}"));
            if (page.GetProperty("totalRecords").GetInt32() > 0) history = page;
        }
        Assert.True(history.ValueKind != JsonValueKind.Undefined, "the scheduled run left no history");
        Assert.Equal("성공", history.GetProperty("data")[0].GetProperty("status").GetString());
        Assert.Contains("{\"a\":4,\"b\":5}", sut.Bodies);
    }

    [Fact]
    public async Task F13_recorded_message_is_browsed_edited_and_replayed()
    {
        using var sut = new CalcServer();
        var (client, project) = await ProjectAsync();
        // A message as the recording proxy (UtilsController webproxy, MessageReplayRepository.AddAsync) stores it.
        using (var connection = new MySqlConnection($"server=127.0.0.1;port=3306;user id=tm;password=tm;SslMode=Disabled;database={project}"))
        {
            await connection.OpenAsync();
            using var command = new MySqlCommand("INSERT INTO APIRUN_MESSAGE_REPLAY (IP_ADDR, TESTER, EXEC_DATE, stepno, step, url, baseuri, apitype, requestheader, queryparam, postdata, binaryfile, method, paramdata, variable, verification, status, RUN_ID, response) " +
                "VALUES ('127.0.0.1', 'KimA', @now, 1, 'calc', '{BaseUri}/calc', @base, '본처리', 'H:Content-Type:application/json', '', '{\"a\":2,\"b\":3}', '', 'POST', '', '', '\"sum\":5', '미수행', 'R1', '')", connection);
            command.Parameters.AddWithValue("@now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.Parameters.AddWithValue("@base", sut.Url);
            await command.ExecuteNonQueryAsync();
        }

        Assert.Equal("R1", (await TestApp.Json(await client.GetAsync($"api/v1/messagereplay/runid?{Q(project, "execDate=" + DateTime.Now.ToString("yyyy-MM"))}")))[0].GetString());
        JsonElement all = await TestApp.Json(await client.GetAsync($"api/v1/messagereplay/all?{Q(project, "runId=R1")}"));
        Assert.Equal("POST", all[0].GetProperty("method").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/messagereplay/1?{Q(project)}", new
        {
            step = "calc", stepNo = "1", apiType = "본처리", url = "{BaseUri}/calc", baseUri = sut.Url, requestHeader = "H:Content-Type:application/json",
            postDataDb = "{\"a\":1,\"b\":1}", method = "POST", verification = "\"sum\":2",
        }));
        Assert.Equal("{\"a\":1,\"b\":1}", (await TestApp.Json(await client.GetAsync($"api/v1/messagereplay/1?{Q(project)}"))).GetProperty("postDataDb").GetString());

        JsonElement replay = await TestApp.Json(await client.PostAsync($"api/v1/restbuilder/runall?{Q(project, "id=R1&testcase=R1&testType=3&tester=KimA&dataType=responseSummary&testEnv=DEFAULT&runMode=0")}", null));
        Assert.True(replay[0].GetProperty("result").GetBoolean());
        Assert.Contains("{\"a\":1,\"b\":1}", sut.Bodies);
        JsonElement list = await TestApp.Json(await client.GetAsync($"api/v1/messagereplay?{Q(project, "RunId=R1")}"));
        Assert.Equal("성공", list.GetProperty("data")[0].GetProperty("status").GetString());
    }

    /// <summary>A project on JMeter with a workload; logging in again lays out its project folders.</summary>
    private async Task<(HttpClient client, string project, string email)> JmProjectAsync()
    {
        var (client, project) = await ProjectAsync();
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/perftest/workload?{Q(project)}", new
        {
            asIsTph = "1000", targetTph = "1500", subTotal = "API:400:500", targetRt = "3", sstVuser = "100", ctVuser = "500", stVuser = "1000",
            sstRate = "200", stRate = "200", rampUp = "60", stepCount = "5", duration = "600",
        }));
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/system/test-tool?{Q(project)}", new
        {
            testTool = "JM", testToolPath = "/none", testToolOs = "Linux", influxDbUrl = "http://127.0.0.1:1", influxDbToken = "tok", grafanaUrl = "", monitoring = "", whatapUrl = "", whatapToken = "",
        }));
        client.DefaultRequestHeaders.Authorization = null; // a signed-in request may not log in again
        string email = (await app.RegisterAndLoginAsync(client, project)).GetProperty("email").GetString()!;
        return (client, project, email);
    }

    [Fact]
    public async Task F11_rest_steps_convert_to_a_jmeter_script_with_one_sampler_per_step()
    {
        var (client, project, _) = await JmProjectAsync();
        await AddServiceAsync(client, project);
        string convert = $"api/v1/restbuilder/conversion?{Q(project, "fullName=KimA&id=1&testType=0&sstVuser=10&sstTps=5&sstPacingTime=2&testEnv=DEV")}";
        HttpResponseMessage empty = await client.PostAsync(convert, null); // no steps yet
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal("변환 대상 항목이 없습니다.", JsonDocument.Parse(await empty.Content.ReadAsStringAsync()).RootElement.GetProperty("Message").GetString());
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/restbuilder?{Q(project)}", Step("service_Id", "1", 2, 3, "\"sum\":5")));
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/restbuilder?{Q(project)}", Step("service_Id", "1", 4, 5, "\"sum\":9")));

        Assert.True((await TestApp.Json(await client.PostAsync(convert, null))).GetBoolean());
        var plan = System.Xml.Linq.XDocument.Load($"/testmanager/project/{project}/200_설계/230_시나리오설계/단위부하/1_ORD001.jmx");
        string Prop(System.Xml.Linq.XElement e, string name) => e.Elements("stringProp").Single(p => (string?)p.Attribute("name") == name).Value;
        var samplers = plan.Descendants("TransactionController").Single().ElementsAfterSelf("hashTree").First().Elements("HTTPSamplerProxy").ToList();
        Assert.Equal(2, samplers.Count);
        Assert.Equal(["127.0.0.1:1/calc POST", "127.0.0.1:1/calc POST"], samplers.Select(s => $"{Prop(s, "HTTPSampler.domain")}:{Prop(s, "HTTPSampler.port")}{Prop(s, "HTTPSampler.path")} {Prop(s, "HTTPSampler.method")}"));
        Assert.Equal(["{\"a\":2,\"b\":3}", "{\"a\":4,\"b\":5}"], samplers.Select(s => s.Descendants("stringProp").Single(p => (string?)p.Attribute("name") == "Argument.value").Value).Order());
        Assert.Equal($"/testmanager/project/{project}/400_평가/410_결과수집/단위부하/1_ORD001/1_ORD001.csv", Prop(plan.Descendants("ResultCollector").Single(), "filename"));
        Assert.Contains($"{project}-1_ORD001", plan.Descendants("BackendListener").Single().Descendants("stringProp").Select(p => p.Value));
    }

    [Fact]
    public async Task F12_edit_routes_answer_the_desktop_editor_link_of_the_request()
    {
        var (client, project, email) = await JmProjectAsync();
        string rest = await (await client.GetAsync($"api/v1/restbuilder/edit?{Q(project, "id=1&testCase=ORD001&testType=0")}")).Content.ReadAsStringAsync();
        Assert.Contains($"location.href=\"TestManager://runmode:editMessage;username:{System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(email)};password:;project:{project};id:1;testcase:ORD001;testtype:0;", rest);
        string replay = await (await client.GetAsync($"api/v1/messagereplay/edit?{Q(project, "id=R1&testCase=R1&testType=3")}")).Content.ReadAsStringAsync();
        Assert.Contains($"project:{project};id:R1;testcase:R1;testtype:3;", replay);
    }

    [Fact]
    public async Task F6_selenium_run_is_refused_while_no_selenium_server_answers()
    {
        var (client, project, _) = await JmProjectAsync();
        using var form = new MultipartFormDataContent { { new StringContent("from selenium import webdriver\n\ndef test_sum():\n    assert 1 + 1 == 2\n"), "formFile", "1_TC01.py" } };
        await TestApp.Json(await client.PostAsync($"api/v1/util/upload/pythonfile?{Q(project, "id=1&testCase=TC01&tester=KimA")}", form));
        Assert.Contains("def test_sum", (await TestApp.Json(await client.GetAsync($"api/v1/scenariotest/read-selenium?{Q(project, "id=1&testCase=TC01")}"))).GetString());

        // AppSettings:AppiumServer names the Selenium server (port 4444); none is set or answering here.
        HttpResponseMessage run = await client.PutAsync($"api/v1/scenariotest/run-selenium?{Q(project, "id=1&testCase=TC01&browser=chrome&os=linux&runMode=1")}", null);
        Assert.Equal(HttpStatusCode.BadRequest, run.StatusCode);
        Assert.Contains("SELENIUM", await run.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Service_test_job_check_answers_the_scheduled_job()
    {
        var (client, project) = await ProjectAsync();
        await AddServiceAsync(client, project);
        string check = $"api/v1/servicetest/job-check?{Q(project, "serviceId=1&svcId=ORD001")}";
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/servicetest/schedule?{Q(project)}", new
        {
            serviceId = "1", svcId = "ORD001", testEnv = "DEV", scheduleStr = DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), interval = "0", repeated = "0",
        }));
        JsonElement job = await TestApp.Json(await client.GetAsync(check));
        Assert.Equal($"{project}_1_ORD001", job.GetProperty("key").GetProperty("name").GetString());
        Assert.Equal("Backend.Helpers.Quartz.ServiceTestJob", job.GetProperty("jobType").GetString());
        Assert.Equal("ORD001", job.GetProperty("jobDataMap").GetProperty("testCase").GetString());

        await TestApp.Json(await client.DeleteAsync($"api/v1/servicetest/schedule/1?{Q(project, "svcId=ORD001")}"));
        Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync(check)).StatusCode);
    }

    [Fact]
    public async Task F4_scheduled_scenario_test_runs_the_scenario_steps_and_records_its_history()
    {
        using var sut = new CalcServer();
        var (client, project) = await ProjectAsync(sut.Url);
        // A scenario only: no service shares its id, so nothing of a service can stand in for it.
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/scenariotest?{Q(project, "creator=KimA")}", new
        {
            type = "UI", testScenario = "TS01", testCase = "TC01", description = "sum", testType = "단위테스트", status = "미수행", testTool = "MANUAL",
        }));
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/restbuilder?{Q(project)}", Step("scenarioTest_Id", "1", 6, 7, "\"sum\":13")));

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/scenariotest/schedule?{Q(project)}", new
        {
            serviceId = "1", svcId = "TC01", testEnv = "DEV", scheduleStr = DateTime.Now.AddSeconds(2).ToString("yyyy-MM-dd HH:mm:ss"), interval = "0", repeated = "0",
        }));
        JsonElement history = default;
        for (int i = 0; i < 40 && history.ValueKind == JsonValueKind.Undefined; i++)
        {
            await Task.Delay(500);
            JsonElement page = await TestApp.Json(await client.GetAsync($"api/v1/scenariotest/test-history/1?{Q(project)}"));
            if (page.GetProperty("totalRecords").GetInt32() > 0) history = page;
        }
        Assert.True(history.ValueKind != JsonValueKind.Undefined, "the scheduled scenario run left no history");
        Assert.Equal("성공", history.GetProperty("data")[0].GetProperty("status").GetString());
        Assert.Contains("{\"a\":6,\"b\":7}", sut.Bodies);
        Assert.Equal("성공", (await TestApp.Json(await client.GetAsync($"api/v1/scenariotest/1?{Q(project)}"))).GetProperty("status").GetString());
    }
}
