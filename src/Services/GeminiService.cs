/*
 * Sends a prompt to a generative model obtained from the injected model service, streams the
 * reply, joins the chunk texts and cuts the result down to its JSON object. The constructor stores
 * the Qdrant client, the two collection names and the HTTP context accessor, and the analysis path
 * itself uses only the model service and the logger. AnalyzeAsync collects the full streamed reply
 * first and then hands it to CleanJsonLikeText as its last step.
 */
using Microsoft.AspNetCore.Mvc;
using Mscc.GenerativeAI;
using Mscc.GenerativeAI.Web;
using Qdrant.Client;
using System.Text.Json;
using Backend.Models.ExceptionAnalyzerDTO;

namespace Backend.Services;

/// <summary>
/// Service phân tích AI sử dụng Google Gemini.
/// </summary>
public class GeminiService : IGeminiService
{
    private readonly IGenerativeModelService _generativeModelService;
    private readonly ILogger<GeminiService> _logger;
    private readonly QdrantClient _qdrantClient;
    private readonly string _collectionName;
    private readonly string _exceptionCollectionName;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public GeminiService(
        ILogger<GeminiService> logger,
        IGenerativeModelService generativeModelService,
        QdrantClient qdrantClient,
        IConfiguration configuration,
        IHttpContextAccessor httpContextAccessor)
    {
        _logger = logger;
        _generativeModelService = generativeModelService;
        _qdrantClient = qdrantClient;
        // Each collection name comes from configuration and falls back to a fixed default when its
        // key is absent.
        _collectionName = configuration["Qdrant:SourceCodeIndexCollectionName"] ?? "source_code_index";
        _exceptionCollectionName = configuration["Qdrant:ExceptionCollectionName"] ?? "exception_knowledge";
        _httpContextAccessor = httpContextAccessor;
    }

    public async Task<string> AnalyzeAsync(string systemPrompt, CancellationToken cancellationToken = default)
    {
        var model = _generativeModelService.CreateInstance();

        string aggregatedOutput = string.Empty;
        string cleanContent = string.Empty;

        try
        {
            // Chunk texts are appended in arrival order, so the complete reply exists only after
            // the stream ends and nothing partial is returned.
            await foreach (var chunk in model.GenerateContentStream(systemPrompt))
            {
                aggregatedOutput += chunk.Text;
            }
            cleanContent = CleanJsonLikeText(aggregatedOutput);
        }
        catch (Exception ex)
        {
            // Because of operator precedence, the stack trace is logged only when there is no
            // inner exception message; otherwise only the inner message is written.
            _logger.LogError($"AnalyzeAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
            // Rethrowing passes the original exception to the caller after it has been logged.
            throw;
        }

        return cleanContent;
    }

    /// <summary>
    /// Loại bỏ các ký tự code fence của Markdown (```) để có được JSON sạch.
    /// </summary>
    private string CleanJsonLikeText(string text)
    {
        // Blank or whitespace-only output maps to "{}" rather than to an empty string.
        if (string.IsNullOrWhiteSpace(text))
            return "{}";

        // Find the first '{' and last '}'
        var firstBrace = text.IndexOf('{');
        var lastBrace = text.LastIndexOf('}');

        // For a reply such as ```json {"a":1} ``` the span from the first '{' to the last '}' is
        // kept, giving {"a":1}; any fence markers still inside that span are then removed.
        if (firstBrace >= 0 && lastBrace > firstBrace)
        {
            var cleaned = text.Substring(firstBrace, lastBrace - firstBrace + 1).Trim();
            return cleaned.Replace("```json", "").Replace("```", "").Trim();
        }
        // Without a brace pair, only the fence markers are stripped and the rest is returned
        // unchanged, which may not be JSON.
        return text.Replace("```json", "").Replace("```", "").Trim();
    }
}
