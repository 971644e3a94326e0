using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace Backend.Tests;

[Collection("app")]
public class StartTests(TestApp app)
{
    [Fact]
    public async Task Swagger_lists_the_routes_of_every_controller()
    {
        HttpClient client = app.CreateClient();
        JsonElement doc = await TestApp.Json(await client.GetAsync("/swagger/v1/swagger.json"));
        string[] paths = doc.GetProperty("paths").EnumerateObject().Select(p => p.Name.ToLowerInvariant()).ToArray();
        string[] routes = ["agent", "dashboard", "defect", "exception-analyzer", "messagereplay", "metric-trend-analyzer", "monitor",
            "operationalreadinesstest", "restbuilder", "scenariotest", "service", "servicetest", "subtest", "system", "perftest",
            "tuning", "user", "util"];
        foreach (string route in routes)
        {
            Assert.Contains(paths, p => p.StartsWith($"/api/v1/{route}/") || p == $"/api/v1/{route}");
        }
        Assert.Contains(paths, p => p.StartsWith("/api/jmeter/"));
    }

    [Fact]
    public async Task More_concurrent_requests_than_the_limit_are_queued_or_refused()
    {
        // A load-generator agent that accepts connections and never answers: each connection test waits for its time-out.
        TcpListener agent = new(IPAddress.Loopback, 5005);
        agent.Start(500);
        try
        {
            HttpClient client = app.CreateClient();
            string project = await app.CreateLicensedProjectAsync(client);
            // Startup allows 100 requests at once and queues 10 more.
            HttpResponseMessage[] responses = await Task.WhenAll(Enumerable.Range(0, 130).Select(_ =>
                client.PostAsync($"api/v1/system/connect?projectName={project}&hostType=Windows&ipAddr=127.0.0.1", null)));
            Assert.Equal(20, responses.Count(r => r.StatusCode == HttpStatusCode.ServiceUnavailable));
        }
        finally
        {
            agent.Stop();
        }
    }
}
