using System.Data;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Backend.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace Backend.Tests;

/// <summary>Performance tests: cases, workload, load generators, sub-tests, JMeter scripts, results, schedules.</summary>
[Collection("app")]
public class PerfTests(TestApp app)
{
    private const string Sst = "단위부하";
    private const string Ct = "목표부하";

    private static string Q(string s) => Uri.EscapeDataString(s);

    /// <summary>A licensed project, a logged-in administrator and one test case "orderQuery" (id 1) with automation on.</summary>
    private async Task<(HttpClient client, string project)> ProjectWithTestAsync()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/perftest?projectName={project}&fullName=kim", new
        {
            type = "A", bizType = "주문", testCase = "orderQuery", useType = "Y", sstOnly = "N", automation = "Y", comment = "c",
            asIsCnt = "100", targetCnt = "150", sstVuser = "5", sstTargetTps = "1", sstTargetRt = "3", sstPacingTime = "5",
            ctVuser = "10", ctTargetTps = "2", ctTargetRt = "3", ctPacingTime = "5",
        }));
        return (client, project);
    }

    private static async Task PutWorkloadAsync(HttpClient client, string project) =>
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/perftest/workload?projectName={project}", new
        {
            asIsTph = "1000", targetTph = "1500", subTotal = "A:400:500", targetRt = "3", sstVuser = "100", ctVuser = "500", stVuser = "1000",
            sstRate = "200", stRate = "200", rampUp = "60", stepCount = "5", duration = "600", durationDelayTime = "60", durationMeasureTime = "300",
        }));

    private static async Task PutTestToolAsync(HttpClient client, string project, string influxUrl = "") =>
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/system/test-tool?projectName={project}", new
        {
            testTool = "JM", testToolPath = "/testmanager/apache-jmeter-5.6.3", testToolOs = "Linux", influxDbUrl = influxUrl, influxDbToken = "token",
            grafanaUrl = "", monitoring = "", whatapUrl = "", whatapToken = "",
        }));

    /// <summary>The 단위부하 script folder of the project; on Linux the program keeps project files under /testmanager/project.</summary>
    private static string ScriptFolder(string project) =>
        Directory.CreateDirectory(Path.Combine("/testmanager/project", project, "200_설계", "230_시나리오설계", Sst)).FullName;

    /// <summary>A JMeter script as the program expects it: a ConcurrencyThreadGroup "1_orderQuery" with the 1_vuser and 1_pacingTime variables.</summary>
    private static string Jmx => """
        <?xml version="1.0" encoding="UTF-8"?>
        <jmeterTestPlan version="1.2" properties="5.0" jmeter="5.6.3">
          <hashTree>
            <TestPlan guiclass="TestPlanGui" testclass="TestPlan" testname="Test Plan" enabled="true">
            </TestPlan>
            <hashTree>
              <com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroup guiclass="com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroupGui" testclass="com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroup" testname="1_orderQuery" enabled="true">
                <stringProp name="ThreadGroup.on_sample_error">continue</stringProp>
                <stringProp name="TargetLevel">${1_vuser}</stringProp>
                <stringProp name="RampUp">60</stringProp>
                <stringProp name="Steps">5</stringProp>
                <stringProp name="Hold">600</stringProp>
              </com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroup>
              <hashTree>
                <Arguments guiclass="ArgumentsPanel" testclass="Arguments" testname="User Defined Variables" enabled="true">
                  <collectionProp name="Arguments.arguments">
                    <elementProp name="1_vuser" elementType="Argument">
                      <stringProp name="Argument.name">1_vuser</stringProp>
                      <stringProp name="Argument.value">5</stringProp>
                    </elementProp>
                    <elementProp name="1_pacingTime" elementType="Argument">
                      <stringProp name="Argument.name">1_pacingTime</stringProp>
                      <stringProp name="Argument.value">5000</stringProp>
                    </elementProp>
                  </collectionProp>
                </Arguments>
                <hashTree/>
                <CSVDataSet guiclass="TestBeanGUI" testclass="CSVDataSet" testname="CSV Data Set Config" enabled="true">
                  <stringProp name="filename">users.csv</stringProp>
                </CSVDataSet>
                <hashTree/>
                <TransactionController guiclass="TransactionControllerGui" testclass="TransactionController" testname="1_orderQuery" enabled="true">
                </TransactionController>
                <hashTree>
                  <HTTPSamplerProxy guiclass="HttpTestSampleGui" testclass="HTTPSamplerProxy" testname="orderQuery" enabled="true">
                  </HTTPSamplerProxy>
                  <hashTree/>
                </hashTree>
              </hashTree>
            </hashTree>
          </hashTree>
        </jmeterTestPlan>
        """;

    private static async Task UploadJmxAsync(HttpClient client, string project)
    {
        ScriptFolder(project);
        using var form = new MultipartFormDataContent();
        form.Add(new StringContent(Jmx), "formFile", "1_orderQuery.jmx");
        await TestApp.Json(await client.PutAsync($"api/v1/util/upload/jmxfile?projectName={project}&testId=1&testCase=orderQuery&tester=kim", form));
    }

    [Fact]
    public async Task P1_test_cases_register_edit_search_and_delete()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/perftest?projectName={project}&fullName=kim", new
        {
            type = "B", bizType = "주문", testCase = "orderSave", useType = "Y", sstOnly = "Y", automation = "Y", comment = "c",
            asIsCnt = "50", targetCnt = "60", sstVuser = "3", sstTargetTps = "0.5", sstTargetRt = "2", sstPacingTime = "6",
        }));

        JsonElement list = await TestApp.Json(await client.GetAsync($"api/v1/perftest?projectName={project}&PageNumber=1&PageSize=20"));
        JsonElement[] rows = list.GetProperty("data").EnumerateArray().ToArray();
        Assert.Equal(2, list.GetProperty("totalRecords").GetInt32());
        Assert.Equal(["orderQuery", "orderSave", ""], rows.Select(r => r.GetProperty("testCase").GetString()));
        Assert.Equal("TOTAL", rows[2].GetProperty("type").GetString());
        Assert.Equal("150", rows[2].GetProperty("asIsCnt").GetString());
        Assert.Equal("1.5", rows[2].GetProperty("sstTargetTps").GetString());
        Assert.Equal("Y", (await TestApp.Json(await client.GetAsync($"api/v1/perftest/1?projectName={project}"))).GetProperty("automation").GetString());

        JsonElement search = await TestApp.Json(await client.GetAsync($"api/v1/perftest?projectName={project}&PageNumber=1&PageSize=20&Type=B&OrderBy=testcase"));
        Assert.Equal("orderSave", search.GetProperty("data")[0].GetProperty("testCase").GetString());
        Assert.Equal(1, search.GetProperty("totalRecords").GetInt32());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/perftest/2?projectName={project}&fullName=kim", new
        {
            type = "B", bizType = "결제", testCase = "orderSave", useType = "Y", sstOnly = "Y", automation = "Y", comment = "edited",
            asIsCnt = "70", targetCnt = "80", sstVuser = "4", sstTargetTps = "0.7", sstTargetRt = "2", sstPacingTime = "6",
        }));
        JsonElement edited = await TestApp.Json(await client.GetAsync($"api/v1/perftest/2?projectName={project}"));
        Assert.Equal("결제", edited.GetProperty("bizType").GetString());
        Assert.Equal("70", edited.GetProperty("asIsCnt").GetString());
        Assert.Equal("2", (await TestApp.Json(await client.GetAsync($"api/v1/perftest/testid?projectName={project}&testCase=orderSave"))).ToString());

        await TestApp.Json(await client.DeleteAsync($"api/v1/perftest/2?projectName={project}"));
        Assert.Equal("0", (await TestApp.Json(await client.GetAsync($"api/v1/perftest/dupcheck?projectName={project}&testcase=orderSave"))).ToString());
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/perftest/dupcheck?projectName={project}&testcase=orderQuery"))).ToString());
    }

    [Fact]
    public async Task P2_workload_is_saved_and_split_into_per_case_targets()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);
        await PutWorkloadAsync(client, project);

        JsonElement setting = await TestApp.Json(await client.GetAsync($"api/v1/perftest/workloadsetting?projectName={project}"));
        Assert.Equal("1500", setting.GetProperty("targetTph").GetString());
        Assert.Equal("A:400:500", setting.GetProperty("subTotal").GetString());

        // The code's own worked example: type A with 100 TPH of the A subtotal 400/500.
        JsonElement w = await TestApp.Json(await client.GetAsync($"api/v1/perftest/workload-calculation?projectName={project}&type=A&asIsTph=100"));
        Assert.Equal("120.00", w.GetProperty("eachTargetTph").GetString());
        Assert.Equal("25", w.GetProperty("asIsRate").GetString());
        Assert.Equal("20", w.GetProperty("targetRate").GetString());
        Assert.Equal("40", w.GetProperty("ctVuser").GetString());
        Assert.Equal("0.03", w.GetProperty("ctTargetTps").GetString());
        Assert.Equal("1333.33", w.GetProperty("ctPacingTime").GetString());
        Assert.Equal("0.06", w.GetProperty("sstTargetTps").GetString());
        // Endurance at etRate 100 % carries the compound users and TPS.
        Assert.Equal("40", w.GetProperty("etVuser").GetString());
        Assert.Equal("0.03", w.GetProperty("etTargetTps").GetString());
    }

    [Fact]
    public async Task P4_load_generators_are_listed_probed_reserved_and_activated()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();
        await PutTestToolAsync(client, project);
        // A stand-in JMeter server port (appSettings jmeterServerPort 1099) on a loopback address of its own.
        string up = $"127.0.{Random.Shared.Next(60, 250)}.{Random.Shared.Next(2, 250)}";
        string down = "127.0.59.1";
        using var listener = new TcpListener(IPAddress.Parse(up), 1099);
        listener.Start();
        foreach ((string host, string ip) in new[] { ("lg1", up), ("lg2", down) })
        {
            await TestApp.Json(await client.PostAsJsonAsync($"api/v1/system/load-generator?projectName={project}&ipAddr={ip}",
                new { hostName = host + project, ipAddr = ip, os = "Linux", cpuNum = "4", memorySize = "8G" }));
        }

        JsonElement agents = await TestApp.Json(await client.GetAsync($"api/v1/subtest/loadgenerators?projectName={project}"));
        Assert.Equal("대기중", agents.EnumerateArray().Single(a => a.GetProperty("ipAddr").GetString() == up).GetProperty("status").GetString());
        Assert.Equal("접속오류", agents.EnumerateArray().Single(a => a.GetProperty("ipAddr").GetString() == down).GetProperty("status").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/subtest/loadgenerators/{up}?projectName={project}", new
        {
            ipAddr = up, tester = "kim", status = "예약중", projectName = project, startTime = "2030-01-01 10:00", endTime = "2030-01-01 12:00",
        }));
        Assert.Equal("예약중", (await TestApp.Json(await client.GetAsync($"api/v1/subtest/loadgenerators/{up}?projectName={project}"))).GetProperty("status").GetString());

        await TestApp.Json(await client.PutAsync($"api/v1/subtest/loadgenerators/status?projectName={project}&tester=kim&activeEnabled=true", null));
        JsonElement active = (await TestApp.Json(await client.GetAsync($"api/v1/subtest/loadgenerators?projectName={project}")))
            .EnumerateArray().Single(a => a.GetProperty("ipAddr").GetString() == up);
        Assert.Equal("사용중", active.GetProperty("status").GetString());
        Assert.Equal("kim", active.GetProperty("tester").GetString());

        await TestApp.Json(await client.PutAsync($"api/v1/subtest/loadgenerators/status?projectName={project}&tester=kim&activeEnabled=false", null));
        Assert.Equal("대기중", (await TestApp.Json(await client.GetAsync($"api/v1/subtest/loadgenerators/{up}?projectName={project}"))).GetProperty("status").GetString());
    }

    [Fact]
    public async Task P5_sub_tests_are_listed_per_phase_and_take_results()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();

        JsonElement sst = await TestApp.Json(await client.GetAsync($"api/v1/subtest?projectName={project}&testType={Q(Sst)}&PageNumber=1&PageSize=10"));
        Assert.Equal(1, sst.GetProperty("totalRecords").GetInt32());
        Assert.Equal("미수행", sst.GetProperty("data")[0].GetProperty("status").GetString());
        JsonElement ct = await TestApp.Json(await client.GetAsync($"api/v1/subtest?projectName={project}&testType={Q(Ct)}&PageNumber=1&PageSize=10"));
        Assert.Equal(["orderQuery", ""], ct.GetProperty("data").EnumerateArray().Select(r => r.GetProperty("testCase").GetString()));
        Assert.Equal("10", ct.GetProperty("data")[1].GetProperty("targetUser").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/subtest/1?projectName={project}&testType={Q(Sst)}", new
        {
            cycle = "1", transactionName = "1_orderQuery", execDate = "2024-01-01 10:00:00", status = "성공", actualTps = "1.2", tpsRate = "100",
            actualRt = "0.5", actual90Pct = "0.7", rtRate = "100", executed = "10", passed = "10", failed = "0", executedRate = "100", comment = "ok",
        }));
        JsonElement one = await TestApp.Json(await client.GetAsync($"api/v1/subtest/1?projectName={project}&testType={Q(Sst)}"));
        Assert.Equal("성공", one.GetProperty("status").GetString());
        Assert.Equal("1.2", one.GetProperty("actualTps").GetString());
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/subtest/cycle?projectName={project}&testType={Q(Sst)}"))).ToString());

        // A result taken from the run history (response time in ms): 1.9 of 2 TPS is 95 %, below the 99 % pass mark.
        await TestApp.Json(await client.PutAsync($"api/v1/subtest/test-result?projectName={project}&testId=1&testType={Q(Ct)}" +
            "&transactionName=1_orderQuery&execDate=01021000&actualTps=1.9&actualRt=400&executed=20&passed=19&failed=1&executedRate=95", null));
        JsonElement ctRow = await TestApp.Json(await client.GetAsync($"api/v1/subtest/1?projectName={project}&testType={Q(Ct)}"));
        Assert.Equal("95", ctRow.GetProperty("tpsRate").GetString());
        Assert.Equal("750", ctRow.GetProperty("rtRate").GetString());
        Assert.Equal("실패", ctRow.GetProperty("status").GetString());
    }

    [Fact]
    public async Task P6_jmeter_script_load_profile_and_run_time_settings()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();
        await PutWorkloadAsync(client, project);
        await PutTestToolAsync(client, project);
        await UploadJmxAsync(client, project);
        string jmx = Path.Combine(ScriptFolder(project), "1_orderQuery.jmx");
        File.Delete(jmx); // the load profile restores the script stored with the test

        JsonElement profile = await TestApp.Json(await client.GetAsync($"api/v1/subtest/loadprofile?projectName={project}&testId=1&testCase=orderQuery&testType={Q(Sst)}"));
        Assert.Equal("orderQuery", profile[0].GetProperty("testCase").GetString());
        Assert.Equal("5", profile[0].GetProperty("user").GetString());
        Assert.Equal("5000", profile[0].GetProperty("pacingTime").GetString());
        Assert.Equal("합계", profile[1].GetProperty("no").GetString());
        Assert.Equal(["users.csv"], (await TestApp.Json(await client.GetAsync($"api/v1/subtest/transactions?projectName={project}&testId=1&testCase=orderQuery"))).EnumerateArray().Select(x => x.GetString()));
        Assert.Equal(["1_orderQuery"], (await TestApp.Json(await client.GetAsync($"api/v1/subtest/transactionlist-jmx?projectName={project}&testId=1&testCase=orderQuery&testType={Q(Sst)}"))).EnumerateArray().Select(x => x.GetString()));

        Assert.True((await TestApp.Json(await client.PutAsync($"api/v1/subtest/jmeter-setting?projectName={project}&TestId=1&TestCase=orderQuery&TestType={Q(Sst)}" +
            "&Vuser=10&RampUp=30&StepCount=3&Duration=120&PacingTime=2000", null))).GetBoolean());
        string text = File.ReadAllText(jmx);
        Assert.Contains("<stringProp name=\"Argument.value\">10</stringProp>", text);
        Assert.Contains("<stringProp name=\"Hold\">120</stringProp>", text);
        JsonElement runtime = await TestApp.Json(await client.GetAsync($"api/v1/subtest/runtime-setting?projectName={project}"));
        Assert.Equal("30", runtime.GetProperty("ramUp").GetString());
        Assert.Equal("120", runtime.GetProperty("duration").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/perftest/jmetersetting?projectName={project}&testId=1&testcase=orderQuery",
            new { sstVuser = "7", sstPacingTime = "3000", rampUp = "20", stepCount = "2", duration = "90", errorMode = "stopthread" }));
        Assert.Equal("stopthread", (await TestApp.Json(await client.GetAsync($"api/v1/perftest/errormode?projectName={project}&id=1&testcase=orderQuery"))).GetString());
        Assert.Contains("<stringProp name=\"RampUp\">20</stringProp>", File.ReadAllText(jmx));
        Assert.Equal("90", (await TestApp.Json(await client.GetAsync($"api/v1/subtest/runtime-setting?projectName={project}"))).GetProperty("duration").GetString());

        JsonElement ramp = await TestApp.Json(await client.GetAsync($"api/v1/subtest/testschedule?projectName={project}&rampUp=10&maxUser=10&duration=5"));
        Assert.Equal(10.0, ramp.EnumerateArray().Max(p => p.GetProperty("value").GetDouble()), 3);
    }

    /// <summary>
    /// JMeter is not installed here, so the result file a run leaves (1_orderQuery_MMddHHmm.csv) is fed to the
    /// program's own post-run import (JmeterService.ExportCSV + UpdateTestResultAsync); the analysis routes then read it.
    /// </summary>
    [Fact]
    public async Task P9_imported_jmeter_results_are_analysed()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();
        await PutWorkloadAsync(client, project);
        await PutTestToolAsync(client, project);
        // ramp-up 60 s, delay 60 s, duration 600 s: samples between start+120 s and start+660 s are measured.
        DateTime start = new DateTime(2025, 3, 15, 9, 30, 0);
        string dir = Directory.CreateTempSubdirectory("perf").FullName;
        string csv = Path.Combine(dir, "1_orderQuery_03150930.csv");
        var lines = new List<string> { "timeStamp,elapsed,label,responseCode,responseMessage,threadName,dataType,success,failureMessage,bytes,sentBytes,grpThreads,allThreads,URL,Latency" };
        for (int i = 0; i < 20; i++)
        {
            string ts = start.AddSeconds(130 + i * 10).ToString("yyyy-MM-dd HH:mm:ss");
            lines.Add($"{ts},{(i % 2 == 0 ? 400 : 600)},1_orderQuery,200,OK,TG 1-1,,true,,100,10,5,5,null,0");
            lines.Add($"{ts},30,orderQuery,200,OK,TG 1-1,text,true,,100,10,5,5,http://127.0.0.1/api,25");
        }
        File.WriteAllLines(csv, lines);

        using (IServiceScope scope = app.Services.CreateScope())
        {
            var accessor = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
            accessor.HttpContext = new DefaultHttpContext();
            accessor.HttpContext.Items["projectName"] = project;
            var jmeter = scope.ServiceProvider.GetRequiredService<IJmeterService>();
            using DataTable samples = jmeter.ExportCSV(csv);
            Assert.Equal(20, samples.Rows.Count);
            Assert.True(await jmeter.UpdateTestResultAsync(samples, "1", "orderQuery", Sst, start.ToString("yyyy-MM-dd HH:mm:ss"), csv, "600", "60"));
        }

        string q = $"projectName={project}&testId=1&testCase=orderQuery&testType={Q(Sst)}&execDate=03150930";
        Assert.Equal(["1_orderQuery"], (await TestApp.Json(await client.GetAsync($"api/v1/subtest/testresult-transactionlist?{q}"))).EnumerateArray().Select(x => x.GetString()));
        JsonElement tps = await TestApp.Json(await client.GetAsync($"api/v1/subtest/testresult-totaltps?{q}"));
        Assert.True(tps.GetArrayLength() > 0);
        JsonElement rt = await TestApp.Json(await client.GetAsync($"api/v1/subtest/testresult-rt?{q}&transaction=1_orderQuery"));
        Assert.True(rt.GetArrayLength() > 0);

        // The sub-test row takes the run's figures: 20 samples over 190 s, 500 ms on average.
        JsonElement sub = await TestApp.Json(await client.GetAsync($"api/v1/subtest/1?projectName={project}&testType={Q(Sst)}"));
        Assert.Equal("20", sub.GetProperty("executed").GetString());
        Assert.Equal("0.5", sub.GetProperty("actualRt").GetString());
        JsonElement history = await TestApp.Json(await client.GetAsync($"api/v1/subtest/history?projectName={project}&testId=1&testCase=orderQuery&testType={Q(Sst)}&PageNumber=1&PageSize=10"));
        Assert.Equal(1, history.GetProperty("totalRecords").GetInt32());
    }

    [Fact]
    public async Task P10_a_scheduled_run_is_registered_and_cancelled()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();
        IScheduler scheduler = app.Services.GetRequiredService<IScheduler>();
        var key = new JobKey($"{project}_1_orderQuery", "perfTest");

        await TestApp.Json(await client.PutAsync($"api/v1/subtest/schedule?projectName={project}&testId=1&testCase=orderQuery" +
            $"&scheduleStr={Q("2030-01-01 10:00:00")}&agentList=127.0.0.1&interval=30&repeated=2&testType={Q(Sst)}", null));
        IJobDetail? job = await scheduler.GetJobDetail(key);
        Assert.NotNull(job);
        Assert.Equal(typeof(Backend.Helpers.Quartz.PerfTestJob), job.JobType);
        Assert.Equal(project, job.JobDataMap.GetString("projectName"));
        ITrigger trigger = (await scheduler.GetTriggersOfJob(key)).Single();
        Assert.Equal(new DateTimeOffset(new DateTime(2030, 1, 1, 10, 0, 0)), trigger.StartTimeUtc);

        await TestApp.Json(await client.DeleteAsync($"api/v1/subtest/schedule?projectName={project}&testId=1&testCase=orderQuery"));
        Assert.Null(await scheduler.GetJobDetail(key));
    }

    [Fact]
    public async Task Perf_routes_refuse_bad_input_and_other_roles()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();
        // A second test case of the same name is not added again.
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/perftest?projectName={project}&fullName=kim", new { type = "A", testCase = "orderQuery", comment = "again" }));
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/perftest/dupcheck?projectName={project}&testcase=orderQuery"))).ToString());

        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"api/v1/subtest?projectName={project}&testType=x")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"api/v1/perftest/workload-calculation?projectName={project}&type=A")).StatusCode);
        // A schedule of several agents needs one of them reserved.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync($"api/v1/subtest/schedule?projectName={project}&testId=1&testCase=orderQuery" +
            $"&scheduleStr={Q("2030-01-01 10:00:00")}&agentList=127.0.59.2,127.0.59.3&interval=0&repeated=0&testType={Q(Sst)}", null)).StatusCode);
        // 장시간부하 cannot be scheduled.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync($"api/v1/subtest/schedule?projectName={project}&testId=1&testCase=orderQuery" +
            $"&scheduleStr={Q("2030-01-01 10:00:00")}&agentList=127.0.0.1&interval=0&repeated=0&testType={Q("장시간부하")}", null)).StatusCode);

        HttpClient developer = app.CreateClient();
        await app.RegisterAndLoginAsync(developer, project, "개발자");
        Assert.Equal(HttpStatusCode.Forbidden, (await developer.DeleteAsync($"api/v1/perftest/1?projectName={project}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await developer.PutAsJsonAsync($"api/v1/perftest/workload?projectName={project}", new { asIsTph = "1" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient().DeleteAsync($"api/v1/perftest/1?projectName={project}")).StatusCode);
    }

    /// <summary>An Apache access log with the response time (ms) appended; the .css line is dropped by the import.</summary>
    private const string WebLog = """
        10.0.0.1 - - [10/Oct/2000:13:51:00 -0700] "GET /api/order HTTP/1.1" 200 2326 120
        10.0.0.2 - - [10/Oct/2000:13:52:10 -0700] "GET /api/order HTTP/1.1" 200 2326 80
        10.0.0.1 - - [10/Oct/2000:13:57:00 -0700] "GET /api/pay HTTP/1.1" 500 100 300
        10.0.0.3 - - [10/Oct/2000:14:01:00 -0700] "GET /api/order HTTP/1.1" 200 2326 100
        10.0.0.3 - - [10/Oct/2000:14:02:00 -0700] "GET /main.css HTTP/1.1" 200 2326 100
        10.0.0.4 - - [11/Oct/2000:09:00:00 -0700] "GET /api/order HTTP/1.1" 200 1 50
        """;

    [Fact]
    public async Task P3_web_log_is_imported_and_its_peak_hour_analysed()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);
        using (var form = new MultipartFormDataContent())
        {
            form.Add(new StringContent(WebLog), "formFile", project + ".log");
            await TestApp.Json(await client.PostAsync($"api/v1/perftest/weblog?projectName={project}&logType=Apache&ipAddr=1&execTime=4&application=7&responseTime=11&responseCode=9", form));
        }

        // Without a day the summary takes the busiest day and its busiest hour: 2000-10-10, 13 h.
        JsonElement[] summary = (await TestApp.Json(await client.GetAsync($"api/v1/perftest/weblog/summary?projectName={project}&PageNumber=1&PageSize=20&detail=N")))
            .GetProperty("data").EnumerateArray().ToArray();
        Assert.Equal(["/api/order", "/api/pay", "합계"], summary.Select(r => r.GetProperty("testCase").GetString()));
        Assert.Equal(["2", "1", "3"], summary.Select(r => r.GetProperty("count").GetString()));
        Assert.Equal(["100", "300", "167"], summary.Select(r => r.GetProperty("avgTime").GetString()));
        Assert.Equal("66.67", summary[0].GetProperty("rate").GetString());
        Assert.All(summary, r => Assert.Equal("13", r.GetProperty("peakHour").GetString()));

        JsonElement chart = await TestApp.Json(await client.GetAsync($"api/v1/perftest/weblog/chart?projectName={project}&peakDay=2000-10-10&peakHour=13&type={Q("제외")}"));
        string Pairs(string item, string a = "testCase", string b = "cnt") =>
            string.Join(" ", chart.GetProperty(item).EnumerateArray().Select(x => $"{x.GetProperty(a).GetString()}={x.GetProperty(b).GetString()}"));
        Assert.Equal("/api/order=66.67 /api/pay=33.33", Pairs("item1"));
        Assert.Equal("13:51=1 13:52=1 13:57=1", Pairs("item2"));
        Assert.Equal("13=3 14=1", Pairs("item3", "hour", "count"));
        // One address (10.0.0.1) is seen in both halves of the 13:50 slot.
        Assert.Equal("13:00=0 13:10=0 13:20=0 13:30=0 13:40=0 13:50=1", Pairs("item4"));
        Assert.Equal("200=67.00 500=33.00", Pairs("item5"));
    }

    /// <summary>
    /// A stand-in InfluxDB v2 on 127.0.0.1: /api/v2/query answers annotated CSV, one row whose _value depends on the
    /// field the Flux asks for (maxActiveThreads 5, count 10, errorCount 1, responseTime 250).
    /// </summary>
    private static HttpListener StartInflux(out string url)
    {
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        }
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                string flux = JsonDocument.Parse(await new StreamReader(ctx.Request.InputStream).ReadToEndAsync()).RootElement.GetProperty("query").GetString()!;
                (string field, int value) = flux.Contains("\"errorCount\"") ? ("errorCount", 1) : flux.Contains("\"maxActiveThreads\"") ? ("maxActiveThreads", 5)
                    : flux.Contains("\"responseTime\"") ? ("responseTime", 250) : ("count", 10);
                string csv = "#datatype,string,long,dateTime:RFC3339,double,string,string,string,string\r\n" +
                             "#group,false,false,false,false,true,true,true,true\r\n" +
                             "#default,_result,,,,,,,\r\n" +
                             ",result,table,_time,_value,_field,requestName,responseCode,nodeName\r\n" +
                             $",,0,2025-03-15T09:30:00Z,{value},{field},1_orderQuery,500,lg1\r\n\r\n";
                byte[] body = System.Text.Encoding.UTF8.GetBytes(ctx.Request.Url!.AbsolutePath == "/api/v2/query" ? csv : "");
                ctx.Response.ContentType = "text/csv; charset=utf-8";
                await ctx.Response.OutputStream.WriteAsync(body);
                ctx.Response.Close();
            }
        });
        return listener;
    }

    private HubConnection ConnectChart() => new HubConnectionBuilder()
        .WithUrl(new Uri(app.Server.BaseAddress, "jmeter-chart"), o => { o.HttpMessageHandlerFactory = _ => app.Server.CreateHandler(); o.Transports = HttpTransportType.LongPolling; })
        .Build();

    [Fact]
    public async Task P8_live_monitoring_pushes_influxdb_figures_to_the_chart_hub()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();
        using HttpListener influx = StartInflux(out string influxUrl);
        await PutTestToolAsync(client, project, influxUrl);
        await UploadJmxAsync(client, project);

        await using HubConnection hub = ConnectChart();
        TaskCompletionSource<object?[]> push = new(TaskCreationOptions.RunContinuationsAsynchronously);
        hub.On("RealTimeMonitoring", Enumerable.Repeat(typeof(JsonElement), 9).ToArray(), (args, _) => { push.TrySetResult(args); return Task.CompletedTask; }, new object());
        await hub.StartAsync();

        await TestApp.Json(await client.GetAsync($"api/v1/subtest/monitoring?projectName={project}&runId=r1&transaction=1_orderQuery&duration=60"));
        object?[] args = await push.Task.WaitAsync(TimeSpan.FromSeconds(20));
        await TestApp.Json(await client.PutAsync($"api/v1/subtest/teststop?projectName={project}&testId=1&testCase=orderQuery&testType={Q(Sst)}&fullName=kim", null));

        var summary = (JsonElement)args[0]!;
        Assert.Equal("5", summary.GetProperty("activeUser").GetString());
        Assert.Equal("10", summary.GetProperty("requestCount").GetString());
        Assert.Equal("1", summary.GetProperty("errorCount").GetString());
        Assert.Equal(90, summary.GetProperty("successRate").GetDouble(), 3);
        Assert.Equal("500", ((JsonElement)args[2]!)[0].GetProperty("responseCode").GetString());
        Assert.Equal(2.0, ((JsonElement)args[3]!)[0].GetProperty("value").GetDouble(), 3); // 10 samples in a 5 s window
        Assert.Equal(250, ((JsonElement)args[5]!)[0].GetProperty("value").GetDouble(), 3);
        Assert.Equal(5, ((JsonElement)args[6]!)[0].GetProperty("value").GetDouble(), 3);
    }

    [Fact]
    public async Task P8_monitoring_outlives_an_unreachable_influxdb_and_stop_needs_no_start()
    {
        (HttpClient client, string project) = await ProjectWithTestAsync();
        await UploadJmxAsync(client, project);
        string stop = $"api/v1/subtest/teststop?projectName={project}&testId=1&testCase=orderQuery&testType={Q(Sst)}&fullName=kim";
        // Stopped before any monitoring was started.
        await TestApp.Json(await client.PutAsync(stop, null));

        // Nothing listens on this port: every tick fails, and the program keeps serving.
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string closed = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        await PutTestToolAsync(client, project, closed);
        await TestApp.Json(await client.GetAsync($"api/v1/subtest/monitoring?projectName={project}&runId=r1&transaction=1_orderQuery&duration=60"));
        await Task.Delay(2500);
        await TestApp.Json(await client.PutAsync(stop, null));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"api/v1/subtest/monitoring?projectName={project}&runId=r1&duration=60")).StatusCode);
    }
}
