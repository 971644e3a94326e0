/*
 * Sends one prompt to an OpenAI chat model and returns the JSON object extracted from the streamed
 * reply. AnalyzeAsync gets a chat client for the configured model and adds the text of each
 * streamed update to one string. It then passes the whole reply to CleanJsonLikeText, which keeps
 * the first-'{' to last-'}' span, removes markdown fences and returns "{}" for a blank reply. The
 * model name and API key are read from configuration with no default. The two Qdrant collection
 * names fall back to defaults.
 */
using Backend.Helpers;
using Backend.Models;
using Microsoft.AspNetCore.Http;
using OpenAI;
using OpenAI.Chat;
using Qdrant.Client;
using System.ClientModel;

namespace Backend.Services
{
    public class OpenAIService : IOpenAIService
    {

        private readonly ILogger<OpenAIService> _logger;

        private readonly OpenAI.OpenAIClient _client;

        private readonly QdrantClient _qdrantClient;
        private readonly string _collectionName;
        private readonly string _exceptionCollectionName;

        private readonly string _apiKey;
        private readonly string _model;
        private readonly IHttpContextAccessor _httpContextAccessor;
        public OpenAIService(ILogger<OpenAIService> logger, OpenAI.OpenAIClient client, IConfiguration configuration, QdrantClient qdrantClient, IHttpContextAccessor httpContextAccessor)
        {
            _logger = logger;
            _client = client;
            _qdrantClient = qdrantClient;
            _collectionName = configuration["Qdrant:SourceCodeIndexCollectionName"] ?? "source_code_index";
            _apiKey = configuration["OpenAI:ApiKey"];
            _model = configuration["OpenAI:Model"];
            _httpContextAccessor = httpContextAccessor;
            _exceptionCollectionName = configuration["Qdrant:ExceptionCollectionName"] ?? "exception_knowledge";
        }

        public async Task<string> AnalyzeAsync(string systemPrompt, CancellationToken cancellationToken = default)
        {
            string clean = string.Empty;

            try
            {
                var aggregated = string.Empty;
                
                var chatClient = _client.GetChatClient(_model);

                // The prompt string is sent as the single message of the conversation, and updates
                // arrive while the model is still generating.
                AsyncCollectionResult<StreamingChatCompletionUpdate> completionUpdates = chatClient.CompleteChatStreamingAsync(systemPrompt);

                await foreach (StreamingChatCompletionUpdate completionUpdate in completionUpdates)
                {
                    // Some streamed updates carry no content parts, so checking Count keeps the
                    // [0] index from throwing; only the first part's text of each update is added.
                    if (completionUpdate.ContentUpdate.Count > 0)
                    {                       
                        aggregated += completionUpdate.ContentUpdate[0].Text;                        
                    }
                }

                // Extraction runs once on the complete reply, because braces split across updates
                // would not be found in any single piece.
                clean = CleanJsonLikeText(aggregated);


            }
            catch (Exception ex)
            {
                // An inner exception's message is logged alone; without one, the outer message and
                // stack trace are logged, because + binds tighter than ??.
                _logger.LogError("AnalyzeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return clean;
        }

        /// <summary>
        /// For example, ```json {"x":2} ``` becomes {"x":2} and blank text becomes "{}". Text with
        /// no '{' followed later by a '}' is returned whole, with the fences stripped.
        /// </summary>
        private string CleanJsonLikeText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "{}";

            // 1. 제일 앞의 '{'와 제일 뒤의 '}'만 추출 (가장 안전한 방법)
            var startIndex = text.IndexOf('{');
            var endIndex = text.LastIndexOf('}');

            if (startIndex >= 0 && endIndex > startIndex)
            {
                var result = text.Substring(startIndex, endIndex - startIndex + 1).Trim();

                // 2. 혹시 모를 마크다운/설명 문구 제거 (추출한 결과 안에만 적용)
                result = result.Replace("```json", "").Replace("```", "").Trim();

                return result;
            }

            // 중괄호조차 못 찾으면 텍스트 전체를 반환하고 마지막에 마크다운만 지워봅니다.
            return text.Replace("```json", "").Replace("```", "").Trim();
        }

    }
}
