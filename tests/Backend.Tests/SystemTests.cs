using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySql.Data.MySqlClient;

namespace Backend.Tests;

/// <summary>Jobs S2, S4, S5, S7, S9, S10, S13, S14, S15, A1 and M1 (system, agent and monitor routes).</summary>
[Collection("app")]
public class SystemTests(TestApp app)
{
    private const string Sys = "api/v1/system";

    /// <summary>The MariaDB the program uses, as a monitored database too (its user, its password).</summary>
    private MySqlConnectionStringBuilder Db => new(app.Services.GetRequiredService<IConfiguration>().GetConnectionString("systemdb"));

    private string DbQuery => $"ipAddr={Db.Server}&dbUserName={Db.UserID}&dbPassword={Db.Password}";

    private async Task<string> NewProject(HttpClient client)
    {
        string project = TestApp.NewName("sy");
        Assert.Equal(HttpStatusCode.Created, (await client.PostAsync($"{Sys}/project?projectName={project}", null)).StatusCode);
        return project;
    }

    private async Task Sql(string database, string statement)
    {
        using MySqlConnection connection = new(Db.ConnectionString + ";database=" + database);
        await connection.OpenAsync();
        await new MySqlCommand(statement, connection).ExecuteNonQueryAsync();
    }

    private static string[] Strings(JsonElement array) => array.EnumerateArray().Select(e => e.GetString()!).ToArray();

    /// <summary>A small HTTP server on 127.0.0.1 standing in for an outside service; it records the paths asked.</summary>
    private sealed class StandIn : IDisposable
    {
        private readonly HttpListener _listener = new();
        public string Url { get; }
        public List<string> Requests { get; } = [];

        public StandIn(Func<HttpListenerRequest, string, (string contentType, string body)> answer)
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); } catch { return; }
                    string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                    lock (Requests) Requests.Add(context.Request.HttpMethod + " " + context.Request.Url!.PathAndQuery);
                    (string contentType, string text) = answer(context.Request, body);
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
                    context.Response.ContentType = contentType;
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => _listener.Close();
    }

    private static object Tools(string monitoring, string influxDbUrl = "", string whatapUrl = "", string whatapProjectCode = "") => new
    {
        testTool = "JM", influxDbUrl, influxDbToken = "tok", testToolPath = "/opt/jmeter", testToolOs = "Linux", grafanaUrl = "",
        monitoring, whatapUrl, whatapToken = "account-token", whatapProjectCode,
    };

    /// <summary>Registers the program's own MariaDB as an "RDS for MySQL" host after the connection test.</summary>
    private async Task<JsonElement> RegisterDbHost(HttpClient client, string project)
    {
        JsonElement host = await TestApp.Json(await client.PostAsync(
            $"{Sys}/connect?projectName={project}&hostType=RDS%20for%20MySQL&ipAddr={Db.Server}&port={Db.Port}&userName={Db.UserID}&password={Db.Password}&dbName=sysmon", null));
        await TestApp.Json(await client.PostAsJsonAsync($"{Sys}/host?projectName={project}&monitoring=RDS", host));
        return host;
    }

    [Fact]
    public async Task S2_project_is_created_listed_activated_and_deleted()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        string customer = TestApp.NewName("Cust");
        Assert.Contains(project, Strings(await TestApp.Json(await client.GetAsync($"{Sys}/project-list"))));
        await TestApp.Json(await client.PostAsJsonAsync($"{Sys}/license?projectName={project}&issueType=0",
            new { customer, email = "c@localhost", productType = "0", concurrentUser = 5, remainingDay = 30, transaction = 100 }));
        Assert.Equal([project], Strings(await TestApp.Json(await client.GetAsync($"{Sys}/project-list?customer={customer}"))));
        Assert.Contains(customer, Strings(await TestApp.Json(await client.GetAsync($"{Sys}/customer-list"))));

        await TestApp.Json(await client.PutAsync($"{Sys}/project-activation?projectName={project}&active=N", null));
        Assert.Empty(Strings(await TestApp.Json(await client.GetAsync($"{Sys}/active-projects?customer={customer}"))));
        await TestApp.Json(await client.PutAsync($"{Sys}/project-activation?projectName={project}&active=Y", null));
        Assert.Equal([project], Strings(await TestApp.Json(await client.GetAsync($"{Sys}/active-projects?customer={customer}"))));

        Assert.True((await TestApp.Json(await client.DeleteAsync($"{Sys}/project?projectName={project}"))).GetBoolean());
        Assert.DoesNotContain(project, Strings(await TestApp.Json(await client.GetAsync($"{Sys}/project-list"))));
        // The registration (licence row) goes with the database.
        Assert.Empty(Strings(await TestApp.Json(await client.GetAsync($"{Sys}/project-list?customer={customer}"))));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"{Sys}/project?projectName={project}")).StatusCode);
    }

    [Fact]
    public async Task S2_project_names_are_checked()
    {
        HttpClient client = app.CreateClient();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"{Sys}/project?projectName=a_b", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"{Sys}/project?projectName=1abc", null)).StatusCode);
        string project = await NewProject(client);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"{Sys}/project?projectName={project}", null)).StatusCode);
    }

    [Fact]
    public async Task S4_project_settings_are_saved_and_read_back()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        Assert.True((await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/project?projectName={project}", new
        {
            type = "Web,Batch", testType = "단위,통합", ftDefType = "기능", ptDefType = "성능", ftDetailType = "UI", ptDetailType = "DB",
        }))).GetBoolean());
        JsonElement items = await TestApp.Json(await client.GetAsync($"{Sys}/project?projectName={project}"));
        Assert.Equal("Web,Batch", items.GetProperty("type").GetString());
        Assert.Equal("단위,통합", items.GetProperty("testType").GetString());
        Assert.Equal("DB", items.GetProperty("ptDetailType").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/environment?projectName={project}",
            new { devUrl = "http://127.0.0.1:8080/", stgUrl = "http://127.0.0.1:8081/", prdUrl = "http://127.0.0.1:8082" }));
        JsonElement env = await TestApp.Json(await client.GetAsync($"{Sys}/environment?projectName={project}"));
        Assert.Equal("http://127.0.0.1:8080", env.GetProperty("devUrl").GetString());
        Assert.Equal("http://127.0.0.1:8081", env.GetProperty("stgUrl").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", new
        {
            testTool = "JM", influxDbUrl = "http://127.0.0.1:8086", influxDbToken = "tok", testToolPath = "/opt/jmeter", testToolOs = "Linux",
            grafanaUrl = "http://127.0.0.1:3000", monitoring = "SSH", whatapUrl = "", whatapToken = "", whatapProjectCode = "",
        })).StatusCode);
        JsonElement tool = await TestApp.Json(await client.GetAsync($"{Sys}/test-tool?projectName={project}"));
        Assert.Equal("JM", tool.GetProperty("testTool").GetString());
        Assert.Equal("http://127.0.0.1:8086", tool.GetProperty("influxDbUrl").GetString());
        Assert.Equal("SSH", tool.GetProperty("monitoring").GetString());
        Assert.Equal("/testmanager/apache-jmeter-5.6.3", tool.GetProperty("testToolPath").GetString());

        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"{Sys}/test-tool?projectName=nosuch{project}")).StatusCode);
    }

    [Fact]
    public async Task S5_notification_and_jira_settings_are_saved_and_read_back()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        Assert.True((await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/notification-setting?projectName={project}", new
        {
            smtpServer = "127.0.0.1", smtpPort = "2525", smtpUserName = "mailer", smtpPassword = "pw", smtpEnabled = "1",
            slackEnabled = "0", slackUrl = "", slackChannel = "#qa", lineEnabled = "0", lineToken = "",
        }))).GetBoolean());
        JsonElement mail = await TestApp.Json(await client.GetAsync($"{Sys}/notification-setting?projectName={project}"));
        Assert.Equal("127.0.0.1", mail.GetProperty("smtpServer").GetString());
        Assert.Equal("2525", mail.GetProperty("smtpPort").GetString());
        Assert.Equal("1", mail.GetProperty("smtpEnabled").GetString());
        Assert.Equal("#qa", mail.GetProperty("slackChannel").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/jira-setting?projectName={project}", new
        {
            jiraServer = "127.0.0.1:8443", jiraPort = 8443, jiraProject = "TM", jiraIssueType = "Bug", jiraMapping = "a=b",
            jiraUserName = "jira", jiraPassword = "pw", jiraEnabled = "1",
        }));
        JsonElement jira = await TestApp.Json(await client.GetAsync($"{Sys}/jira-setting?projectName={project}"));
        Assert.Equal("127.0.0.1:8443", jira.GetProperty("jiraServer").GetString());
        Assert.Equal(8443, jira.GetProperty("jiraPort").GetInt32());
        Assert.Equal("TM", jira.GetProperty("jiraProject").GetString());
        Assert.Equal("1", jira.GetProperty("jiraEnabled").GetString());
    }

    [Fact]
    public async Task S7_monitored_host_is_probed_registered_edited_and_removed()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        JsonElement host = await RegisterDbHost(client, project);
        Assert.Contains("MariaDB", host.GetProperty("osVersion").GetString());

        JsonElement[] hosts = (await TestApp.Json(await client.GetAsync($"{Sys}/hosts?projectName={project}&allEnabled=true"))).EnumerateArray().ToArray();
        Assert.Single(hosts);
        Assert.Equal("RDS for MySQL", hosts[0].GetProperty("type").GetString());
        Assert.Equal("sysmon", hosts[0].GetProperty("dbName").GetString());

        Dictionary<string, object?> edited = JsonSerializer.Deserialize<Dictionary<string, object?>>(host.GetRawText())!;
        edited["dbName"] = "mysql";
        edited["active"] = "N";
        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"{Sys}/host?projectName={project}&monitoring=RDS", edited)).StatusCode);
        JsonElement one = await TestApp.Json(await client.GetAsync($"{Sys}/host?projectName={project}&ipAddr={Db.Server}"));
        Assert.Equal("mysql", one.GetProperty("dbName").GetString());
        Assert.Equal("N", one.GetProperty("active").GetString());

        await TestApp.Json(await client.DeleteAsync($"{Sys}/host?projectName={project}&ipAddr={Db.Server}"));
        Assert.Empty((await TestApp.Json(await client.GetAsync($"{Sys}/hosts?projectName={project}&allEnabled=false"))).EnumerateArray());
    }

    [Fact]
    public async Task S9_mysql_diagnostics_read_the_monitored_database()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        string q = $"projectName={project}&{DbQuery}";
        string version = (await TestApp.Json(await client.GetAsync($"{Sys}/mysql-version?{q}"))).GetString()!;
        Assert.Contains("MariaDB", version);

        JsonElement plan = await TestApp.Json(await client.GetAsync($"{Sys}/mysql-exec-plan?{q}&statement={Uri.EscapeDataString("select * from sysmon.APIRUN_NOTICE")}"));
        Assert.Equal("apirun_notice", plan[0].GetProperty("table").GetString()!.ToLowerInvariant());
        Assert.Equal("SIMPLE", plan[0].GetProperty("selectType").GetString());

        JsonElement status = await TestApp.Json(await client.GetAsync($"{Sys}/mysql-global-status?{q}"));
        Assert.True(int.Parse(status.GetProperty("maxConnections").GetString()!) > 0);

        // A row lock held by one session and waited for by another shows up as a lock wait.
        string table = TestApp.NewName("lock");
        await Sql(project, $"CREATE TABLE {table} (ID INT PRIMARY KEY, V INT) ENGINE=InnoDB; INSERT INTO {table} VALUES (1, 1);");
        using MySqlConnection holder = new(Db.ConnectionString + ";database=" + project);
        await holder.OpenAsync();
        MySqlTransaction tx = await holder.BeginTransactionAsync();
        await new MySqlCommand($"UPDATE {table} SET V = 2 WHERE ID = 1", holder, tx).ExecuteNonQueryAsync();
        using MySqlConnection waiter = new(Db.ConnectionString + ";database=" + project);
        await waiter.OpenAsync();
        Task waiting = new MySqlCommand($"SET SESSION innodb_lock_wait_timeout = 20; UPDATE {table} SET V = 3 WHERE ID = 1", waiter).ExecuteNonQueryAsync();
        await Task.Delay(1500);
        JsonElement waits = await TestApp.Json(await client.GetAsync($"{Sys}/mysql-innodb-lockwait?{q}"));
        await tx.RollbackAsync();
        await waiting;
        Assert.Contains(waits.EnumerateArray(), w => w.GetRawText().Contains(table, StringComparison.OrdinalIgnoreCase));

        Assert.NotEmpty((await TestApp.Json(await client.GetAsync($"{Sys}/mysql-top-sql?{q}"))).EnumerateArray());
        Assert.NotEmpty((await TestApp.Json(await client.GetAsync($"{Sys}/mysql-wait-event?{q}"))).EnumerateArray());
        Assert.NotEmpty((await TestApp.Json(await client.GetAsync($"{Sys}/mysql-hot-io?{q}"))).EnumerateArray());
        Assert.Contains((await TestApp.Json(await client.GetAsync($"{Sys}/mysql-db-usage?{q}"))).EnumerateArray(),
            e => e.GetProperty("engine").GetString() == "InnoDB");
        Assert.Equal(JsonValueKind.Array, (await TestApp.Json(await client.GetAsync($"{Sys}/mysql-process-list?{q}"))).ValueKind);
        Assert.Equal(JsonValueKind.Array, (await TestApp.Json(await client.GetAsync($"{Sys}/mysql-statement-history?{q}&digest="))).ValueKind);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"{Sys}/mysql-version?projectName={project}&ipAddr={Db.Server}")).StatusCode);
    }

    [Fact]
    public async Task S10_monitoring_job_starts_collects_and_stops()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("SSH")));
        await RegisterDbHost(client, project);
        string started = DateTime.Now.AddMinutes(-20).ToString("yyyy-MM-dd HH:mm:ss");
        try
        {
            await TestApp.Json(await client.PutAsync($"{Sys}/start-monitoring?projectName={project}", null));
            Assert.Equal("Y", (await TestApp.Json(await client.GetAsync($"{Sys}/check-monitoring-logging?projectName={project}"))).GetString());
            // A second start finds the running job instead of scheduling it again.
            await TestApp.Json(await client.PutAsync($"{Sys}/start-monitoring?projectName={project}", null));

            JsonElement chart = default;
            for (int i = 0; i < 40 && (chart.ValueKind != JsonValueKind.Array || chart.GetArrayLength() == 0); i++)
            {
                await Task.Delay(1000);
                string end = DateTime.Now.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss");
                chart = await TestApp.Json(await client.GetAsync($"{Sys}/host-usage-chart?projectName={project}&startDate={started}&endDate={end}&hostName={Db.Server}&alias="));
            }
            Assert.Equal("RDS for MySQL", chart[0].GetProperty("type").GetString());
        }
        finally
        {
            await client.PutAsync($"{Sys}/stop-monitoring?projectName={project}", null);
        }
        Assert.Equal("N", (await TestApp.Json(await client.GetAsync($"{Sys}/check-monitoring-logging?projectName={project}"))).GetString());
    }

    [Fact]
    public async Task S6_influxdb_bucket_is_created_and_telegraf_hosts_listed()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        List<string> buckets = [];
        using StandIn influx = new((request, body) =>
        {
            string path = request.Url!.AbsolutePath;
            if (path == "/api/v2/orgs") return ("application/json", """{"orgs":[{"id":"org9","name":"other"},{"id":"org1","name":"testmanager"}]}""");
            if (path == "/api/v2/buckets" && request.HttpMethod == "POST")
            {
                lock (buckets) buckets.Add(body);
                return ("application/json", body);
            }
            if (path == "/api/v2/buckets") return ("application/json", "{\"buckets\":[" + string.Join(",", buckets) + "]}");
            return ("text/csv", "#datatype,string,long,string\n#group,false,false,false\n#default,_result,,\n,result,table,_value\n,,0,web01\n,,0,db01\n\n");
        });
        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("Telegraf", influxDbUrl: influx.Url)));

        Assert.Equal(HttpStatusCode.Created, (await client.PostAsync($"{Sys}/bucket?projectName={project}", null)).StatusCode);
        JsonElement bucket = (await TestApp.Json(await client.GetAsync($"{Sys}/bucket?projectName={project}"))).GetProperty("buckets").EnumerateArray().Single();
        Assert.Equal((project, "org1"), (bucket.GetProperty("name").GetString(), bucket.GetProperty("orgID").GetString()));
        Assert.Equal(["web01", "db01"], Strings(await TestApp.Json(await client.GetAsync($"{Sys}/hosts-telegraf?projectName={project}"))));
        Assert.Contains(influx.Requests, r => r.StartsWith("POST /api/v2/query?org=testmanager"));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"{Sys}/bucket?projectName=a-b", null)).StatusCode);
    }

    [Fact]
    public async Task S10_S12_whatap_monitoring_job_stores_apm_figures_for_the_chart()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        using StandIn whatap = new((request, _) => request.Url!.AbsolutePath switch
        {
            "/open/api/json/projects" => ("application/json",
                """{"data":[{"projectCode":4711,"projectName":"shop","apiToken":"shop-token"},{"projectCode":4712,"projectName":"other","apiToken":"x"}]}"""),
            _ => ("application/json", """{"act_agent":"2","host":"3","cpu":"12.5","user":"7","tps":"4.25","rtime":"120"}"""),
        });
        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("Whatap", whatapUrl: whatap.Url, whatapProjectCode: "all;4711")));
        Assert.Equal("all;4711", (await TestApp.Json(await client.GetAsync($"{Sys}/test-tool?projectName={project}"))).GetProperty("whatapProjectCode").GetString());
        string start = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
        JsonElement chart = default;
        try
        {
            await TestApp.Json(await client.PutAsync($"{Sys}/start-monitoring?projectName={project}", null));
            for (int i = 0; i < 40 && (chart.ValueKind != JsonValueKind.Array || chart.GetArrayLength() == 0); i++)
            {
                await Task.Delay(1000);
                string end = DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss");
                chart = await TestApp.Json(await client.GetAsync($"{Sys}/whatap-apm-usage-chart?projectName={project}&projectCode=4711&startDate={start}&endDate={end}"));
            }
        }
        finally
        {
            await client.PutAsync($"{Sys}/stop-monitoring?projectName={project}", null);
            await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("SSH"));
        }
        JsonElement first = chart[0];
        Assert.Equal(("4711", "shop", "2", "3"), (first.GetProperty("projectCode").GetString(), first.GetProperty("projectName").GetString(),
            first.GetProperty("activeAgent").GetString(), first.GetProperty("host").GetString()));
        Assert.Equal((12.5, 7, 4.25, 120.0), (first.GetProperty("cpuUsage").GetDouble(), first.GetProperty("activeUser").GetInt32(),
            first.GetProperty("tps").GetDouble(), first.GetProperty("rt").GetDouble()));
        Assert.Contains(whatap.Requests, r => r == "GET /open/api/json/spot");
    }

    [Fact]
    public async Task S12_B8_whatap_projects_read_at_start_are_listed_and_pushed_to_the_anomaly_console()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        using StandIn whatap = new((request, _) => request.Url!.AbsolutePath switch
        {
            "/open/api/json/projects" => ("application/json", """{"data":[{"projectCode":4711,"projectName":"shop","productType":"APM","apiToken":"shop-token"}]}"""),
            "/open/api/json/spot" => ("application/json", """{"act_agent":"2","host":"3","cpu":"12.5","user":"7","tps":"4","rtime":"120"}"""),
            _ => ("application/json", """{"total":3,"records":[]}"""),
        });
        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("Whatap", whatapUrl: whatap.Url, whatapProjectCode: "all;4711")));
        try
        {
            // DataPreloadService reads the WhaTap project list once, when the program starts.
            await using TestApp restarted = new();
            HttpClient second = restarted.CreateClient();
            JsonElement info = await TestApp.Json(await second.GetAsync($"{Sys}/whatap-project-info"));
            Assert.Equal("shop", info.GetProperty("data")[0].GetProperty("projectName").GetString());
            string from = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"), to = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            JsonElement exceptions = await TestApp.Json(await second.GetAsync($"{Sys}/whatap-exception-list?projectName={project}&projectCode=4711&startDate={from}&endDate={to}"));
            Assert.Equal(("shop", 3), (exceptions[0].GetProperty("projectName").GetString(), exceptions[0].GetProperty("total").GetInt32()));
            Assert.Contains(whatap.Requests, r => r.StartsWith("GET /open/api/json/exception/"));

            TaskCompletionSource<string> console = new(TaskCreationOptions.RunContinuationsAsynchronously);
            await using var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(restarted.Server.BaseAddress, "anormaly-detection-console?username=tester"), o =>
                {
                    o.HttpMessageHandlerFactory = _ => restarted.Server.CreateHandler();
                    o.Transports = HttpTransportType.LongPolling;
                })
                .Build();
            hub.On<string>("AbnormalyDetection", text => console.TrySetResult(text));
            await hub.StartAsync();
            // The service computes and pushes once a minute.
            Assert.Same(console.Task, await Task.WhenAny(console.Task, Task.Delay(TimeSpan.FromSeconds(150))));
            string pushed = await console.Task;
            Assert.Contains("[APM][shop(4711)]", pushed);
            Assert.Contains("데이터 학습중", pushed);
        }
        finally
        {
            await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("SSH"));
        }
    }

    [Fact]
    public async Task S13_defect_alert_is_listed_summarised_and_marked_read()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);
        string responsible = TestApp.NewName("Lee");
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync($"api/v1/defect?projectName={project}", new
        {
            type = "REST", bizType = "b", bizDetail = "d", scnId = "s", scnName = "s", testCase = "t", transactionName = "tr", execDate = "2026-01-01",
            cycle = "1", testStatus = "x", testComment = "c", defectType = "기능", severity = "High", testType = "단위부하", reviewer = "KimTester",
            reviewDate = "2026-01-01", description = "broken", tuner = "", submitDate = "2026-01-01", responsible, updateDate = "", closeDate = "",
            detailType = "d", comment = "c", history = "", defect_History = "", testId = "1", status = "조치자지정",
        })).StatusCode);

        string list = $"{Sys}/alert-list?projectName={project}&PageNumber=1&PageSize=10&type=DEFECT&level=NORMAL&userName={responsible}&period=today&orderBy=CREATED_DATE%20DESC";
        JsonElement unread = await TestApp.Json(await client.GetAsync(list + "&readType=N"));
        Assert.Equal(1, unread.GetProperty("totalRecords").GetInt32());
        JsonElement alert = unread.GetProperty("data")[0];
        Assert.Equal(responsible, alert.GetProperty("userName").GetString());
        Assert.Equal("단위부하", alert.GetProperty("entityType").GetString());

        JsonElement summary = (await TestApp.Json(await client.GetAsync($"{Sys}/alert-summary?projectName={project}&type=DEFECT&period=today&userName={responsible}")))[0];
        Assert.Equal(("1", "0", "0", "1"), (summary.GetProperty("normal").GetString(), summary.GetProperty("warning").GetString(),
            summary.GetProperty("critical").GetString(), summary.GetProperty("total").GetString()));
        JsonElement all = await TestApp.Json(await client.GetAsync($"{Sys}/alert-list?projectName={project}&PageNumber=1&PageSize=10&type=ALL&level=NORMAL&userName={responsible}&period=today&readType=ALL&orderBy=ALERT_ID"));
        Assert.Equal(1, all.GetProperty("totalRecords").GetInt32());

        await TestApp.Json(await client.PutAsync($"{Sys}/alert-status?projectName={project}&id={alert.GetProperty("id").GetString()}", null));
        Assert.Empty((await TestApp.Json(await client.GetAsync(list + "&readType=N"))).GetProperty("data").EnumerateArray());
        Assert.Single((await TestApp.Json(await client.GetAsync(list + "&readType=Y"))).GetProperty("data").EnumerateArray());
        Assert.Empty((await TestApp.Json(await client.GetAsync($"{Sys}/alert-summary?projectName={project}&type=DEFECT&period=today&userName={responsible}"))).EnumerateArray());
    }

    [Fact]
    public async Task S14_load_generator_is_registered_listed_and_removed()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        string name = TestApp.NewName("lg");
        var generator = new { hostName = name, ipAddr = "127.0.0.1", os = "Linux", cpuNum = "4", memorySize = "8G", projectName = project };
        Assert.Equal(HttpStatusCode.Created, (await client.PostAsJsonAsync($"{Sys}/load-generator?projectName={project}&ipAddr=127.0.0.1", generator)).StatusCode);
        JsonElement listed = (await TestApp.Json(await client.GetAsync($"{Sys}/load-generators?projectName={project}")))[0];
        Assert.Equal(name, listed.GetProperty("hostName").GetString());
        Assert.Equal("8G", listed.GetProperty("memorySize").GetString());
        Assert.Equal("대기중", listed.GetProperty("status").GetString());
        JsonElement one = await TestApp.Json(await client.GetAsync($"{Sys}/load-generator?projectName={project}&ipAddr=127.0.0.1"));
        Assert.Equal("4", one.GetProperty("cpuNum").GetString());

        // The same host name is not registered twice.
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.PostAsJsonAsync($"{Sys}/load-generator?projectName={project}&ipAddr=127.0.0.1", generator)).StatusCode);
        Assert.Single((await TestApp.Json(await client.GetAsync($"{Sys}/load-generators?projectName={project}"))).EnumerateArray());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{Sys}/load-generator?projectName={project}&ipAddr=127.0.0.1")).StatusCode);
        Assert.Empty((await TestApp.Json(await client.GetAsync($"{Sys}/load-generators?projectName={project}"))).EnumerateArray());
    }

    [Fact]
    public async Task S15_notice_is_posted_listed_and_deleted()
    {
        HttpClient client = app.CreateClient();
        string title = TestApp.NewName("점검");
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync($"{Sys}/notice", new { title, message = "내일 10시 점검" })).StatusCode);
        JsonElement page = await TestApp.Json(await client.GetAsync($"{Sys}/notice?PageNumber=1&PageSize=100"));
        JsonElement notice = page.GetProperty("data").EnumerateArray().Single(n => n.GetProperty("title").GetString() == title);
        Assert.Equal("내일 10시 점검", notice.GetProperty("message").GetString());
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), notice.GetProperty("createdDate").GetString());
        int total = page.GetProperty("totalRecords").GetInt32();

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{Sys}/notice?id={notice.GetProperty("id").GetString()}")).StatusCode);
        JsonElement after = await TestApp.Json(await client.GetAsync($"{Sys}/notice?PageNumber=1&PageSize=100"));
        Assert.DoesNotContain(after.GetProperty("data").EnumerateArray(), n => n.GetProperty("title").GetString() == title);
        Assert.Equal(total - 1, after.GetProperty("totalRecords").GetInt32());
    }

    [Fact]
    public async Task S16_status_report_schedule_runs_the_report_job_and_can_be_cancelled()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        foreach ((string last, string first) in new[] { ("김", "철수"), ("이", "영희") })
        {
            await TestApp.Json(await client.PostAsJsonAsync($"api/v1/user/register?projectName={project}", new
            {
                lastName = last, firstName = first, email = TestApp.NewName("r") + "@localhost", password = "Passw0rd!", userGroup = "테스터", team = "QA",
            }));
        }
        string report = Path.Combine(app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().WebRootPath,
            "download", "report", "종합상황판", "종합상황판.xls");
        DateTime before = DateTime.Now.AddSeconds(-1);
        object Schedule(string at, string interval) => new
        {
            reportName = "종합상황판", testType = "1", cycle = "1", mailTo = "김철수,이영희", scheduleStr = at, interval, repeated = "0",
        };

        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"{Sys}/schedule?projectName={project}",
            Schedule(DateTime.Now.AddSeconds(2).ToString("yyyy-MM-dd HH:mm:ss"), "0"))).StatusCode);
        Assert.True((await TestApp.Json(await client.GetAsync($"{Sys}/job-check?projectName={project}"))).GetBoolean());
        for (int i = 0; i < 30 && (await TestApp.Json(await client.GetAsync($"{Sys}/job-check?projectName={project}"))).GetBoolean(); i++)
        {
            await Task.Delay(1000);
        }
        Assert.False((await TestApp.Json(await client.GetAsync($"{Sys}/job-check?projectName={project}"))).GetBoolean());
        Assert.True(File.GetLastWriteTime(report) >= before);
        Assert.Contains("종합상황판", File.ReadAllText(report));

        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"{Sys}/schedule?projectName={project}",
            Schedule(DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"), "1440"))).StatusCode);
        Assert.True((await TestApp.Json(await client.GetAsync($"{Sys}/job-check?projectName={project}"))).GetBoolean());
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"{Sys}/schedule?projectName={project}", null)).StatusCode);
        Assert.False((await TestApp.Json(await client.GetAsync($"{Sys}/job-check?projectName={project}"))).GetBoolean());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"{Sys}/schedule?projectName={project}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"{Sys}/schedule?projectName={project}",
            new { reportName = "종합상황판", mailTo = "박없음", scheduleStr = "", interval = "0", repeated = "0" })).StatusCode);
    }

    [Fact]
    public async Task A1_agent_reports_this_hosts_metrics()
    {
        HttpClient client = app.CreateClient();
        async Task<string> Get(string route) => (await TestApp.Json(await client.GetAsync($"api/v1/agent/{route}"))).ToString();

        Assert.Equal(File.ReadAllText("/proc/sys/kernel/hostname").Trim(), await Get("hostname"));
        Assert.Equal(File.ReadAllText("/proc/sys/kernel/osrelease").Trim(), await Get("os-version"));
        Assert.Equal(File.ReadLines("/proc/cpuinfo").Count(l => l.StartsWith("processor")).ToString(), await Get("cpu-info"));
        Assert.InRange(float.Parse(await Get("cpu-usage")), 0, 100);
        Assert.InRange(int.Parse(await Get("memory-usage")), 0, 100);
        Assert.Equal(3, (await Get("load-average")).Split(';').Count(v => float.TryParse(v, out _)));
        Assert.Contains("COMMAND", await Get("cpu-detail"));
        Assert.Contains((await Get("disk-usage")).Split('\n'), l => l.EndsWith(";/"));
        string disks = await Get("disk-devicename");
        Assert.All(disks.Split(';'), d => Assert.True(Directory.Exists($"/sys/block/{d}"), d));
        string nic = await Get("network-devicename");
        Assert.True(Directory.Exists($"/sys/class/net/{nic}"), nic);
        Assert.Equal(2, (await Get($"network-usage?deviceName={nic}")).Split(';').Count(v => float.TryParse(v, out _)));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/v1/agent/network-usage?deviceName=eth0;reboot")).StatusCode);
    }

    [Fact]
    public async Task A2_agent_reads_nodes_and_deployments_through_kubectl()
    {
        // A stand-in Kubernetes API server: the discovery kubectl asks for, one node, one deployment and one pod with its usage.
        using StandIn cluster = new((request, _) => (request.Url!.AbsolutePath, request.Headers["Accept"]!.Contains("as=Table")) switch
        {
            ("/api", _) => ("application/json", """{"kind":"APIVersions","versions":["v1"],"serverAddressByClientCIDRs":[{"clientCIDR":"0.0.0.0/0","serverAddress":"127.0.0.1"}]}"""),
            ("/apis", _) => ("application/json", """{"kind":"APIGroupList","apiVersion":"v1","groups":[{"name":"apps","versions":[{"groupVersion":"apps/v1","version":"v1"}],"preferredVersion":{"groupVersion":"apps/v1","version":"v1"}},{"name":"metrics.k8s.io","versions":[{"groupVersion":"metrics.k8s.io/v1beta1","version":"v1beta1"}],"preferredVersion":{"groupVersion":"metrics.k8s.io/v1beta1","version":"v1beta1"}}]}"""),
            ("/api/v1", _) => ("application/json", """{"kind":"APIResourceList","groupVersion":"v1","resources":[{"name":"nodes","singularName":"node","namespaced":false,"kind":"Node","verbs":["list"]},{"name":"pods","singularName":"pod","namespaced":true,"kind":"Pod","verbs":["list"]}]}"""),
            ("/apis/apps/v1", _) => ("application/json", """{"kind":"APIResourceList","groupVersion":"apps/v1","resources":[{"name":"deployments","singularName":"deployment","namespaced":true,"kind":"Deployment","verbs":["list"],"shortNames":["deploy"]}]}"""),
            ("/api/v1/nodes", true) => ("application/json", """{"kind":"Table","apiVersion":"meta.k8s.io/v1","metadata":{},"columnDefinitions":[{"name":"Name","type":"string","format":"name"},{"name":"Status","type":"string"},{"name":"Roles","type":"string"},{"name":"Age","type":"string"}],"rows":[{"cells":["node1","Ready","control-plane","5d"],"object":{"kind":"PartialObjectMetadata","apiVersion":"meta.k8s.io/v1","metadata":{"name":"node1"}}}]}"""),
            ("/api/v1/nodes", false) => ("application/json", """{"kind":"NodeList","apiVersion":"v1","metadata":{},"items":[{"kind":"Node","apiVersion":"v1","metadata":{"name":"node1"},"status":{"capacity":{"cpu":"4","memory":"16Gi"},"nodeInfo":{"operatingSystem":"linux"}}}]}"""),
            ("/apis/metrics.k8s.io/v1beta1/pods", _) => ("application/json", """{"kind":"PodMetricsList","apiVersion":"metrics.k8s.io/v1beta1","metadata":{},"items":[{"metadata":{"name":"web-1","namespace":"shop"},"timestamp":"2026-12-13T00:00:00Z","window":"10s","containers":[{"name":"web","usage":{"cpu":"5m","memory":"20Mi"}}]}]}"""),
            ("/api/v1/namespaces/default/pods", _) => ("application/json", """{"kind":"PodList","apiVersion":"v1","metadata":{},"items":[{"kind":"Pod","apiVersion":"v1","metadata":{"name":"web-1","namespace":"shop"},"spec":{"nodeName":"node1","containers":[{"name":"web","image":"nginx:1.27","resources":{"requests":{"cpu":"250m","memory":"64Mi"},"limits":{"cpu":"500m","memory":"128Mi"}}}]},"status":{"phase":"Running"}}]}"""),
            (string path, _) when path.EndsWith("/deployments") => ("application/json", """{"kind":"Table","apiVersion":"meta.k8s.io/v1","metadata":{},"columnDefinitions":[{"name":"Name","type":"string","format":"name"},{"name":"Ready","type":"string"},{"name":"Up-to-date","type":"integer"},{"name":"Available","type":"integer"},{"name":"Age","type":"string"}],"rows":[{"cells":["web","2/2",2,1,"3d"],"object":{"kind":"PartialObjectMetadata","apiVersion":"meta.k8s.io/v1","metadata":{"name":"web","namespace":"shop"}}}]}"""),
            _ => ("application/json", """{"major":"1","minor":"32"}"""),
        });
        string kubeconfig = Path.Combine(Path.GetTempPath(), TestApp.NewName("kubeconfig"));
        File.WriteAllText(kubeconfig, $"apiVersion: v1\nkind: Config\nclusters: [{{name: c, cluster: {{server: \"{cluster.Url}\"}}}}]\n" +
            "contexts: [{name: c, context: {cluster: c, user: u}}]\nusers: [{name: u, user: {}}]\ncurrent-context: c\n");
        Environment.SetEnvironmentVariable("KUBECONFIG", kubeconfig);
        HttpClient client = app.CreateClient();

        JsonElement specs = await TestApp.Json(await client.GetAsync("api/v1/agent/k8snode-spec-info"));
        Assert.Equal(("node1", "4", "16Gi", "linux"), (specs[0].GetProperty("name").GetString(), specs[0].GetProperty("cpuCapacity").GetString(),
            specs[0].GetProperty("memoryCapacity").GetString(), specs[0].GetProperty("osVersion").GetString()));
        JsonElement detail = await TestApp.Json(await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "api/v1/agent/k8snode-detail")
        {
            Content = JsonContent.Create(specs),
        }));
        Assert.Equal(("Ready", "control-plane", "16Gi"), (detail[0].GetProperty("status").GetString(), detail[0].GetProperty("roles").GetString(),
            detail[0].GetProperty("memoryCapacity").GetString()));
        JsonElement deployment = (await TestApp.Json(await client.GetAsync("api/v1/agent/k8sdeployment-info")))[0];
        Assert.Equal(("shop", "web", "2/2", "1"), (deployment.GetProperty("nameSpace").GetString(), deployment.GetProperty("name").GetString(),
            deployment.GetProperty("ready").GetString(), deployment.GetProperty("available").GetString()));

        JsonElement pods = await TestApp.Json(await client.GetAsync("api/v1/agent/k8spod-info"));
        Assert.Equal(("web-1", "nginx:1.27", "Running", "500m", "node1"), (pods[0].GetProperty("name").GetString(), pods[0].GetProperty("image").GetString(),
            pods[0].GetProperty("status").GetString(), pods[0].GetProperty("cpuLimit").GetString(), pods[0].GetProperty("node").GetString()));
        JsonElement usage = (await TestApp.Json(await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "api/v1/agent/k8stoppod-info")
        {
            Content = JsonContent.Create(pods),
        })))[0];
        Assert.Equal(("shop", "5m", "20Mi", "128Mi"), (usage.GetProperty("nameSpace").GetString(), usage.GetProperty("cpuUsage").GetString(),
            usage.GetProperty("memoryUsage").GetString(), usage.GetProperty("memoryLimit").GetString()));
    }

    [Fact]
    public async Task M1_api_monitoring_statistics_are_computed_from_collected_rows()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        // Rows the hourly monitoring job (UpdateMonitoringStatistics) writes.
        await Sql(project, "INSERT INTO APIRUN_SERVICE(type, biztype, bizdetail, svcid, svcname) VALUES ('REST','Order','Pay','SVC1','Login'),('REST','Order','Pay','SVC2','Cart');" +
            "INSERT INTO APIRUN_MONITOR(SERVICE_ID, SVCID, EXEC_DATE, RESPONSE_TIME, AVAILABILITY, APDEX, CREATED_DATE) VALUES " +
            "(1,'SVC1','2026-05-01 09:00:00',100,100,1,'2026-05-01 09:05:00'),(1,'SVC1','2026-05-01 10:00:00',300,50,0,'2026-05-01 10:15:00')," +
            "(2,'SVC2','2026-05-02 09:00:00',200,100,1,'2026-05-02 09:25:00');");
        string q = $"projectName={project}&startDate=2026-05-01&endDate=2026-05-03";

        JsonElement summary = await TestApp.Json(await client.GetAsync($"api/v1/monitor/summary?{q}"));
        Assert.Equal((200, 300, 83), (summary.GetProperty("avgTime").GetInt32(), summary.GetProperty("maxTime").GetInt32(), summary.GetProperty("availability").GetInt32()));

        JsonElement[] services = (await TestApp.Json(await client.GetAsync($"api/v1/monitor/list-period?{q}"))).EnumerateArray().ToArray();
        JsonElement login = services.Single(s => s.GetProperty("svcId").GetString() == "SVC1");
        Assert.Equal(("Login", "200", "75"), (login.GetProperty("svcName").GetString(), login.GetProperty("responseTime").GetString(), login.GetProperty("availability").GetString()));
        Assert.Equal(2, services.Length);

        JsonElement days = await TestApp.Json(await client.GetAsync($"api/v1/monitor/detail-period/SVC2?{q}"));
        Assert.Equal("05-02", days.EnumerateArray().Single().GetProperty("execDate").GetString());
        Assert.Equal(["SVC1"], Strings(await TestApp.Json(await client.GetAsync($"api/v1/monitor/api-list?projectName={project}&execDate=2026-05-01"))));
        JsonElement one = await TestApp.Json(await client.GetAsync($"api/v1/monitor/summary/SVC1?projectName={project}&execDate=2026-05-01"));
        Assert.Equal(300, one.GetProperty("maxTime").GetInt32());
        string[] buckets = (await TestApp.Json(await client.GetAsync($"api/v1/monitor/detail-day/SVC1?projectName={project}&execDate=2026-05-01")))
            .EnumerateArray().Select(b => b.GetProperty("execDate").GetString()!).ToArray();
        Assert.Equal(["09:00", "10:10"], buckets);
    }

    [Fact]
    public async Task S13_alert_settings_are_seeded_and_the_host_list_is_saved_and_read_back()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        JsonElement[] settings = (await TestApp.Json(await client.GetAsync($"{Sys}/alert-setting?projectName={project}&hostListEnabled=false"))).EnumerateArray().ToArray();
        Assert.Contains(settings, s => s.GetProperty("alertName").GetString() == "CPU_USAGE" && s.GetProperty("alertEnabled").GetString() == "N");

        await TestApp.Json(await client.PutAsync($"{Sys}/alert-setting?projectName={project}&hostList=db01,web01", null));
        JsonElement[] saved = (await TestApp.Json(await client.GetAsync($"{Sys}/alert-setting?projectName={project}&hostListEnabled=true"))).EnumerateArray().ToArray();
        Assert.Equal(settings.Length, saved.Length);
        Assert.All(saved, s => Assert.Equal("db01,web01", s.GetProperty("alertHostList").GetString()));
    }

    [Fact]
    public async Task S13_B5_alert_job_raises_a_host_alert_over_the_cpu_threshold()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("SSH")));
        string hostName = (await RegisterDbHost(client, project)).GetProperty("hostName").GetString()!;
        // CPU total (third of four fields) 95 over the 60 critical threshold; run queue, memory and network stay normal.
        await Sql(project, "UPDATE APIRUN_ALERT_SETTING SET ALERT_ENABLED = 'Y', ALERT_DURATION = 10 WHERE ALERT_NAME IN ('CPU_USAGE','RUNQUEUE_LENGTH','MEMORY_USAGE','NETWORK_USAGE');" +
            "INSERT INTO APIRUN_HOST_USAGE (HOST_ID, CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, NETWORK_USAGE, EXEC_DATE) SELECT HOST_ID, '80;10;95;5', '0.5;0.4;0.3', '20', '1;1', NOW() - INTERVAL 1 MINUTE FROM APIRUN_HOST;");

        string list = $"{Sys}/alert-list?projectName={project}&PageNumber=1&PageSize=10&type=HOST&level=CRITICAL&userName=&period=today&readType=N&orderBy=ALERT_ID";
        JsonElement alerts = default;
        for (int i = 0; i < 20 && (alerts.ValueKind != JsonValueKind.Array || alerts.GetArrayLength() == 0); i++)
        {
            if (i % 10 == 0) await app.Services.GetRequiredService<Quartz.IScheduler>().TriggerJob(new Quartz.JobKey("sendAlert", "monitor"));
            await Task.Delay(1000);
            alerts = (await TestApp.Json(await client.GetAsync(list))).GetProperty("data");
        }
        JsonElement alert = alerts[0];
        Assert.Equal((hostName, "CPU_USAGE exceeds 60"), (alert.GetProperty("entityKey").GetString(), alert.GetProperty("description").GetString()));
        Assert.Empty((await TestApp.Json(await client.GetAsync(list.Replace("CRITICAL", "WARNING")))).GetProperty("data").EnumerateArray());
    }

    [Fact]
    public async Task S11_db_usage_summary_and_chart_of_a_monitored_mysql()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("SSH")));
        await RegisterDbHost(client, project);
        string start = DateTime.Now.AddMinutes(-20).ToString("yyyy-MM-dd HH:mm:ss");
        JsonElement summary = default;
        try
        {
            await TestApp.Json(await client.PutAsync($"{Sys}/start-monitoring?projectName={project}", null));
            for (int i = 0; i < 40 && (summary.ValueKind != JsonValueKind.Array || summary.GetArrayLength() == 0); i++)
            {
                await Task.Delay(1000);
                string end = DateTime.Now.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss");
                summary = await TestApp.Json(await client.GetAsync($"{Sys}/db-usage-summary?projectName={project}&startDate={start}&endDate={end}"));
            }
        }
        finally
        {
            await client.PutAsync($"{Sys}/stop-monitoring?projectName={project}", null);
        }
        JsonElement db = summary[0];
        using MySqlConnection connection = new(Db.ConnectionString);
        await connection.OpenAsync();
        int maxConnections = Convert.ToInt32(await new MySqlCommand("SELECT @@max_connections", connection).ExecuteScalarAsync());
        Assert.Equal(("RDS for MySQL", maxConnections), (db.GetProperty("type").GetString(), db.GetProperty("maxConnection").GetInt32()));
        Assert.InRange(db.GetProperty("activeConnection").GetInt32(), 1, maxConnections);
        Assert.True(db.GetProperty("sessionLogicalRead").GetDouble() >= 0 && db.GetProperty("iops").GetDouble() >= 0);

        string to = DateTime.Now.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss");
        JsonElement chart = (await TestApp.Json(await client.GetAsync($"{Sys}/host-usage-chart?projectName={project}&startDate={start}&endDate={to}&hostName={Db.Server}&alias=")))[0];
        Assert.Equal(maxConnections, chart.GetProperty("dbUsageSummary").GetProperty("maxConnection").GetInt32());
    }

    /// <summary>This machine as a monitored Linux host: the sshd of .ci/sshd.sh on 127.0.0.1:22, user tmssh / tmssh.</summary>
    [Fact]
    public async Task S7_S11_db_usage_summary_and_chart_of_a_monitored_postgresql()
    {
        // The PostgreSQL that .ci/postgres.sh starts: login tm / tm, database tm.
        using var pg = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Port=5432;Username=tm;Password=tm;Database=tm");
        await pg.OpenAsync();
        int maxConnections = int.Parse((string)(await new Npgsql.NpgsqlCommand("SHOW max_connections", pg).ExecuteScalarAsync())!);
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("SSH")));
        JsonElement host = await TestApp.Json(await client.PostAsync(
            $"{Sys}/connect?projectName={project}&hostType=RDS%20for%20PostgreSQL&ipAddr=127.0.0.1&port=5432&userName=tm&password=tm&dbName=tm", null));
        Assert.StartsWith("PostgreSQL", host.GetProperty("osVersion").GetString());
        await TestApp.Json(await client.PostAsJsonAsync($"{Sys}/host?projectName={project}&monitoring=RDS", host));
        string start = DateTime.Now.AddMinutes(-20).ToString("yyyy-MM-dd HH:mm:ss");
        JsonElement summary = default;
        try
        {
            await TestApp.Json(await client.PutAsync($"{Sys}/start-monitoring?projectName={project}", null));
            for (int i = 0; i < 40 && (summary.ValueKind != JsonValueKind.Array || summary.GetArrayLength() == 0); i++)
            {
                await Task.Delay(1000);
                string end = DateTime.Now.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss");
                summary = await TestApp.Json(await client.GetAsync($"{Sys}/db-usage-summary?projectName={project}&startDate={start}&endDate={end}"));
            }
        }
        finally
        {
            await client.PutAsync($"{Sys}/stop-monitoring?projectName={project}", null);
        }
        JsonElement db = summary[0];
        Assert.Equal(("RDS for PostgreSQL", maxConnections), (db.GetProperty("type").GetString(), db.GetProperty("maxConnection").GetInt32()));
        Assert.InRange(db.GetProperty("activeConnection").GetInt32(), 1, maxConnections);
        Assert.InRange(db.GetProperty("cacheHitRatio").GetDouble(), 0, 100);
        Assert.True(db.GetProperty("sessionLogicalRead").GetDouble() >= 0 && db.GetProperty("iops").GetDouble() >= 0);

        string to = DateTime.Now.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss");
        JsonElement chart = (await TestApp.Json(await client.GetAsync($"{Sys}/host-usage-chart?projectName={project}&startDate={start}&endDate={to}&hostName=127.0.0.1&alias=")))[0];
        Assert.Equal(maxConnections, chart.GetProperty("dbUsageSummary").GetProperty("maxConnection").GetInt32());
    }

    private async Task<JsonElement> RegisterSshHost(HttpClient client, string project)
    {
        JsonElement host = await TestApp.Json(await client.PostAsync(
            $"{Sys}/connect?projectName={project}&hostType=Linux&ipAddr=127.0.0.1&port=22&userName=tmssh&password=tmssh", null));
        await TestApp.Json(await client.PostAsJsonAsync($"{Sys}/host?projectName={project}&monitoring=SSH", host));
        return host;
    }

    /// <summary>The host usage rows of a project: CPU "us;sy;total;wa", load "1;5;15", memory %, disk, time.</summary>
    private async Task<List<string[]>> UsageRows(string project)
    {
        using MySqlConnection connection = new(Db.ConnectionString + ";database=" + project);
        await connection.OpenAsync();
        using System.Data.Common.DbDataReader reader = await new MySqlCommand(
            "SELECT CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, DATE_FORMAT(EXEC_DATE, '%H:%i:%s') FROM APIRUN_HOST_USAGE ORDER BY EXEC_DATE", connection).ExecuteReaderAsync();
        List<string[]> rows = [];
        while (await reader.ReadAsync()) rows.Add(Enumerable.Range(0, 5).Select(i => reader.GetString(i)).ToArray());
        return rows;
    }

    /// <summary>Monitors this machine over SSH (the SaveHostUsage job, triggered now and then) until it has stored samples rows.</summary>
    private async Task<(JsonElement host, List<string[]> rows)> MonitorSshHost(HttpClient client, string project, int samples)
    {
        await TestApp.Json(await client.PutAsJsonAsync($"{Sys}/test-tool?projectName={project}", Tools("SSH")));
        JsonElement host = await RegisterSshHost(client, project);
        List<string[]> rows = [];
        try
        {
            await TestApp.Json(await client.PutAsync($"{Sys}/start-monitoring?projectName={project}", null));
            Assert.Equal("Y", (await TestApp.Json(await client.GetAsync($"{Sys}/check-monitoring-logging?projectName={project}"))).GetString());
            for (int i = 0; i < 60 && rows.Count < samples; i++)
            {
                if (i % 6 == 0) await app.Services.GetRequiredService<Quartz.IScheduler>().TriggerJob(new Quartz.JobKey($"{project}_saveHostUsage", "monitor"));
                await Task.Delay(1000);
                rows = await UsageRows(project);
            }
        }
        finally
        {
            await client.PutAsync($"{Sys}/stop-monitoring?projectName={project}", null);
        }
        Assert.Equal("N", (await TestApp.Json(await client.GetAsync($"{Sys}/check-monitoring-logging?projectName={project}"))).GetString());
        await Task.Delay(5000); // a run already under way stores its row
        return (host, await UsageRows(project));
    }

    [Fact]
    public async Task S8_ssh_host_is_registered_and_its_configuration_inspected()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        JsonElement host = await RegisterSshHost(client, project);
        Assert.Equal((Dns.GetHostName(), Environment.ProcessorCount.ToString(), "Linux"),
            (host.GetProperty("hostName").GetString(), host.GetProperty("cpuNum").GetString(), host.GetProperty("type").GetString()));
        Assert.Equal("tmssh", (await TestApp.Json(await client.GetAsync($"{Sys}/host?projectName={project}&ipAddr=127.0.0.1"))).GetProperty("userName").GetString());

        string q = $"projectName={project}&ipAddr=127.0.0.1";
        // mysqld_safe and the server it started both match "mysqld": pidstat gets both.
        Assert.Contains("mariadbd", await client.GetStringAsync($"{Sys}/mysql-pidstat?{q}"));
        string settings = await client.GetStringAsync($"{Sys}/mariadb-setting?{q}");
        Assert.Contains("[mysqld]", settings);
        Assert.DoesNotContain(settings.Split('\n'), line => line.TrimStart().StartsWith('#'));
    }

    [Fact]
    public async Task S10_ssh_monitoring_job_stores_this_hosts_usage()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        (JsonElement host, List<string[]> rows) = await MonitorSshHost(client, project, 1);
        Assert.NotEmpty(rows);
        string[] row = rows[^1];
        int[] cpu = row[0].Split(';').Select(int.Parse).ToArray();
        Assert.Equal(4, cpu.Length);
        Assert.Equal(cpu[2], Math.Min(100, cpu[0] + cpu[1] + cpu[3]), 5.0); // total = 100 - idle ≈ user + system + wait (+ steal)
        double[] load = row[1].Split(';').Select(double.Parse).ToArray();
        double[] procLoad = File.ReadAllText("/proc/loadavg").Split(' ').Take(3).Select(double.Parse).ToArray();
        Assert.Equal(procLoad[2], load[2], 1.0);
        Dictionary<string, double> mem = File.ReadAllLines("/proc/meminfo").ToDictionary(l => l.Split(':')[0], l => double.Parse(l.Split(':')[1].Trim().Split(' ')[0]));
        Assert.Equal((mem["MemTotal"] - mem["MemAvailable"]) / mem["MemTotal"] * 100, double.Parse(row[2]), 5.0);
        Assert.Equal(host.GetProperty("diskInfo").GetString()!.Split(';'), row[3].Split(',').Select(d => d.Split(';')[0]));
    }

    [Fact]
    public async Task S11_host_usage_summary_and_chart_of_a_monitored_linux_host()
    {
        HttpClient client = app.CreateClient();
        string project = await NewProject(client);
        string start = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
        (JsonElement host, List<string[]> rows) = await MonitorSshHost(client, project, 2);
        string end = DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss");

        JsonElement summary = Assert.Single((await TestApp.Json(await client.GetAsync($"{Sys}/host-usage-summary?projectName={project}&startDate={start}&endDate={end}"))).EnumerateArray());
        Assert.Equal(("Linux", Dns.GetHostName(), "127.0.0.1"),
            (summary.GetProperty("type").GetString(), summary.GetProperty("hostName").GetString(), summary.GetProperty("ipAddr").GetString()));
        double cpuAverage = rows.Average(r => int.Parse(r[0].Split(';')[2]));
        int total = summary.GetProperty("total").GetInt32();
        Assert.InRange(total, Math.Floor(cpuAverage), Math.Ceiling(cpuAverage));
        Assert.Equal($"{total}({host.GetProperty("cpuNum").GetString()})", summary.GetProperty("cpuUsageTotal").GetString());
        Assert.EndsWith($"({host.GetProperty("memorySize").GetString()})", summary.GetProperty("memoryUsageTotal").GetString());

        // Up to ten minutes the chart has one point per sample.
        JsonElement[] chart = (await TestApp.Json(await client.GetAsync(
            $"{Sys}/host-usage-chart?projectName={project}&startDate={start}&endDate={end}&hostName={Dns.GetHostName()}&alias="))).EnumerateArray().ToArray();
        Assert.Equal(rows.Select(r => (r[4], int.Parse(r[0].Split(';')[2]), double.Parse(r[1].Split(';')[0]))),
            chart.Select(p => (p.GetProperty("execDate").GetString()!, p.GetProperty("total").GetInt32(), p.GetProperty("oneMin").GetDouble())));
        Assert.Equal(host.GetProperty("diskInfo").GetString()!.Split(';'), chart[0].GetProperty("diskUtilizationList").EnumerateArray().Select(d => d.GetProperty("deviceName").GetString()));
        Assert.Contains(chart[^1].GetProperty("diskFreeList").EnumerateArray(), d => d.GetProperty("mounted").GetString() == "/");
        Assert.NotEmpty(chart[^1].GetProperty("hostProcessDetailList").EnumerateArray());
    }
}
