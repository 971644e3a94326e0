/*
 * Sends one prompt to an Ollama chat model through OllamaSharp, collects the streamed reply and
 * returns the JSON object found in it. AnalyzeAsync sets the configured chat model on the injected
 * client and appends each streamed token to a StringBuilder. It then hands the full text to
 * CleanJsonLikeText, which cuts it down to the span from the first '{' to the last '}' and strips
 * markdown code fences. Model and collection names come from configuration, each with a default
 * when its key is absent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using OllamaSharp;
using OllamaSharp.Models;
using OllamaSharp.Models.Chat;
using Qdrant.Client;
using static Microsoft.ML.Data.TextLoader;


namespace Backend.Services
{
    public class OllamaService : IOllamaService
    {

        private readonly ILogger<OllamaService> _logger;

        private readonly OllamaApiClient _ollamaClient;
        private readonly string _chatModel;
        private readonly string _embedModel;
        private readonly QdrantClient _qdrantClient;
        private readonly string _collectionName;
        private readonly string _exceptionCollectionName;   
        private readonly IHttpContextAccessor _httpContextAccessor;

        public OllamaService(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILogger<OllamaService> logger, QdrantClient qdrantClient, IHttpContextAccessor httpContextAccessor, OllamaApiClient ollamaClient)
        {
            _logger = logger;
            _ollamaClient = ollamaClient;
            _qdrantClient = qdrantClient;
            _collectionName = configuration["Qdrant:SourceCodeIndexCollectionName"] ?? "source_code_index";

            _chatModel = configuration["Ollama:ModelId"] ?? "phi3:mini";
            _embedModel = configuration["Ollama:EmbeddingModel"] ?? "nomic-embed-text:latest";
            _exceptionCollectionName = configuration["Qdrant:ExceptionCollectionName"] ?? "exception_knowledge";
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task<string> AnalyzeAsync(string systemPrompt, CancellationToken cancellationToken = default)
        {
            var aggregated = string.Empty;
            var clean = string.Empty;

            try
            {
                // Setting SelectedModel changes the injected client object itself, so the model
                // stays selected for any other code that holds the same instance.
                _ollamaClient.SelectedModel = _chatModel;
                var chat = new Chat(_ollamaClient);

                var responseBuilder = new System.Text.StringBuilder();

                await foreach (var answerToken in chat.SendAsync(systemPrompt))
                {
                    responseBuilder.Append(answerToken);
                }
                // Cleaning waits for the complete reply, because the opening and closing braces
                // usually arrive in different tokens.
                var jsonText = responseBuilder.ToString();

                aggregated = jsonText;

                clean = CleanJsonLikeText(aggregated);
            }
            catch (Exception ex)
            {
                // Because + binds tighter than ??, an inner exception's message is logged on its
                // own, while without one the outer message is logged with its stack trace; the
                // exception is rethrown either way.
                _logger.LogError("AnalyzeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return clean;
        }
        /// <summary>
        /// Blank input gives "{}". Otherwise, for example, Here: ```json {"a":1} ``` done yields
        /// {"a":1}, since only the first-'{' to last-'}' span is kept.
        /// </summary>
        private string CleanJsonLikeText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "{}";

            // 1. 제일 앞의 '{'와 제일 뒤의 '}'만 추출 (가장 안전한 방법)
            var startIndex = text.IndexOf('{');
            var endIndex = text.LastIndexOf('}');

            // This needs a '}' somewhere after the first '{'. Text like "} then {" or text with no
            // braces takes the fallback, which returns the whole text with the fences removed.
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
