/*
 * Each notifier owns one HttpClient whose Bearer token is set once in the constructor and reused
 * for every message; SendMessageAsync posts a JSON body naming the channel and the text.
 */
using System.Net.Http.Headers;
using NLog;
using System.Net.Http;
using System.Text.Json;

namespace Backend.Helpers.Integration
{
    // Sends messages to Slack via the Web API (chat.postMessage)
    public class SlackNotifier
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly HttpClient _httpClient = new();

        public SlackNotifier(string token)
        {
            // A null, empty or whitespace token fails construction, so every instance that exists
            // carries a token.
            if (string.IsNullOrWhiteSpace(token)) throw new ArgumentException("Slack:BotToken config is required for SlackNotifier");
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        public async Task SendMessageAsync(string text, string channelId)
        {
             try
             {
                 // Serializes to {"channel":...,"text":...}; System.Text.Json keeps the lower-case
                 // member names as the JSON keys.
                 var payload = new
                 {
                     channel = channelId,
                     text = text
                 };
                
                 var json = JsonSerializer.Serialize(payload);
                 var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                
                 var res = await _httpClient.PostAsync("https://slack.com/api/chat.postMessage", content);
                 var body = await res.Content.ReadAsStringAsync();
                 // A non-success status is only written to the console, and the method returns
                 // normally; only thrown exceptions, such as network failures, are logged and
                 // rethrown.
                 if (!res.IsSuccessStatusCode)
                 {
                     Console.WriteLine($"Slack send failed: {res.StatusCode} - {body}");
                 }
             }
             catch (Exception ex)
             {
                 _logger.Error("ConvertToClass Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                 throw;
             }
        }
    }
}
