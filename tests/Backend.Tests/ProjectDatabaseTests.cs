using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MySql.Data.MySqlClient;

namespace Backend.Tests;

[Collection("app")]
public class ProjectDatabaseTests(TestApp app)
{
    // Tables the repositories' SQL reads and writes in a project database (APIRUN_PEAK_HOUR is made at run time).
    private static readonly string[] ProjectTables =
    [
        "APIRUN_AGENT", "APIRUN_ALERT", "APIRUN_ALERT_SETTING", "APIRUN_ATTACHMENT", "APIRUN_CHAT_MESSAGE", "APIRUN_COMPOUND_TEST",
        "APIRUN_DEFECT", "APIRUN_DEFECT_SUMMARY", "APIRUN_DOCKER_CONTAINER", "APIRUN_ENDURANCE_TEST", "APIRUN_FAVORITE", "APIRUN_HOST",
        "APIRUN_HOST_SETTING", "APIRUN_HOST_USAGE", "APIRUN_HOST_USAGE_DETAIL", "APIRUN_JMETER_RESULT", "APIRUN_JMETER_RESULT_SUMMARY",
        "APIRUN_K8S_NODE", "APIRUN_K8S_POD", "APIRUN_K8S_TOP_NODE", "APIRUN_K8S_TOP_POD", "APIRUN_LOADRUN_RESULT", "APIRUN_MESSAGE_REPLAY",
        "APIRUN_METRIC_TREND", "APIRUN_MONITOR", "APIRUN_OPERATIONAL_READINESS_TEST", "APIRUN_OPERATIONAL_READINESS_TEST_SUMMARY",
        "APIRUN_PERF_DATA", "APIRUN_PROJECT", "APIRUN_REST_BUILDER", "APIRUN_SCALABILITY_TEST", "APIRUN_SCENARIO_TEST",
        "APIRUN_SCENARIO_TEST_SUMMARY", "APIRUN_SERVICE", "APIRUN_SERVICE_TEST", "APIRUN_SERVICE_TEST_SUMMARY",
        "APIRUN_SINGLE_SCENARIO_TEST", "APIRUN_TEST", "APIRUN_TUNING", "APIRUN_TUNING_SUMMARY", "APIRUN_USER", "APIRUN_WHATAP_APM",
        "APIRUN_WHATAP_SMS", "APIRUN_WHATAP_SMS_FILTER",
    ];

    [Fact]
    public async Task Creating_a_project_makes_a_database_with_every_table_the_code_uses()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);

        using MySqlConnection connection = new("server=127.0.0.1;port=3306;user id=tm;password=tm;SslMode=Disabled;");
        await connection.OpenAsync();
        using MySqlCommand command = new("SELECT UPPER(TABLE_NAME) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @schema", connection);
        command.Parameters.AddWithValue("@schema", project);
        List<string> tables = [];
        using (System.Data.Common.DbDataReader reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync()) tables.Add(reader.GetString(0));
        }
        Assert.Empty(ProjectTables.Except(tables));
    }

    [Fact]
    public async Task A_request_reaches_the_database_of_the_project_it_names()
    {
        HttpClient client = app.CreateClient();
        string first = await app.CreateLicensedProjectAsync(client);
        string second = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, first);

        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/service?projectName={first}", new
        {
            type = "온라인", bizType = "계좌", svcId = "SVC001", svcName = "잔액조회", team = "QA", priority = "상",
        }));

        JsonElement inFirst = await TestApp.Json(await client.GetAsync($"api/v1/service?projectName={first}"));
        JsonElement inSecond = await TestApp.Json(await client.GetAsync($"api/v1/service?projectName={second}"));
        Assert.Contains("SVC001", inFirst.GetRawText());
        Assert.DoesNotContain("SVC001", inSecond.GetRawText());
    }

    [Fact]
    public async Task An_error_in_a_controller_comes_back_as_the_middleware_json()
    {
        HttpClient client = app.CreateClient();
        HttpResponseMessage response = await client.PostAsync("api/v1/system/project?projectName=", null);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        JsonElement body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(400, body.GetProperty("StatusCode").GetInt32());
        Assert.False(string.IsNullOrEmpty(body.GetProperty("Message").GetString()));
    }
}
