using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using OfficeOpenXml;

namespace Backend.Tests;

[Collection("app")]
public class UtilsTests(TestApp app)
{
    private const string ProjectRoot = "/testmanager/project";

    // ---------- X1 Excel templates ----------

    [Fact]
    public async Task Downloaded_templates_filled_in_import_users_services_and_scenario_tests()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);

        byte[] users = Fill(await Template(client, "user", project), null, ["Lee", "Min", $"min.{project}@localhost", "QA", "010-1", "테스터"]);
        await TestApp.Json(await Upload(client, HttpMethod.Post, $"api/v1/util/upload/user?projectName={project}", "formFile", "users.xlsx", users));
        JsonElement login = await TestApp.Json(await app.CreateClient().PostAsJsonAsync("api/v1/user/authenticate",
            new { email = $"min.{project}@localhost", password = "1234", projectName = project }));
        Assert.Equal("테스터", login.GetProperty("userGroup").GetString());

        byte[] serviceTemplate = await Template(client, "service", project);
        await TestApp.Json(await Upload(client, HttpMethod.Post, $"api/v1/util/upload/service?projectName={project}", "formFile", "svc.xlsx",
            Fill(serviceTemplate, null, ["온라인", "계좌", "조회", "SCN01", "계좌화면", "SVC001", "계좌조회", "QA", "Kim", "상"])));
        // A second import of a known service id updates that service in place.
        await TestApp.Json(await Upload(client, HttpMethod.Post, $"api/v1/util/upload/service?projectName={project}", "formFile", "svc.xlsx",
            Fill(serviceTemplate, null, ["온라인", "계좌", "조회", "SCN01", "계좌화면", "SVC001", "계좌조회V2", "QA", "Kim", "상"],
                                        ["온라인", "카드", "조회", "SCN02", "카드화면", "SVC002", "카드조회", "QA", "Lee", "중"])));
        JsonElement services = (await TestApp.Json(await client.GetAsync($"api/v1/service?projectName={project}"))).GetProperty("data");
        Assert.Equal(["SVC001:계좌조회V2:상", "SVC002:카드조회:중"], services.EnumerateArray()
            .Select(s => $"{s.GetProperty("svcId")}:{s.GetProperty("svcName")}:{s.GetProperty("priority")}").Order().ToArray());

        await UploadScenarioTests(client, project, "TC01");
        JsonElement scenarios = (await TestApp.Json(await client.GetAsync($"api/v1/scenariotest?projectName={project}"))).GetProperty("data");
        JsonElement tc = Assert.Single(scenarios.EnumerateArray());
        Assert.Equal(("TC01", "TS01", "미수행"), (tc.GetProperty("testCase").GetString(), tc.GetProperty("testScenario").GetString(), tc.GetProperty("status").GetString()));
    }

    [Fact]
    public async Task Performance_test_and_apm_templates_import_with_workload_and_filter()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/perftest/workload?projectName={project}", new
        {
            asIsTph = "5400", targetTph = "10800", subTotal = "", targetRt = "3", targetCpuUsage = "70", sstVuser = "1", ctVuser = "100", stVuser = "200",
            sstRate = "200", stRate = "200", rampUp = "60", stepCount = "1", duration = "600", durationDelayTime = "60", durationMeasureTime = "540",
        }));
        byte[] tests = Fill(await Template(client, "perftest", project), null,
            ["1", "온라인", "계좌", "조회", "SCN01", "계좌화면", "login", "상", "Y", "QA", "Kim", "3600", ""],
            ["2", "온라인", "계좌", "이체", "SCN02", "이체화면", "transfer", "중", "Y", "QA", "Lee", "1800", ""]);
        await TestApp.Json(await Upload(client, HttpMethod.Post, $"api/v1/util/upload/perftest?projectName={project}", "formFile", "t.xlsx", tests));
        JsonElement list = await TestApp.Json(await client.GetAsync($"api/v1/perftest?projectName={project}"));
        string text = list.GetRawText();
        Assert.Contains("\"login\"", text);
        Assert.Contains("\"transfer\"", text);

        // The service list gives the APM import the services it reports on; rows whose name holds a filter word are left out.
        await TestApp.Json(await Upload(client, HttpMethod.Post, $"api/v1/util/upload/service?projectName={project}", "formFile", "svc.xlsx",
            Fill(await Template(client, "service", project), null, ["온라인", "계좌", "조회", "SCN01", "계좌화면", "SVC001", "계좌조회", "QA", "Kim", "상"],
                                                              ["온라인", "계좌", "조회", "SCN09", "테스트화면", "TEST_SVC", "테스트", "QA", "Kim", "하"])));
        string day = DateTime.Now.ToString("yyyy-MM-dd");
        byte[] apm = Fill(await Template(client, "apm", project), day, ["SVC001", "100", "120", "900", "3", "10", "2", "0", "5"], ["TEST_SVC", "5", "777", "777", "1", "1", "1", "1", "1"]);
        await TestApp.Json(await Upload(client, HttpMethod.Post, $"api/v1/util/upload/apm?projectName={project}&filter=TEST", "formFile", "apm.xlsx", apm));
        JsonElement trend = await TestApp.Json(await client.GetAsync($"api/v1/dashboard/servicetest/rt-trend/SVC001?projectName={project}"));
        JsonElement point = Assert.Single(trend.EnumerateArray());
        Assert.Equal(("120", "10", "5"), (point.GetProperty("avgTime").GetString(), point.GetProperty("sqlTime").GetString(), point.GetProperty("cpuTime").GetString()));
        JsonElement filtered = await TestApp.Json(await client.GetAsync($"api/v1/dashboard/servicetest/rt-trend/TEST_SVC?projectName={project}"));
        Assert.Empty(filtered.EnumerateArray());
    }

    // ---------- X2 test scripts and data files ----------

    [Fact]
    public async Task Test_scripts_and_data_files_are_kept_in_the_project_folder_and_downloaded_back()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/system/test-tool?projectName={project}", new
        {
            testTool = "JM", influxDbUrl = "", influxDbToken = "", testToolPath = "", testToolOs = "Linux", grafanaUrl = "",
            monitoring = "", whatapUrl = "", whatapToken = "", whatapProjectCode = "",
        }));
        await app.RegisterAndLoginAsync(client, project); // the login lays out the project folder of a JMeter project

        string jmx = "<jmeterTestPlan>\n<HTTPSamplerProxy guiclass=\"HttpTestSampleGui\" testclass=\"HTTPSamplerProxy\" testname=\"login\">\n</HTTPSamplerProxy>\n</jmeterTestPlan>\n";
        await TestApp.Json(await Upload(client, HttpMethod.Put, $"api/v1/util/upload/jmxfile?projectName={project}&testId=1&testCase=login&tester=Kim", "formFile", "1_login.jmx", Encoding.UTF8.GetBytes(jmx)));
        Assert.Equal(jmx, await client.GetStringAsync($"api/v1/util/download/jmeter-script?projectName={project}&id=1&testCase=login"));
        JsonElement jmxFiles = await TestApp.Json(await client.GetAsync($"api/v1/perftest/attachments?projectName={project}&id=1&fileType=.jmx"));
        Assert.Contains("1_login.jmx", jmxFiles.GetRawText());

        await TestApp.Json(await Upload(client, HttpMethod.Post, $"api/v1/util/upload/pythonfile?projectName={project}&id=7&testCase=search&tester=Kim", "formFile", "7_search.py",
            Encoding.UTF8.GetBytes("from selenium import webdriver\ndriver = webdriver.Chrome()\n")));
        JsonElement pyFiles = await TestApp.Json(await client.GetAsync($"api/v1/scenariotest/attachments?projectName={project}&id=7"));
        Assert.Contains("7_search.py", pyFiles.GetRawText());

        await TestApp.Json(await Upload(client, HttpMethod.Put, $"api/v1/util/upload/jmeter-datafile?projectName={project}&testCase=1_login", "csvFile", "users.csv", Encoding.UTF8.GetBytes("user,pw\nu1,p1\n")));
        Assert.Equal("user,pw\nu1,p1\n", File.ReadAllText(Path.Combine(ProjectRoot, project, "200_설계", "230_시나리오설계", "단위부하", "1_login", "users.csv")));

        // A LoadRunner script folder (as VuGen saves it in the project tree) comes back zipped.
        string lrScript = Path.Combine(ProjectRoot, project, "200_DESIGN", "220_SCRIPT-DESIGN", "9_order");
        Directory.CreateDirectory(lrScript);
        File.WriteAllText(Path.Combine(lrScript, "Action.c"), "Action() { return 0; }");
        using var zip = new ZipArchive(await client.GetStreamAsync($"api/v1/util/download/loadrunner-script?projectName={project}&id=9&testCase=order"));
        Assert.Equal("Action.c", Assert.Single(zip.Entries).FullName);
    }

    // ---------- X3 Postman import ----------

    [Fact]
    public async Task Postman_collection_becomes_services_with_rest_steps()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await TestApp.Json(await Upload(client, HttpMethod.Put, $"api/v1/util/upload/postman?projectName={project}", "formFile", "bank.json", Encoding.UTF8.GetBytes(Collection("login"))));
        // Importing again updates the same services and steps.
        await TestApp.Json(await Upload(client, HttpMethod.Put, $"api/v1/util/upload/postman?projectName={project}", "formFile", "bank.json", Encoding.UTF8.GetBytes(Collection("signin"))));

        JsonElement services = (await TestApp.Json(await client.GetAsync($"api/v1/service?projectName={project}"))).GetProperty("data");
        Dictionary<string, string> ids = services.EnumerateArray().ToDictionary(s => s.GetProperty("svcId").GetString()!, s => s.GetProperty("id").GetString()!);
        Assert.Equal(["getAccount", "login"], ids.Keys.Order().ToArray());

        JsonElement get = Assert.Single((await TestApp.Json(await client.GetAsync($"api/v1/restbuilder?projectName={project}&id={ids["getAccount"]}&testType=0"))).EnumerateArray());
        Assert.Equal("{BaseUri}/api/accounts", get.GetProperty("url").GetString());
        Assert.Contains("\"account id\"", get.GetProperty("jsonString").GetString());
        JsonElement post = Assert.Single((await TestApp.Json(await client.GetAsync($"api/v1/restbuilder?projectName={project}&id={ids["login"]}&testType=0"))).EnumerateArray());
        Assert.Equal("{BaseUri}/api/signin", post.GetProperty("url").GetString());
        Assert.Equal("user:kim&pw:1234", post.GetProperty("postDataDb").GetString());
    }

    // ---------- X4 e-mail ----------

    [Fact]
    public async Task Mail_goes_through_the_project_smtp_server_with_its_attachment()
    {
        using var smtp = new SmtpStandIn();
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/system/notification-setting?projectName={project}", new
        {
            smtpServer = "127.0.0.1", smtpPort = smtp.Port.ToString(), smtpUserName = "mailer", smtpPassword = "secret", smtpEnabled = "1",
            slackEnabled = "0", lineEnabled = "0",
        }));

        using var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("report body")), "formFile", "result.txt" } };
        await TestApp.Json(await client.PutAsync($"api/v1/util/send-email?projectName={project}&to=qa@localhost&subject=Daily&html=%3Cb%3Edone%3C%2Fb%3E", form));

        string mail = await smtp.Received.Task.WaitAsync(TimeSpan.FromSeconds(20));
        Assert.Equal("mailer\0secret", smtp.Credentials);
        Assert.Contains("To: qa@localhost", mail);
        Assert.Contains("Subject: Daily", mail);
        Assert.Contains("<b>done</b>", mail);
        Assert.Contains("filename=result.txt", mail);
    }

    // ---------- X5 report export ----------

    [Fact]
    public async Task Report_export_renders_the_project_data_and_keeps_a_copy()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await UploadScenarioTests(client, project, "TC77");

        HttpResponseMessage response = await client.GetAsync($"api/v1/util/report?projectName={project}&Format=CSV&ReportName=시나리오테스트대상목록&Cycle=1&TestType=통합");
        string csv = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, csv);
        Assert.Equal("시나리오테스트대상목록.csv", response.Content.Headers.ContentDisposition!.FileNameStar);
        Assert.Contains("TC77", csv);
        Assert.Contains("계좌조회시나리오", csv);
        string copy = Path.Combine(AppContext.BaseDirectory, "wwwroot", "download", "report", "시나리오테스트대상목록", "시나리오테스트대상목록.csv");
        Assert.Equal(csv, File.ReadAllText(copy));
    }

    // ---------- X7 recording proxy: the port check ----------

    [Fact]
    public async Task Port_status_tells_a_port_in_use_from_a_free_one()
    {
        HttpClient client = app.CreateClient();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Assert.False((await TestApp.Json(await client.GetAsync($"api/v1/util/port-status?projectName=any&portNum={port}"))).GetBoolean());
        listener.Stop();
        Assert.True((await TestApp.Json(await client.GetAsync($"api/v1/util/port-status?projectName=any&portNum={port}"))).GetBoolean());
    }

    // ---------- rules and error paths ----------

    [Fact]
    public async Task Uploads_refuse_files_that_do_not_fit()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);

        // A sheet that is not the template (wrong column count), and an APM sheet not named by its date.
        byte[] wrongColumns = Fill(await Template(client, "service", project), null, ["a", "b"]);
        Assert.Equal(HttpStatusCode.BadRequest, (await Upload(client, HttpMethod.Post, $"api/v1/util/upload/user?projectName={project}", "formFile", "u.xlsx", wrongColumns)).StatusCode);
        Assert.False((await Upload(client, HttpMethod.Post, $"api/v1/util/upload/apm?projectName={project}", "formFile", "a.xlsx",
            Fill(await Template(client, "apm", project), "Sheet1", ["SVC1", "1", "1", "1", "1", "1", "1", "1", "1"]))).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Upload(client, HttpMethod.Post, $"api/v1/util/upload/service?projectName={project}", "formFile", "s.csv", [1])).StatusCode);

        // Scripts must be named after the test and hold what they claim to be.
        byte[] jmx = Encoding.UTF8.GetBytes("<x guiclass=\"HttpTestSampleGui\" testname=\"logout\"/>");
        Assert.Equal(HttpStatusCode.BadRequest, (await Upload(client, HttpMethod.Put, $"api/v1/util/upload/jmxfile?projectName={project}&testId=1&testCase=login&tester=K", "formFile", "2_login.jmx", jmx)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Upload(client, HttpMethod.Put, $"api/v1/util/upload/jmxfile?projectName={project}&testId=1&testCase=login&tester=K", "formFile", "1_login.jmx", jmx)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Upload(client, HttpMethod.Post, $"api/v1/util/upload/pythonfile?projectName={project}&id=1&testCase=t&tester=K", "formFile", "1_t.py", Encoding.UTF8.GetBytes("print(1)"))).StatusCode);

        // A report needs its format and name; mail needs its recipient, subject and body.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"api/v1/util/report?projectName={project}&ReportName=종합상황판")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync($"api/v1/util/send-email?projectName={project}&to=a@localhost&subject=s", null)).StatusCode);
    }

    // ---------- helpers ----------

    private static async Task<byte[]> Template(HttpClient client, string kind, string project)
    {
        HttpResponseMessage response = await client.GetAsync($"api/v1/util/download/{kind}?projectName={project}");
        Assert.True(response.IsSuccessStatusCode, $"{kind} template: {(int)response.StatusCode}");
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.Content.Headers.ContentType!.MediaType);
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>Writes rows under the header row of a template; renames the sheet when a name is given.</summary>
    private static byte[] Fill(byte[] template, string? sheetName, params string[][] rows)
    {
        using var package = new ExcelPackage(new MemoryStream(template));
        ExcelWorksheet sheet = package.Workbook.Worksheets[0];
        if (sheetName != null) sheet.Name = sheetName;
        for (int r = 0; r < rows.Length; r++)
            for (int c = 0; c < rows[r].Length; c++)
                sheet.Cells[r + 2, c + 1].Value = rows[r][c];
        return package.GetAsByteArray();
    }

    private static async Task UploadScenarioTests(HttpClient client, string project, string testCaseId)
    {
        byte[] sheet = Fill(await Template(client, "scenariotest", project), null,
            ["1", "온라인", "계좌", "조회", "TS01", "계좌조회시나리오", "SCN01", "계좌화면", "상", "N", "-", "통합", "1", testCaseId, "계좌조회", "2024-05-01", "Kim", "1.로그인", "acct=1", "조회성공"]);
        await TestApp.Json(await Upload(client, HttpMethod.Post, $"api/v1/util/upload/scenariotest?projectName={project}", "formFile", "sc.xlsx", sheet));
    }

    private static Task<HttpResponseMessage> Upload(HttpClient client, HttpMethod method, string url, string field, string fileName, byte[] content) =>
        client.SendAsync(new HttpRequestMessage(method, url) { Content = new MultipartFormDataContent { { new ByteArrayContent(content), field, fileName } } });

    private static string Collection(string loginPath) => """
        {"info": {"_postman_id": "1", "name": "Bank", "schema": "https://schema.getpostman.com/json/collection/v2.1.0/collection.json"},
         "item": [
          {"name": "accounts", "item": [
            {"name": "getAccount", "request": {"method": "GET", "header": [{"key": "Accept", "value": "application/json", "type": "text"}],
              "url": {"raw": "http://localhost/api/accounts?id=1", "host": ["localhost"], "path": ["api", "accounts"],
                      "query": [{"key": "id", "value": "1", "description": "account id"}]}}}]},
          {"name": "login", "request": {"method": "POST", "header": [],
            "body": {"mode": "formdata", "formdata": [{"key": "user", "value": "kim"}, {"key": "pw", "value": "1234"}]},
            "url": {"raw": "http://localhost/api/LOGIN", "host": ["localhost"], "path": ["api", "LOGIN"]}}}]}
        """.Replace("LOGIN", loginPath);

    /// <summary>
    /// A one-message SMTP server on 127.0.0.1 with STARTTLS and AUTH PLAIN, as the project mail needs.
    /// Its self-signed certificate is trusted for the current user while it runs.
    /// </summary>
    private sealed class SmtpStandIn : IDisposable
    {
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly X509Certificate2 _certificate;
        private readonly X509Store _trust = new(StoreName.Root, StoreLocation.CurrentUser);

        public int Port { get; }
        public string? Credentials { get; private set; }
        public TaskCompletionSource<string> Received { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public SmtpStandIn()
        {
            using RSA key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            using X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            _certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
            _trust.Open(OpenFlags.ReadWrite);
            _trust.Add(X509CertificateLoader.LoadCertificate(_certificate.RawData));
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            try
            {
                using TcpClient tcp = await _listener.AcceptTcpClientAsync();
                Stream stream = tcp.GetStream();
                var (reader, writer) = Open(stream);
                await writer.WriteLineAsync("220 localhost ESMTP");
                string? line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb is "EHLO" or "HELO")
                        await writer.WriteLineAsync(stream is SslStream ? "250-localhost\r\n250 AUTH PLAIN" : "250-localhost\r\n250 STARTTLS");
                    else if (verb == "STARTTLS")
                    {
                        await writer.WriteLineAsync("220 ready");
                        var tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(_certificate);
                        stream = tls;
                        (reader, writer) = Open(stream);
                    }
                    else if (verb == "AUTH")
                    {
                        string[] parts = line.Split(' ');
                        string response = parts.Length > 2 ? parts[2] : await Ask(reader, writer);
                        Credentials = Encoding.UTF8.GetString(Convert.FromBase64String(response)).TrimStart('\0');
                        await writer.WriteLineAsync("235 ok");
                    }
                    else if (verb == "DATA")
                    {
                        await writer.WriteLineAsync("354 go on");
                        var message = new StringBuilder();
                        while ((line = await reader.ReadLineAsync()) != null && line != ".") message.AppendLine(line);
                        await writer.WriteLineAsync("250 queued");
                        Received.TrySetResult(message.ToString());
                    }
                    else if (verb == "QUIT")
                    {
                        await writer.WriteLineAsync("221 bye");
                        break;
                    }
                    else await writer.WriteLineAsync("250 ok");
                }
            }
            catch (Exception e)
            {
                Received.TrySetException(e);
            }
        }

        private static async Task<string> Ask(StreamReader reader, StreamWriter writer)
        {
            await writer.WriteLineAsync("334 ");
            return (await reader.ReadLineAsync())!;
        }

        private static (StreamReader, StreamWriter) Open(Stream stream) =>
            (new StreamReader(stream, Encoding.ASCII, false, 1024, true), new StreamWriter(stream, Encoding.ASCII, 1024, true) { NewLine = "\r\n", AutoFlush = true });

        public void Dispose()
        {
            _listener.Stop();
            _trust.Remove(X509CertificateLoader.LoadCertificate(_certificate.RawData));
            _trust.Dispose();
            _certificate.Dispose();
        }
    }
}
