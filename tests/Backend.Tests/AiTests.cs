using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Backend.Tests;

[Collection("app")]
public class AiTests(TestApp app)
{
    private const string Analysis =
        "{\"summary\":\"Null order\",\"rootCause\":\"order was not loaded\",\"primaryFix\":{\"originalCode\":\"a\",\"fixedCode\":\"b\",\"explanation\":\"load the order first\",\"priority\":\"High\"},\"preventionTips\":[\"check nulls\"]}";

    [Fact]
    public async Task Exception_analysis_through_ollama_is_answered_and_kept_as_a_guide()
    {
        using OllamaStandIn ollama = new(Analysis);
        using var ai = WithOllama(ollama);
        HttpClient client = ai.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);

        JsonElement result = await TestApp.Json(await client.PostAsJsonAsync($"api/v1/exception-analyzer/analyze?projectName={project}", new
        {
            exceptionType = "System.NullReferenceException", exceptionMessage = "Object reference not set", serviceName = "order-api",
        }));
        Assert.Equal("Null order", result.GetProperty("summary").GetString());
        Assert.Equal("order was not loaded", result.GetProperty("rootCause").GetString());
        Assert.Contains("phi3:mini", ollama.ChatBodies.Single());

        JsonElement guides = await TestApp.Json(await client.GetAsync($"api/v1/exception-analyzer/guides?projectName={project}"));
        JsonElement guide = guides.GetProperty("data").EnumerateArray().Single();
        Assert.Equal("order-api", guide.GetProperty("serviceName").GetString());
        Assert.Equal("load the order first", guide.GetProperty("solution").GetString());
        string id = guide.GetProperty("id").GetString()!;

        JsonElement stats = await TestApp.Json(await client.GetAsync($"api/v1/exception-analyzer/statistics?projectName={project}"));
        Assert.Equal(1, stats.GetProperty("totalExceptions").GetInt32());

        await TestApp.Json(await client.DeleteAsync($"api/v1/exception-analyzer/guides/{id}?projectName={project}"));
        guides = await TestApp.Json(await client.GetAsync($"api/v1/exception-analyzer/guides?projectName={project}"));
        Assert.Empty(guides.GetProperty("data").EnumerateArray());
    }

    [Fact]
    public async Task Metric_trend_analysis_through_ollama_is_archived_and_health_answers()
    {
        const string trend = "{\"project_analysis\":[{\"project_name\":\"shop\"}],\"overall_summary\":{\"common_trends\":\"stable\",\"global_recommendations\":\"none\"}}";
        using OllamaStandIn ollama = new(trend);
        using var ai = WithOllama(ollama);
        HttpClient client = ai.CreateClient();
        string project = await app.CreateLicensedProjectAsync(client);
        await app.RegisterAndLoginAsync(client, project);

        StringBuilder csv = new("time,web01\n");
        for (int i = 0; i < 30; i++) csv.Append($"2025-01-{i + 1:00} 00:00,{(i == 20 ? 95 : 20 + i % 3)}\n");
        using MultipartFormDataContent form = new();
        form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(csv.ToString())), "formFiles", "shop-CPU.csv");
        JsonElement result = await TestApp.Json(await client.PostAsync($"api/v1/metric-trend-analyzer/metric-trend?projectName={project}", form));
        Assert.Contains("shop", result.ToString());
        Assert.Contains("mean", ollama.ChatBodies.Single());
        Assert.Contains("shop", ollama.ChatBodies.Single());

        JsonElement list = await TestApp.Json(await client.GetAsync($"api/v1/metric-trend-analyzer?projectName={project}"));
        JsonElement saved = list.GetProperty("data").EnumerateArray().Single();
        string id = saved.GetProperty("id").GetString()!;
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), id);
        JsonElement one = await TestApp.Json(await client.GetAsync($"api/v1/metric-trend-analyzer/{id}?projectName={project}"));
        Assert.Contains("stable", one.ToString());
        await TestApp.Json(await client.DeleteAsync($"api/v1/metric-trend-analyzer/{id}?projectName={project}"));

        JsonElement health = await TestApp.Json(await client.GetAsync("api/v1/metric-trend-analyzer/health"));
        Assert.Equal("healthy", health.GetProperty("status").GetString());
    }

    [Fact]
    public async Task Ai_questions_are_answered_by_ollama_and_by_the_gemini_model_service()
    {
        using OllamaStandIn ollama = new("It is 4.");
        using var ai = WithOllama(ollama);
        HttpClient client = ai.CreateClient();

        string answer = await (await client.GetAsync("api/v1/util/getanswer1?message=2%2B2")).Content.ReadAsStringAsync();
        Assert.Contains("Assistant > It is 4.", answer);
        Assert.Contains("2+2", ollama.ChatBodies.Single());

        string gemini = await TestApp.Json(await client.GetAsync("api/v1/util/getanswer?prompt=hello")) is var g ? g.GetString()! : "";
        Assert.StartsWith("Assistant > ", gemini);
        Assert.Contains("hello", gemini);
    }

    private Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactory<Program> WithOllama(OllamaStandIn ollama) =>
        app.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Ollama:Active"] = "Y", ["Ollama:Endpoint"] = ollama.Url, ["Gemini:Active"] = "N", ["OpenAI:Active"] = "N",
        })));

    /// <summary>A local Ollama server: "/" is running, one model in /api/tags, /api/chat streams the given answer.</summary>
    private sealed class OllamaStandIn : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _answer;
        public List<string> ChatBodies { get; } = [];
        public string Url { get; }

        public OllamaStandIn(string answer)
        {
            _answer = answer;
            int port = FreePort();
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _ = Task.Run(Serve);
        }

        private static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                string path = ctx.Request.Url!.AbsolutePath;
                string body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
                string reply;
                if (path == "/api/chat")
                {
                    lock (ChatBodies) ChatBodies.Add(body);
                    string model = JsonDocument.Parse(body).RootElement.GetProperty("model").GetString()!;
                    reply = JsonSerializer.Serialize(new { model, created_at = DateTime.UtcNow, message = new { role = "assistant", content = _answer }, done = false }) + "\n"
                          + JsonSerializer.Serialize(new { model, created_at = DateTime.UtcNow, message = new { role = "assistant", content = "" }, done = true, done_reason = "stop" }) + "\n";
                    ctx.Response.ContentType = "application/x-ndjson";
                }
                else if (path == "/api/tags")
                {
                    reply = "{\"models\":[{\"name\":\"phi3:mini\",\"model\":\"phi3:mini\",\"size\":1}]}";
                    ctx.Response.ContentType = "application/json";
                }
                else
                {
                    reply = "Ollama is running";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
