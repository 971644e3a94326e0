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
}
