using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using OfficeOpenXml;
using Quartz;
using static Backend.Tests.DefectTests;

namespace Backend.Tests;

/// <summary>D1-D4: dashboards computed from data made through the program's routes.</summary>
[Collection("app")]
public class DashboardTests(TestApp app)
{
    private static async Task<JsonElement> Get(HttpClient client, string route) => await TestApp.Json(await client.GetAsync("api/v1/dashboard/" + route));

    private static int Count(JsonElement rows, string keyName, string key, string valueName) =>
        rows.EnumerateArray().Where(r => r.GetProperty(keyName).GetString() == key).Select(r => r.GetProperty(valueName).GetInt32()).DefaultIfEmpty(-1).Single() is int n && n >= 0 ? n : throw new Xunit.Sdk.XunitException($"no {key} in {rows}");

    [Fact]
    public async Task D1_performance_test_progress_counts_the_tests_made()
    {
        (HttpClient client, string project) = await ProjectWithPerfTestAsync(app);
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/perftest?projectName={project}&fullName=kim", new
        {
            type = "A", bizType = "주문", testCase = "order_list", useType = "Y", sstOnly = "N", automation = "Y", comment = "c", team = "QA", developer = "dev1",
        }));

        JsonElement sst = await Get(client, $"perftest/sst-summary?projectName={project}&cycle=1");
        Assert.Equal(["order_list", "order_query"], sst.EnumerateArray().Select(r => r.GetProperty("testCase").GetString()).Where(t => t!.StartsWith("order")).Order());
        JsonElement chart = await Get(client, $"perftest/ctst-chart?projectName={project}&testType={Q("단위부하")}&cycle=1");
        Assert.Equal(2, chart[0].GetProperty("noRunCount").GetInt32());
        Assert.Equal(0, chart[0].GetProperty("passCount").GetInt32());
    }

    [Fact]
    public async Task D2_defect_dashboards_count_by_status_and_list_the_testers_todo_items()
    {
        (HttpClient client, string project) = await ProjectWithPerfTestAsync(app);
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        await TestApp.Json(await AddDefectAsync(client, project, "등록됨", "dev1", today));
        await TestApp.Json(await AddDefectAsync(client, project, "조치자지정", "dev2", today));
        await TestApp.Json(await AddDefectAsync(client, project, "조치자지정", "dev2", today));
        await AddServiceWithTuningAsync(client, project, "dev3");

        JsonElement status = await Get(client, $"perftest/tuning-status?projectName={project}");
        Assert.Equal(1, Count(status, "status", "등록됨", "cnt"));
        Assert.Equal(2, Count(status, "status", "조치자지정", "cnt"));

        JsonElement todo = await Get(client, $"perftest/todolist-tuningitem?projectName={project}&responsible=dev2");
        Assert.Equal(2, todo.GetArrayLength());
        Assert.All(todo.EnumerateArray(), r => Assert.Equal("dev2", r.GetProperty("responsible").GetString()));
        JsonElement funcTodo = await Get(client, $"functest/todolist-defect?projectName={project}&responsible=dev3");
        Assert.Equal("ORD001", Assert.Single(funcTodo.EnumerateArray()).GetProperty("svcId").GetString());
        JsonElement funcStatus = await Get(client, $"functest/defect-status?projectName={project}&testType={Q("서비스테스트")}&cycle=1");
        Assert.Equal(1, Count(funcStatus, "status", "등록됨", "cnt"));

        // The history summary is filled by its Quartz job.
        await app.Services.GetRequiredService<IScheduler>().TriggerJob(new JobKey("UpdateDefectHistorySummary", "perfTest"));
        JsonElement history = default;
        for (int i = 0; i < 30; i++)
        {
            history = await Get(client, $"perftest/tuning-history-summary?projectName={project}&day=7");
            if (history.GetArrayLength() > 0) break;
            await Task.Delay(1000);
        }
        JsonElement total = history.EnumerateArray().Single(r => r.GetProperty("type").GetString() == "합계" && r.GetProperty("execDate").GetString() == today);
        Assert.Equal(3, total.GetProperty("total").GetInt32());
        Assert.Equal(1, total.GetProperty("new").GetInt32());
    }

    [Fact]
    public async Task D3_functional_test_progress_shows_each_projects_own_results()
    {
        (HttpClient client, string project) = await ProjectWithPerfTestAsync(app);
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        await AddServiceWithTuningAsync(client, project, "dev1");
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/scenariotest?projectName={project}&creator=kim", new
        {
            type = "UI", bizType = "주문", testScenario = "TS01", testCase = "TC01", description = "login", testType = "통합테스트", status = "성공", testTool = "MANUAL", cycle = "1",
        }));

        JsonElement svc = await Get(client, $"servicetest/status-chart?projectName={project}");
        Assert.Equal(100, Count(svc, "priority", "실패", "passRate"));
        JsonElement byType = await Get(client, $"servicetest/progress-biztype?projectName={project}");
        Assert.Equal("1", byType[0].GetProperty("fail").GetString());
        Assert.Equal("ORD001", Assert.Single((await Get(client, $"servicetest/todolist-testitem?projectName={project}&tester=dev1")).EnumerateArray()).GetProperty("svcId").GetString());
        string scenario = $"testType={Q("통합테스트")}&planned=false&cycle=1";
        JsonElement list = await Get(client, $"scenariotest/type-list?projectName={project}&{scenario}");
        Assert.Equal("1", list[0].GetProperty("pass").GetString());
        Assert.Equal(100, Count(await Get(client, $"scenariotest/status-chart?projectName={project}&{scenario}"), "priority", "성공", "passRate"));

        // The charts are cached for 30 s: another project, or another test type, must not get these figures.
        (HttpClient other, string otherProject) = await ProjectWithPerfTestAsync(app);
        Assert.Equal(0, (await Get(other, $"scenariotest/status-chart?projectName={otherProject}&{scenario}")).GetArrayLength());
        Assert.Equal(0, (await Get(client, $"scenariotest/status-chart?projectName={project}&testType={Q("단위테스트")}&planned=false&cycle=1")).GetArrayLength());
    }

    [Fact]
    public async Task D4_service_traffic_statistics_from_an_apm_upload()
    {
        (HttpClient client, string project) = await ProjectWithPerfTestAsync(app);
        string day = DateTime.Now.ToString("yyyy-MM-dd");
        string[] services = ["/api/a", "/api/b", "/api/c"];
        string[] header = ["애플리케이션", "호출 건수", "응답시간 (ms)", "최대 응답시간 (ms)", "트랜잭션당 SQL 수", "트랜잭션당 SQL 시간 (ms)", "트랜잭션당 Fetch 시간 (ms)", "트랜잭션당 External Call 시간 (ms)", "트랜잭션당 CPU 시간 (ms)"];
        byte[] xlsx;
        using (var package = new ExcelPackage())
        {
            ExcelWorksheet sheet = package.Workbook.Worksheets.Add(day);
            for (int c = 0; c < header.Length; c++) sheet.Cells[1, c + 1].Value = header[c];
            for (int r = 0; r < services.Length; r++)
            {
                sheet.Cells[r + 2, 1].Value = services[r];
                sheet.Cells[r + 2, 2].Value = (r + 1) * 100;
                for (int c = 3; c <= header.Length; c++) sheet.Cells[r + 2, c].Value = 10;
            }
            xlsx = package.GetAsByteArray();
        }
        // The first upload registers the services (INIT rows); the second stores the day's APM figures.
        for (int i = 0; i < 2; i++)
        {
            using var form = new MultipartFormDataContent { { new ByteArrayContent(xlsx), "formFile", "apm.xlsx" } };
            await TestApp.Json(await client.PostAsync($"api/v1/util/upload/apm?projectName={project}&filter=", form));
        }

        JsonElement summary = await Get(client, $"servicetest/stat-summary?projectName={project}&day={day}&PageNumber=1&PageSize=2");
        Assert.Equal(services.Length, summary.GetProperty("totalRecords").GetInt32());
        Assert.Equal(2, summary.GetProperty("totalPages").GetInt32());
        Assert.Equal("/api/c", summary.GetProperty("data")[0].GetProperty("svcId").GetString());
        Assert.Equal(300, int.Parse(summary.GetProperty("data")[0].GetProperty("cnt").GetString()!));
    }
}
