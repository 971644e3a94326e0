using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl.Matchers;

namespace Backend.Tests;

[Collection("app")]
public class BackgroundTests(TestApp app)
{
    private static readonly JobKey[] StartupJobs =
    [
        new("RegularAgentCheck", "perfTest"), new("UpdateMonitoringStatistics", "monitor"),
        new("UpdateTuningHistorySummary", "scenarioTest"), new("UpdateDefectHistorySummary", "perfTest"),
        new("UpdateScenarioTestHistorySummary", "scenarioTest"), new("UpdateServiceTestHistorySummary", "serviceTest"),
        new("UpdateOperationalReadinessTestHistorySummary", "perfTest"), new("sendAlert", "monitor"), new("UpdateAgentCpuUsage", "perfTest"),
    ];

    [Fact]
    public async Task Startup_jobs_are_scheduled_and_each_runs_without_error()
    {
        app.CreateClient();
        IScheduler scheduler = app.Services.GetRequiredService<IScheduler>();
        Runs runs = new();
        scheduler.ListenerManager.AddJobListener(runs, GroupMatcher<JobKey>.AnyGroup());
        try
        {
            foreach (JobKey key in StartupJobs)
            {
                Assert.True(await scheduler.CheckExists(key), key.ToString());
                foreach (ITrigger trigger in await scheduler.GetTriggersOfJob(key))
                {
                    Assert.NotEqual(TriggerState.Error, await scheduler.GetTriggerState(trigger.Key));
                }
                await scheduler.TriggerJob(key);
            }
            for (int i = 0; i < 180 && !StartupJobs.All(runs.Done.ContainsKey); i++) await Task.Delay(500);
            foreach (JobKey key in StartupJobs)
            {
                Assert.True(runs.Done.TryGetValue(key, out string? error), $"{key} did not run");
                Assert.Null(error);
            }
        }
        finally
        {
            scheduler.ListenerManager.RemoveJobListener(runs.Name);
        }
    }

    [Fact]
    public async Task Release_agent_job_frees_a_load_generator_reserved_past_its_end_time()
    {
        HttpClient client = app.CreateClient();
        // The job looks at the project databases named myproject...
        string project = TestApp.NewName("myproject");
        await TestApp.Json(await client.PostAsync($"api/v1/system/project?projectName={project}", null));
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/system/license?projectName={project}&issueType=0",
            new { customer = "c", email = "c@localhost", productType = "0", concurrentUser = 5, remainingDay = 30, transaction = 100 }));
        await app.RegisterAndLoginAsync(client, project);
        string ip = $"127.0.{Random.Shared.Next(60, 250)}.{Random.Shared.Next(2, 250)}";
        using var jmeterServer = new System.Net.Sockets.TcpListener(IPAddress.Parse(ip), 1099);
        jmeterServer.Start();
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/system/load-generator?projectName={project}&ipAddr={ip}",
            new { hostName = "lg" + project, ipAddr = ip, os = "Linux", cpuNum = "4", memorySize = "8G" }));
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/subtest/loadgenerators/{ip}?projectName={project}", new
        {
            ipAddr = ip, tester = "kim", status = "예약중", projectName = project, startTime = "2020-01-01 10:00", endTime = "2020-01-01 12:00",
        }));
        string Status(JsonElement agent) => agent.GetProperty("status").GetString()!;
        Assert.Equal("예약중", Status(await TestApp.Json(await client.GetAsync($"api/v1/subtest/loadgenerators/{ip}?projectName={project}"))));

        await app.Services.GetRequiredService<IScheduler>().TriggerJob(new JobKey("RegularAgentCheck", "perfTest"));
        string status = "";
        for (int i = 0; i < 60 && status != "대기중"; i++)
        {
            await Task.Delay(500);
            status = Status(await TestApp.Json(await client.GetAsync($"api/v1/subtest/loadgenerators/{ip}?projectName={project}")));
        }
        Assert.Equal("대기중", status);
    }

    [Fact]
    public async Task Operational_readiness_summary_job_writes_todays_figures()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);
        string testType = "통합";
        foreach (string testCase in new[] { "boot", "failover", "backup" })
        {
            await TestApp.Json(await client.PostAsJsonAsync($"api/v1/operationalreadinesstest?projectName={project}", new
            {
                type = "INFRA", hostName = "web01", hostType = "WEB", testScenario = "restart", testCase, testType, cycle = "1",
                tester = "Kim", status = "미수행", ts_Status = "미수행", description = "d", ts_Description = "d", testStep = "s", expectedResult = "ok", plannedDate = "2025-01-01", execDate = "", testResult = "", comment = "", history = "",
            }));
        }

        IScheduler scheduler = app.Services.GetRequiredService<IScheduler>();
        JsonElement row = default;
        for (int i = 0; i < 30 && row.ValueKind == JsonValueKind.Undefined; i++)
        {
            if (i % 10 == 0) await scheduler.TriggerJob(new JobKey("UpdateOperationalReadinessTestHistorySummary", "perfTest"));
            await Task.Delay(1000);
            JsonElement summary = await TestApp.Json(await client.GetAsync(
                $"api/v1/dashboard/perftest/operationalreadinesstest-history-summary?projectName={project}&testType={testType}&cycle=1"));
            row = FindRow(summary, "INFRA");
        }
        Assert.Equal(JsonValueKind.Object, row.ValueKind);
        Assert.Equal("3", Prop(row, "total"));
        Assert.Equal("3", Prop(row, "norun"));
    }

    [Fact]
    public async Task Server_summary_hub_receives_the_monitoring_push()
    {
        app.CreateClient();
        TaskCompletionSource<int> received = new(TaskCreationOptions.RunContinuationsAsynchronously);
        await using HubConnection hub = new HubConnectionBuilder()
            .WithUrl(new Uri(app.Server.BaseAddress, "server-summary-chart?username=tester"), o =>
            {
                o.HttpMessageHandlerFactory = _ => app.Server.CreateHandler();
                o.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        hub.On<object, object, object, object, object, object, object>("ServerSummaryMonitoring", (_, _, _, _, _, _, _) => received.TrySetResult(1));
        await hub.StartAsync();
        Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(40))));
    }

    [Fact]
    public async Task Errors_answer_as_json_and_the_quartz_page_lists_the_jobs()
    {
        HttpClient client = app.CreateClient();
        HttpResponseMessage bad = await client.GetAsync("api/v1/exception-analyzer/statistics");
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        JsonElement error = JsonDocument.Parse(await bad.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(400, error.GetProperty("StatusCode").GetInt32());
        Assert.Contains("프로젝트", error.GetProperty("Message").GetString());

        string page = await client.GetStringAsync("quartz");
        Assert.Contains("UpdateOperationalReadinessTestHistorySummary", page);
        Assert.Contains("sendAlert", page);
    }

    [Fact]
    public async Task Log_lines_of_a_request_carry_its_project_and_signed_in_user()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string email = (await app.RegisterAndLoginAsync(client, project)).GetProperty("email").GetString()!;
        await TestApp.Json(await client.GetAsync($"api/v1/user?projectName={project}&PageNumber=1&PageSize=10"));
        string logs = string.Concat(new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "logs")).GetFiles("*.log")
            .Where(f => f.LastWriteTime > DateTime.Now.AddHours(-1))
            .Select(f => new StreamReader(new FileStream(f.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
        Assert.Contains($"|Backend.Repositories.UserRepository|{project}|{email}|GetAllAsync : Started", logs);
    }

    private static JsonElement FindRow(JsonElement e, string type)
    {
        if (e.ValueKind == JsonValueKind.Object)
        {
            if (e.EnumerateObject().Any(p => p.Name.Equals("type", StringComparison.OrdinalIgnoreCase) && p.Value.ToString() == type)) return e;
            foreach (JsonProperty p in e.EnumerateObject()) { JsonElement f = FindRow(p.Value, type); if (f.ValueKind != JsonValueKind.Undefined) return f; }
        }
        else if (e.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement item in e.EnumerateArray()) { JsonElement f = FindRow(item, type); if (f.ValueKind != JsonValueKind.Undefined) return f; }
        }
        return default;
    }

    private static string Prop(JsonElement row, string name) =>
        row.EnumerateObject().First(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value.ToString();

    private sealed class Runs : IJobListener
    {
        public ConcurrentDictionary<JobKey, string?> Done { get; } = new();
        public string Name => "BackgroundTestsRuns";
        public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
        {
            Done[context.JobDetail.Key] = jobException?.GetBaseException().Message;
            return Task.CompletedTask;
        }
    }
}
