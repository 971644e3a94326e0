using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Backend.Tests;

/// <summary>P11 attachments, P12 performance-test defects (with their notifications), P13 tuning items.</summary>
[Collection("app")]
public class DefectTests(TestApp app)
{
    internal static string Q(string value) => Uri.EscapeDataString(value);

    /// <summary>A licensed project with a logged-in administrator and one performance test (TEST_ID 1).</summary>
    internal static async Task<(HttpClient Client, string Project)> ProjectWithPerfTestAsync(TestApp app)
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/perftest?projectName={project}&fullName=kim", new
        {
            type = "A", bizType = "주문", testCase = "order_query", useType = "Y", sstOnly = "N", automation = "Y", comment = "c", team = "QA", developer = "dev1",
        }));
        return (client, project);
    }

    internal static Task<HttpResponseMessage> AddDefectAsync(HttpClient client, string project, string status, string responsible, string reviewDate = "") =>
        client.PostAsJsonAsync($"api/v1/defect?projectName={project}", new
        {
            tunType = "Y", defectType = "APP", testType = "단위부하", reviewer = "kim", reviewDate, description = "slow " + status, status, testId = "1", responsible,
        });

    /// <summary>A service (SERVICE_TEST_ID 1, failed in cycle 1) and one tuning item (TUNING_ID 2, after the placeholder the service makes).</summary>
    internal static async Task AddServiceWithTuningAsync(HttpClient client, string project, string responsible)
    {
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/service?projectName={project}", new
        {
            type = "API", bizType = "주문", svcId = "ORD001", svcName = "주문조회", team = "QA", developer = "dev1", priority = "CP", automation = "Y",
        }));
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/servicetest/1?projectName={project}", new
        {
            id = "1", cycle = "1", status = "실패", tester = "kim", execDate = DateTime.Now.ToString("yyyy-MM-dd"), testResult = "ng", comment = "", history = "",
        }));
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/tuning?projectName={project}", new
        {
            tunType = "Y", testType = "서비스테스트", status = "등록됨", defectType = "APP", description = "x", reviewer = "kim",
            reviewDate = DateTime.Now.ToString("yyyy-MM-dd"), responsible, test_Id = "1",
        }));
    }

    [Fact]
    public async Task P12_a_defect_registered_on_a_test_is_listed_read_and_updated()
    {
        (HttpClient client, string project) = await ProjectWithPerfTestAsync(app);
        await TestApp.Json(await AddDefectAsync(client, project, "등록됨", "dev1"));

        JsonElement list = await TestApp.Json(await client.GetAsync($"api/v1/defect?projectName={project}&TestType={Q("성능테스트")}&OrderBy=REVIEWDATE"));
        Assert.Equal(1, list.GetProperty("totalRecords").GetInt32());
        JsonElement row = list.GetProperty("data")[0];
        Assert.Equal("1", row.GetProperty("test_Id").GetString());
        Assert.Equal("order_query", row.GetProperty("testCase").GetString());
        string id = row.GetProperty("id").GetString()!;

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/defect/{id}?projectName={project}&testType={Q("단위부하")}", new
        {
            id, tunType = "Y", defectType = "APP", severity = "높음", testType = "단위부하", reviewer = "kim", description = "slow", status = "조치중", testId = "1", responsible = "dev1",
        }));
        JsonElement defect = await TestApp.Json(await client.GetAsync($"api/v1/defect/{id}?projectName={project}&openType=open&testType={Q("단위부하")}"));
        Assert.Equal("조치중", defect.GetProperty("status").GetString());
        Assert.Equal("높음", defect.GetProperty("severity").GetString());
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/defect/defectcount?projectName={project}&id=1&testType={Q("단위부하")}"))).GetString());
    }

    [Fact]
    public async Task P13_a_tuning_item_is_listed_and_its_jira_key_saved()
    {
        (HttpClient client, string project) = await ProjectWithPerfTestAsync(app);
        await AddServiceWithTuningAsync(client, project, "dev1");

        JsonElement list = await TestApp.Json(await client.GetAsync($"api/v1/tuning?projectName={project}&TestType={Q("서비스테스트")}&OrderBy=REVIEWDATE"));
        Assert.Equal(1, list.GetProperty("totalRecords").GetInt32());
        Assert.Equal("ORD001", list.GetProperty("data")[0].GetProperty("testCase").GetString());
        string id = list.GetProperty("data")[0].GetProperty("id").GetString()!;

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/tuning/{id}?projectName={project}&testType={Q("서비스테스트")}", new
        {
            id, tunType = "Y", testType = "서비스테스트", status = "조치중", description = "x", reviewer = "kim", responsible = "dev1", test_Id = "1", jira_Key = "JR-7",
        }));
        JsonElement tuning = await TestApp.Json(await client.GetAsync($"api/v1/tuning/{id}?projectName={project}&testType={Q("서비스테스트")}&openType=open"));
        Assert.Equal("조치중", tuning.GetProperty("status").GetString());
        Assert.Equal("JR-7", tuning.GetProperty("jira_Key").GetString());
    }

    [Fact]
    public async Task P11_attachments_of_tests_subtests_tuning_items_and_defects_upload_list_download_delete()
    {
        (HttpClient client, string project) = await ProjectWithPerfTestAsync(app);
        await TestApp.Json(await AddDefectAsync(client, project, "등록됨", "dev1"));   // DEFECT_ID 2 (1 is the test's placeholder)
        await AddServiceWithTuningAsync(client, project, "dev1");                         // TUNING_ID 2
        string p = $"projectName={project}";
        (string Upload, string List, string Download, string Delete)[] owners =
        [
            ($"api/v1/defect/attachment?{p}&id=2&creator=kim", $"api/v1/defect/attachments?{p}&id=2", $"api/v1/defect/attachment/{{0}}?{p}", $"api/v1/defect/attachment/{{0}}?{p}"),
            ($"api/v1/tuning/attachment?{p}&id=2&creator=kim", $"api/v1/tuning/attachments?{p}&id=2", $"api/v1/tuning/attachment/{{0}}?{p}", $"api/v1/tuning/attachment/{{0}}?{p}"),
            ($"api/v1/subtest/attachment?{p}&id=1&testType={Q("단위부하")}&creator=kim", $"api/v1/subtest/attachments?{p}&id=1&testType={Q("단위부하")}", $"api/v1/subtest/attachment/{{0}}?{p}", $"api/v1/subtest/attachment/{{0}}?{p}"),
            ($"api/v1/perftest/attachment?{p}&id=1&creator=kim&fileName=shot.png", $"api/v1/perftest/attachments?{p}&id=1&fileType=png", $"api/v1/perftest/attachment/{{0}}?{p}", $"api/v1/perftest/attachment/1?{p}"),
        ];
        foreach (var owner in owners)
        {
            byte[] bytes = Encoding.ASCII.GetBytes("PNG " + owner.Upload);
            using var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "formFile", "shot.png" } };
            await TestApp.Json(await client.PostAsync(owner.Upload, form));

            JsonElement list = await TestApp.Json(await client.GetAsync(owner.List));
            JsonElement rows = list.ValueKind == JsonValueKind.Array ? list : list.GetProperty("data");
            Assert.Equal(1, rows.GetArrayLength());
            Assert.Equal("shot.png", rows[0].GetProperty("filE_NAME").GetString());
            string attachmentId = rows[0].GetProperty("id").GetString()!;

            HttpResponseMessage download = await client.GetAsync(string.Format(owner.Download, attachmentId));
            Assert.True(download.IsSuccessStatusCode, owner.Download + ": " + await download.Content.ReadAsStringAsync());
            Assert.Equal(bytes, await download.Content.ReadAsByteArrayAsync());

            await TestApp.Json(await client.DeleteAsync(string.Format(owner.Delete, attachmentId)));
            list = await TestApp.Json(await client.GetAsync(owner.List));
            Assert.Equal(0, (list.ValueKind == JsonValueKind.Array ? list : list.GetProperty("data")).GetArrayLength());
        }
    }

    [Fact]
    public async Task Defect_rules_new_defect_ids_and_roles()
    {
        (HttpClient client, string project) = await ProjectWithPerfTestAsync(app);
        // The test's placeholder defect (tuntype N) is the "new defect" id; no real defect exists yet.
        Assert.Equal("1", (await TestApp.Json(await client.GetAsync($"api/v1/defect/newdefectid?projectName={project}&id=1&testType={Q("단위부하")}"))).GetString());
        Assert.Equal("", await (await client.GetAsync($"api/v1/defect/existingdefectid?projectName={project}&id=1&testType={Q("단위부하")}")).Content.ReadAsStringAsync());
        await TestApp.Json(await AddDefectAsync(client, project, "등록됨", "dev1"));
        Assert.Equal("2", (await TestApp.Json(await client.GetAsync($"api/v1/defect/existingdefectid?projectName={project}&id=1&testType={Q("단위부하")}"))).GetString());

        // A developer may update but not register a defect.
        HttpClient developer = app.CreateClient();
        await app.RegisterAndLoginAsync(developer, project, "개발자");
        Assert.Equal(HttpStatusCode.Forbidden, (await AddDefectAsync(developer, project, "등록됨", "dev1")).StatusCode);
        // Updating an unknown defect is refused.
        HttpResponseMessage unknown = await client.PutAsJsonAsync($"api/v1/defect/99?projectName={project}&testType={Q("단위부하")}", new { id = "99", testType = "단위부하", status = "조치중" });
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
    }
}
