using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using MySql.Data.MySqlClient;

namespace Backend.Tests;

/// <summary>Jobs U1-U6, S1 and S3: log-in, accounts, passwords, look-ups, favourites, chat, admin log-in, licences.</summary>
[Collection("app")]
public class UserTests(TestApp app)
{
    private const string Server = "server=127.0.0.1;port=3306;user id=tm;password=tm;SslMode=Disabled;";

    private static object License(int licenseType = 2, int remainingDay = 30) => new
    {
        customer = "Licence Customer", email = "lic@localhost", productType = "1", concurrentUser = 7, remainingDay, transaction = 70, licenseType,
    };

    private static async Task<string> Sql(string database, string statement, params (string, object)[] values)
    {
        using MySqlConnection connection = new(Server + "database=" + database);
        await connection.OpenAsync();
        using MySqlCommand command = new(statement, connection);
        foreach ((string name, object value) in values) command.Parameters.AddWithValue(name, value);
        return (await command.ExecuteScalarAsync())?.ToString() ?? "";
    }

    private static async Task<string> Register(HttpClient client, string project, string lastName, string firstName, string userGroup = "테스터", string team = "QA")
    {
        string email = TestApp.NewName("m") + "@localhost";
        JsonElement added = await TestApp.Json(await client.PostAsJsonAsync($"api/v1/user/register?projectName={project}", new
        {
            lastName, firstName, email, password = "Passw0rd!", userGroup, team,
        }));
        Assert.False(string.IsNullOrEmpty(added.GetProperty("id").GetString()));
        return email;
    }

    private static Task<HttpResponseMessage> Login(HttpClient client, string project, string email, string password = "Passw0rd!") =>
        client.PostAsJsonAsync("api/v1/user/authenticate", new { email, password, projectName = project });

    private static async Task<string> Refused(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("Message").GetString()!;
    }

    [Fact]
    public async Task U1_login_refresh_token_and_logoff()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string email = await Register(client, project, "Kim", "Login", "관리자");

        JsonElement login = await TestApp.Json(await Login(client, project, email));
        Assert.True(login.GetProperty("isAuthSuccessful").GetBoolean());
        Assert.Equal("KimLogin", login.GetProperty("fullName").GetString());
        Assert.Equal("0", login.GetProperty("runMode").GetString());
        Assert.Equal("127.0.0.1", await Sql(project, "SELECT IP_ADDR FROM APIRUN_USER WHERE EMAIL = @e", ("@e", email)));

        var old = new { token = login.GetProperty("token").GetString(), refreshToken = login.GetProperty("refreshToken").GetString() };
        JsonElement refreshed = await TestApp.Json(await client.PostAsJsonAsync($"api/v1/user/refresh-token?projectName={project}", old));
        Assert.NotEqual(old.refreshToken, refreshed.GetProperty("refreshToken").GetString());
        Assert.False(string.IsNullOrEmpty(refreshed.GetProperty("token").GetString()));
        // The refresh token is single use: the old one no longer buys a token.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync($"api/v1/user/refresh-token?projectName={project}", old)).StatusCode);

        await TestApp.Json(await client.PutAsJsonAsync("api/v1/user/logoff", new { email, password = "-", projectName = project }));
        Assert.Equal("", await Sql(project, "SELECT IP_ADDR FROM APIRUN_USER WHERE EMAIL = @e", ("@e", email)));
    }

    [Fact]
    public async Task U1_login_is_refused_for_bad_credentials_unknown_project_inactive_user_or_a_caller_already_logged_in()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string email = await Register(client, project, "Kim", "Refused");

        Assert.Contains("패스워드", await Refused(await Login(client, project, email, "wrong")));
        Assert.Contains("패스워드", await Refused(await Login(client, project, "nobody@localhost")));
        Assert.Contains("프로젝트", await Refused(await Login(client, TestApp.NewName("none"), email)));

        HttpClient loggedIn = app.CreateClient();
        await app.RegisterAndLoginAsync(loggedIn, project);
        Assert.Contains("이미 로그인", await Refused(await Login(loggedIn, project, email)));

        string id = await Sql(project, "SELECT USER_ID FROM APIRUN_USER WHERE EMAIL = @e", ("@e", email));
        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/user/{id}?projectName={project}", new
        {
            lastName = "Kim", firstName = "Refused", email, userGroup = "테스터", team = "QA", active = "N",
        }));
        Assert.Contains("비활성화", await Refused(await Login(client, project, email)));
    }

    [Fact]
    public async Task U2_user_accounts_register_get_edit_search_and_delete()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string first = await Register(client, project, "Park", "One");
        string second = await Register(client, project, "Choi", "Two", "튜너", "DEV");
        Assert.True((await TestApp.Json(await client.GetAsync($"api/v1/user/emailcheck?projectName={project}&eMail={first}"))).GetBoolean());
        Assert.False((await TestApp.Json(await client.GetAsync($"api/v1/user/emailcheck?projectName={project}&eMail=none@localhost"))).GetBoolean());

        JsonElement page = await TestApp.Json(await client.GetAsync($"api/v1/user?projectName={project}&PageNumber=1&PageSize=10"));
        Assert.Equal(2, page.GetProperty("totalRecords").GetInt32());
        JsonElement found = await TestApp.Json(await client.GetAsync($"api/v1/user?projectName={project}&PageNumber=1&PageSize=10&LastName=Choi"));
        Assert.Equal(1, found.GetProperty("totalRecords").GetInt32());
        string id = found.GetProperty("data")[0].GetProperty("id").GetString()!;
        Assert.Equal(second, found.GetProperty("data")[0].GetProperty("email").GetString());

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/user/{id}?projectName={project}", new
        {
            lastName = "Choi", firstName = "Renamed", email = second, userGroup = "개발자", team = "OPS", phoneNumber = "010-9", active = "Y",
        }));
        JsonElement edited = await TestApp.Json(await client.GetAsync($"api/v1/user/{id}?projectName={project}"));
        Assert.Equal(("Renamed", "개발자", "OPS", "010-9"), (edited.GetProperty("firstName").GetString(), edited.GetProperty("userGroup").GetString(),
            edited.GetProperty("team").GetString(), edited.GetProperty("phoneNumber").GetString()));

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"api/v1/user/{id}?projectName={project}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"api/v1/user/{id}?projectName={project}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"api/v1/user/{id}?projectName={project}")).StatusCode);
        Assert.Equal(1, (await TestApp.Json(await client.GetAsync($"api/v1/user?projectName={project}&PageNumber=1&PageSize=10"))).GetProperty("totalRecords").GetInt32());
    }

    [Fact]
    public async Task U3_password_check_and_change()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string email = await Register(client, project, "Han", "Pw");

        Assert.True((await TestApp.Json(await client.GetAsync($"api/v1/user/passwordcheck?projectName={project}&eMail={email}&oldPassword=Passw0rd!"))).GetBoolean());
        Assert.Contains("패스워드", await Refused(await client.GetAsync($"api/v1/user/passwordcheck?projectName={project}&eMail={email}&oldPassword=nope")));

        Assert.True((await TestApp.Json(await client.PutAsync($"api/v1/user/passwordchange?projectName={project}&eMail={email}&newPassword=Changed9", null))).GetBoolean());
        Assert.True((await TestApp.Json(await client.GetAsync($"api/v1/user/passwordcheck?projectName={project}&eMail={email}&oldPassword=Changed9"))).GetBoolean());
        await TestApp.Json(await Login(client, project, email, "Changed9"));
        Assert.Equal(HttpStatusCode.BadRequest, (await Login(client, project, email)).StatusCode);
    }

    [Fact]
    public async Task U4_user_and_team_lookups()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string admin = await Register(client, project, "Kim", "Boss", "관리자", "QA");
        await Register(client, project, "Lee", "Test", "테스터", "QA");
        await Register(client, project, "Yoon", "Dev", "개발자", "DEV");

        Assert.Equal(admin, (await TestApp.Json(await client.GetAsync($"api/v1/user/email?projectName={project}&lastName=Kim&firstName=Boss"))).GetString());
        string id = (await TestApp.Json(await client.GetAsync($"api/v1/user/id?projectName={project}&lastName=Yoon&firstName=Dev"))).GetString()!;
        Assert.Equal("Yoon", (await TestApp.Json(await client.GetAsync($"api/v1/user/{id}?projectName={project}"))).GetProperty("lastName").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"api/v1/user/email?projectName={project}&lastName=No&firstName=Body")).StatusCode);

        JsonElement qa = await TestApp.Json(await client.GetAsync($"api/v1/user/teamlist?projectName={project}&team=QA"));
        Assert.Equal(["KimBoss", "LeeTest"], qa.EnumerateArray().Select(u => u.GetProperty("fullName").GetString()!).Order().ToArray());
        Assert.Equal(3, (await TestApp.Json(await client.GetAsync($"api/v1/user/teamlist?projectName={project}&team=All"))).GetArrayLength());

        async Task<string[]> Names(string route) =>
            (await TestApp.Json(await client.GetAsync($"api/v1/system/{route}"))).EnumerateArray().Select(e => e.GetString()!).Order().ToArray();
        // The group list always carries the administrators too.
        Assert.Equal(["KimBoss", "LeeTest"], await Names($"usergroup?projectName={project}&groupName={Uri.EscapeDataString("테스터")}"));
        Assert.Equal(["KimBoss", "LeeTest"], await Names($"team-member?projectName={project}&team=QA"));
        Assert.Equal(["DEV"], await Names($"responsible-team?projectName={project}"));
        Assert.Equal(["QA"], await Names($"test-team?projectName={project}"));
        Assert.Equal(["DEV", "QA"], await Names($"team-list?projectName={project}"));
    }

    [Fact]
    public async Task U5_tester_favourites_add_list_save_delete()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string favorites = $"api/v1/user/favorite?projectName={project}";

        JsonElement added = await TestApp.Json(await client.PostAsJsonAsync(favorites, new { name = "smoke", tester = "KimA", reference = "serviceTest", item = "1,2", notification = true }));
        await TestApp.Json(await client.PostAsJsonAsync(favorites, new { name = "other", tester = "LeeB", reference = "serviceTest", item = "3", notification = false }));
        string id = added.GetProperty("id").GetString()!;

        JsonElement list = await TestApp.Json(await client.GetAsync($"{favorites}&reference=serviceTest&tester=KimA"));
        Assert.Equal(1, list.GetArrayLength());
        Assert.Equal(("smoke", "1,2", true), (list[0].GetProperty("name").GetString(), list[0].GetProperty("item").GetString(), list[0].GetProperty("notification").GetBoolean()));

        await TestApp.Json(await client.PutAsJsonAsync(favorites, new { id, name = "smoke2", tester = "KimA", reference = "serviceTest", item = "4", notification = false }));
        list = await TestApp.Json(await client.GetAsync($"{favorites}&reference=serviceTest&tester=KimA"));
        Assert.Equal(("smoke2", "4", false), (list[0].GetProperty("name").GetString(), list[0].GetProperty("item").GetString(), list[0].GetProperty("notification").GetBoolean()));

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{favorites}&id={id}")).StatusCode);
        Assert.Equal(0, (await TestApp.Json(await client.GetAsync($"{favorites}&reference=serviceTest&tester=KimA"))).GetArrayLength());
        Assert.Equal(1, (await TestApp.Json(await client.GetAsync($"{favorites}&reference=serviceTest&tester=LeeB"))).GetArrayLength());
    }

    [Fact]
    public async Task U6_chat_messages_through_routes_and_the_chat_hub()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await Register(client, project, "Kim", "From");
        await Register(client, project, "Lee", "To");
        string chat = $"api/v1/util/chat?projectName={project}";

        await TestApp.Json(await client.PostAsJsonAsync(chat, new { fromUserId = "1", toUserId = "2", message = "hello", createdDate = "2026-01-01 10:00:00" }));
        await TestApp.Json(await client.PostAsJsonAsync(chat, new { fromUserId = "2", toUserId = "1", message = "reply", createdDate = "2026-01-01 10:01:00" }));
        JsonElement talk = await TestApp.Json(await client.GetAsync($"{chat}&currentUserId=1&contactId=2"));
        Assert.Equal(["hello", "reply"], talk.EnumerateArray().Select(m => m.GetProperty("message").GetString()!).ToArray());
        Assert.Equal(("KimFrom", "LeeTo"), (talk[0].GetProperty("fromFullName").GetString(), talk[0].GetProperty("toFullName").GetString()));

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"api/v1/util/chat/{talk[1].GetProperty("id").GetString()}?projectName={project}")).StatusCode);
        Assert.Equal(["hello"], (await TestApp.Json(await client.GetAsync($"{chat}&currentUserId=1&contactId=2"))).EnumerateArray().Select(m => m.GetProperty("message").GetString()!).ToArray());
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{chat}&currrentUserId=1&contactId=2")).StatusCode);
        Assert.Equal(0, (await TestApp.Json(await client.GetAsync($"{chat}&currentUserId=1&contactId=2"))).GetArrayLength());

        HubConnection Connect() => new HubConnectionBuilder()
            .WithUrl(new Uri(app.Server.BaseAddress, "chat"), o => { o.HttpMessageHandlerFactory = _ => app.Server.CreateHandler(); o.Transports = HttpTransportType.LongPolling; })
            .Build();
        await using HubConnection sender = Connect(), receiver = Connect();
        TaskCompletionSource<(string, string)> message = new(), notice = new();
        receiver.On<JsonElement, string>("ReceiveMessage", (m, user) => message.TrySetResult((m.GetProperty("message").GetString()!, user)));
        receiver.On<string, string, string>("ReceiveChatNotification", (m, to, from) => notice.TrySetResult((m, to + "<" + from)));
        await sender.StartAsync();
        await receiver.StartAsync();
        await sender.InvokeAsync("SendMessageAsync", new { fromUserId = "1", toUserId = "2", message = "live" }, "KimFrom");
        await sender.InvokeAsync("ChatNotificationAsync", "new message", "2", "1");
        Assert.Equal(("live", "KimFrom"), await message.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(("new message", "2<1"), await notice.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task S1_admin_login_and_admin_password_change()
    {
        HttpClient client = app.CreateClient();
        Task<HttpResponseMessage> Admin(string password) => client.PostAsJsonAsync("api/v1/system/adminlogin", new { email = "admin", password });
        Assert.Equal("관리자", (await TestApp.Json(await Admin("admin"))).GetProperty("userGroup").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin("wrong")).StatusCode);
        try
        {
            await TestApp.Json(await client.PutAsync("api/v1/system/password?password=N3wAdmin", null));
            Assert.Contains(Convert.ToBase64String("N3wAdmin"u8.ToArray()), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appSettings.json")));
            Assert.True((await TestApp.Json(await Admin("N3wAdmin"))).GetProperty("isAuthSuccessful").GetBoolean());
            Assert.Equal(HttpStatusCode.BadRequest, (await Admin("admin")).StatusCode);
        }
        finally
        {
            await TestApp.Json(await client.PutAsync("api/v1/system/password?password=admin", null));
        }
        await TestApp.Json(await Admin("admin"));

        // A project administrator logs in with a project and gets a token; a tester is turned away.
        string project = await app.CreateLicensedProjectAsync(client);
        string boss = await Register(client, project, "Kim", "Admin", "관리자");
        string tester = await Register(client, project, "Lee", "Tester");
        JsonElement auth = await TestApp.Json(await client.PostAsJsonAsync("api/v1/system/adminlogin", new { email = boss, password = "Passw0rd!", projectName = project }));
        Assert.False(string.IsNullOrEmpty(auth.GetProperty("token").GetString()));
        Assert.Contains("관리자", await Refused(await client.PostAsJsonAsync("api/v1/system/adminlogin", new { email = tester, password = "Passw0rd!", projectName = project })));
    }

    [Fact]
    public async Task S3_licence_issued_by_hand_is_registered_viewed_and_lets_the_project_log_in()
    {
        HttpClient client = app.CreateClient();
        string project = TestApp.NewName("lic");
        await TestApp.Json(await client.PostAsync($"api/v1/system/project?projectName={project}", null));
        string email = await Register(client, project, "Kim", "Lic");

        // issueType 1 stores nothing: the licence and its public key go to the customer (file / mail).
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/system/license?projectName={project}&issueType=1", License()));
        Assert.Contains("라이센스", await Refused(await Login(client, project, email)));
        string[] lines = File.ReadAllLines(@"C:\Temp\LicenseInfo.txt");
        string publicKey = lines[Array.IndexOf(lines, "공개키 정보") + 1];
        string licenseInfo = string.Join("\n", lines.Skip(Array.IndexOf(lines, "라이센스 정보") + 1)).Trim();

        await TestApp.Json(await client.PutAsJsonAsync($"api/v1/system/license?projectName={project}", new
        {
            customer = "Licence Customer", email = "lic@localhost", productType = "1", publicKey, licenseInfo,
        }));
        JsonElement view = await TestApp.Json(await client.GetAsync($"api/v1/system/license?projectName={project}"));
        Assert.Equal(("Licence Customer", "7", "70", "1", 2), (view.GetProperty("customer").GetString(), view.GetProperty("concurrentUser").GetString(),
            view.GetProperty("transaction").GetString(), view.GetProperty("runMode").GetString(), view.GetProperty("licenseType").GetInt32()));
        Assert.InRange(view.GetProperty("expirationDate").GetDateTime(), DateTime.Now.AddDays(29), DateTime.Now.AddDays(31));
        await TestApp.Json(await Login(client, project, email));
    }

    [Fact]
    public async Task Licence_altered_in_the_database_is_refused_at_login()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string other = await app.CreateLicensedProjectAsync(client);
        string email = await Register(client, project, "Kim", "Tamper", "관리자");
        await TestApp.Json(await Login(client, project, email));

        // More concurrent users written into the stored licence text: the signature no longer matches.
        await Sql("sysmon", "UPDATE APIRUN_PROJECT SET LICENSE_INFO = TO_BASE64(REPLACE(FROM_BASE64(LICENSE_INFO), '<Quantity>10</Quantity>', '<Quantity>999</Quantity>')) WHERE PROJECT_NAME = @p", ("@p", project));
        Assert.Contains("999", await Sql("sysmon", "SELECT CONVERT(FROM_BASE64(LICENSE_INFO) USING utf8) FROM APIRUN_PROJECT WHERE PROJECT_NAME = @p", ("@p", project)));
        Assert.Contains("signature", await Refused(await Login(client, project, email)));

        // The licence of another project paired with this project's public key is refused too.
        await Sql("sysmon", "UPDATE APIRUN_PROJECT A JOIN APIRUN_PROJECT B ON B.PROJECT_NAME = @o SET A.LICENSE_INFO = B.LICENSE_INFO WHERE A.PROJECT_NAME = @p", ("@o", other), ("@p", project));
        Assert.Contains("signature", await Refused(await Login(client, project, email)));
        // And so is a licence with no public key at all, at the administrators' login as well.
        await Sql("sysmon", "UPDATE APIRUN_PROJECT SET PUBLIC_KEY = '' WHERE PROJECT_NAME = @p", ("@p", project));
        Assert.Contains("signature", await Refused(await client.PostAsJsonAsync("api/v1/system/adminlogin", new { email, password = "Passw0rd!", projectName = project })));
    }

    [Fact]
    public async Task Trial_licence_past_its_expiry_is_refused_while_an_old_standard_licence_is_not()
    {
        HttpClient client = app.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        string email = await Register(client, project, "Kim", "Trial");

        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/system/license?projectName={project}&issueType=0", License(licenseType: 1, remainingDay: -1)));
        Assert.Contains("만료", await Refused(await Login(client, project, email)));

        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/system/license?projectName={project}&issueType=0", License(licenseType: 1, remainingDay: 5)));
        JsonElement trial = await TestApp.Json(await Login(client, project, email));
        Assert.Equal("4", trial.GetProperty("remainingDay").GetString());

        // Expiry is enforced for Trial licences only.
        await TestApp.Json(await client.PostAsJsonAsync($"api/v1/system/license?projectName={project}&issueType=0", License(licenseType: 2, remainingDay: -1)));
        await TestApp.Json(await Login(client, project, email));
    }
}
