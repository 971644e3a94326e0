using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Tests;

/// <summary>The real program, started once in process against the MariaDB that appSettings.json names.</summary>
public sealed class TestApp : WebApplicationFactory<Program>
{
    public TestApp()
    {
        // Same content root as the started program: the folder of the binary (appSettings.json, wwwroot, Schema).
        Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_BACKEND", AppContext.BaseDirectory);
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureServices(services => services.AddTransient<IStartupFilter, LoopbackConnection>());

    /// <summary>The in-process server has no socket: requests get the loopback address a local client has.</summary>
    private sealed class LoopbackConnection : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress ??= IPAddress.Loopback;
                return nextMiddleware();
            });
            next(app);
        };
    }

    /// <summary>A project name that no earlier run used.</summary>
    public static string NewName(string prefix) => $"{prefix}{DateTime.Now:MMddHHmmss}{Interlocked.Increment(ref _names) % 1000:D3}";

    private static int _names;

    public static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        string body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {response.RequestMessage?.RequestUri}: {body}");
        if (string.IsNullOrEmpty(body)) return default;
        return response.Content.Headers.ContentType?.MediaType?.Contains("json") == true
            ? JsonDocument.Parse(body).RootElement.Clone()
            : JsonSerializer.SerializeToElement(body);
    }

    /// <summary>Creates a project through the API and issues its licence, as an administrator does.</summary>
    public async Task<string> CreateLicensedProjectAsync(HttpClient client)
    {
        string project = NewName("tp");
        await Json(await client.PostAsync($"api/v1/system/project?projectName={project}", null));
        await Json(await client.PostAsJsonAsync($"api/v1/system/license?projectName={project}&issueType=0", new
        {
            customer = "Test Customer",
            email = "customer@localhost",
            productType = "0",
            concurrentUser = 10,
            remainingDay = 30,
            transaction = 1000,
        }));
        return project;
    }

    /// <summary>Registers a user in the project and logs in; the client then carries the token.</summary>
    public async Task<JsonElement> RegisterAndLoginAsync(HttpClient client, string project, string userGroup = "관리자")
    {
        string email = NewName("u") + "@localhost";
        await Json(await client.PostAsJsonAsync($"api/v1/user/register?projectName={project}", new
        {
            lastName = "Kim", firstName = "Tester", email, password = "Passw0rd!", userGroup, team = "QA", phoneNumber = "010",
        }));
        JsonElement login = await Json(await client.PostAsJsonAsync($"api/v1/user/authenticate?projectName={project}", new
        {
            email, password = "Passw0rd!", projectName = project,
        }));
        string token = login.GetProperty("token").GetString()!;
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return login;
    }
}

[CollectionDefinition("app")]
public sealed class AppCollection : ICollectionFixture<TestApp>;
