/*
 * Produces an AI-generated diagnosis and fix suggestion for a reported exception, then stores it
 * so later reports can find it as a similar case. AnalyzeExceptionAsync drives one fixed sequence:
 * fill in the service name and location, gather method source from git for the key stack frames,
 * look up up to three past cases, build a prompt, send it to whichever single LLM service is
 * configured, parse the JSON reply, and persist the result. The request object is changed in place
 * along the way, so each later step sees the values filled in by the earlier ones.
 */
using Backend.Models.ExceptionAnalyzerDTO;
using System.Text;
using System.Text.Json;
using Mscc.GenerativeAI;

namespace Backend.Services;

public class ExceptionAnalyzerService
{
    private readonly StackTraceParserService _stackTraceParser;
    private readonly ServiceNameExtractor _serviceNameExtractor;
    private readonly GitCodeRetrievalService _gitService;
    private readonly MySQLSearchService _searchService;
    private readonly ILogger<ExceptionAnalyzerService> _logger;
    /// <summary>
    /// Provider switches read once at construction; a missing key becomes "N", and only the exact
    /// uppercase string "Y" counts as on.
    /// </summary>
    private readonly string _ollamaActive;
    private readonly string _geminiActive;
    private readonly string _openAiActive;

    private readonly IOpenAIService _openAIService;
    private readonly IGeminiService _geminiService;
    private readonly IOllamaService _ollamaService;

    public ExceptionAnalyzerService(
        StackTraceParserService stackTraceParser,
        ServiceNameExtractor serviceNameExtractor,
        GitCodeRetrievalService gitService,
        MySQLSearchService searchService,
        ILogger<ExceptionAnalyzerService> logger,
        IConfiguration configuration,
        IOpenAIService openAIService,
        IGeminiService geminiService,
        IOllamaService ollamaService)
    {
        _stackTraceParser = stackTraceParser;
        _serviceNameExtractor = serviceNameExtractor;
        _gitService = gitService;
        _searchService = searchService;
        _logger = logger;
        // These flags are fixed for the lifetime of the instance, so a configuration change is
        // only picked up when a new instance is constructed.
        _openAiActive = configuration["OpenAI:Active"] ?? "N";
        _ollamaActive = configuration["Ollama:Active"] ?? "N";
        _geminiActive = configuration["Gemini:Active"] ?? "N";

        _openAIService = openAIService;
        _geminiService = geminiService;
        _ollamaService = ollamaService;
    }

    public async Task<ExceptionAnalysisResult> AnalyzeExceptionAsync(
        ExceptionAnalysisRequest request)
    {
        try
        {
            // 1. 서비스명 추출
            if (string.IsNullOrEmpty(request.ServiceName))
            {
                // This runs before the stack trace can fill in FilePath, so the extractor only
                // sees a path the caller supplied.
                request.ServiceName = _serviceNameExtractor.ExtractServiceName(
                    request.StackTrace, request.FilePath);
            }

            // 2. 스택트레이스 분석
            StackTraceInfo? stackTraceInfo = null;
            if (!string.IsNullOrEmpty(request.StackTrace))
            {
                stackTraceInfo = _stackTraceParser.ParseStackTrace(request.StackTrace);

                // 파일 경로와 라인 번호가 없으면 스택트레이스에서 추출
                if (stackTraceInfo.ExceptionOrigin != null
                    && string.IsNullOrEmpty(request.FilePath))
                {
                    // Caller-supplied location wins: FilePath and LineNumber are taken from the
                    // exception origin only when FilePath was empty, and both are overwritten
                    // together.
                    request.FilePath = stackTraceInfo.ExceptionOrigin.FilePath;
                    request.LineNumber = stackTraceInfo.ExceptionOrigin.LineNumber;
                }
            }

            // 3. 관련 소스코드 수집
            var sourceCodeBlocks = new List<string>();

            // When a stack trace was parsed, the file-and-line fallback below is skipped even if
            // no frame produced any code, so sourceCodeBlocks can end up empty.
            if (stackTraceInfo != null)
            {
                // 키 콜 패스의 주요 프레임에서 코드 가져오기
                foreach (var frame in stackTraceInfo.KeyCallPath.Take(5))
                {
                    if (!string.IsNullOrEmpty(frame.FilePath))
                    {
                        // Only the first five key-path frames are fetched, which keeps the prompt
                        // size and the number of git lookups bounded; frames without a file path
                        // are skipped without counting against the five.
                        var code = await _gitService.GetFullMethodCode(
                            frame.FilePath, frame.LineNumber);

                        if (!string.IsNullOrEmpty(code))
                        {
                            // Each block is labelled with its class and method so the model can
                            // tell the fetched methods apart inside the single code fence.
                            sourceCodeBlocks.Add($"// {frame.ClassName}.{frame.MethodName}\n{code}");
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(request.FilePath) && request.LineNumber.HasValue)
            {
                // 스택트레이스 없이 파일과 라인만 제공된 경우
                var code = await _gitService.GetCodeByLocation(
                    request.FilePath, request.LineNumber.Value, 10);

                if (!string.IsNullOrEmpty(code))
                {
                    // The position of the first block matters: it is passed to the parser as the
                    // fallback original code and saved as the guide's SourceCode.
                    sourceCodeBlocks.Add(code);
                }
            }

            // 4. 유사 사례 검색
            var similarCases = await _searchService.SearchSimilarExceptionsAsync(
                request.ExceptionType,
                request.ExceptionMessage ?? "",
                request.ServiceName ?? "",
                limit: 3);

            // 5. 언어 감지
            var language = DetectLanguage(request.FilePath, stackTraceInfo);

            // 6. LLM 분석 수행
            var analysisResult = await AnalyzeWithAI(
                request, sourceCodeBlocks, similarCases, language);

            // 7. 결과 저장
            await SaveAnalysisResult(request, analysisResult, sourceCodeBlocks.FirstOrDefault());

            return analysisResult;
        }
        catch (Exception ex)
        {
            // Failures are logged and rethrown, so callers still see the exception; errors inside
            // SaveAnalysisResult never reach here because that method catches its own.
            _logger.LogError(ex, "Error analyzing exception");
            throw;
        }
    }

    /// <summary>
    /// Resolution order is file extension, then the parsed origin's language, then "csharp". For
    /// example "Foo.JAVA" gives "java" because of the lowercase step, while "Foo.kt" falls through
    /// to the stack trace.
    /// </summary>
    private string DetectLanguage(string? filePath, StackTraceInfo? stackTrace)
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            var ext = Path.GetExtension(filePath).ToLower();
            if (ext == ".java") return "java";
            if (ext == ".cs") return "csharp";
        }

        if (stackTrace?.ExceptionOrigin != null)
        {
            return stackTrace.ExceptionOrigin.Language;
        }

        return "csharp"; // 기본값
    }

    private async Task<ExceptionAnalysisResult> AnalyzeWithAI(
        ExceptionAnalysisRequest request,
        List<string> sourceCodeBlocks,
        List<ExceptionGuide> similarCases,
        string? language)
    {
        var prompt = BuildAnalysisPrompt(request, sourceCodeBlocks, similarCases, language);

        // A provider branch runs only when exactly one flag is "Y" and the other two are "N".
        if (_ollamaActive == "Y" && _geminiActive == "N" && _openAiActive == "N")
        {
            var response = await _ollamaService.AnalyzeAsync(prompt);
            // A null reply is turned into an empty string, which has no braces and so takes the
            // parser's fallback path.
            return ParseAIResponse(response??"", request.FilePath??"", sourceCodeBlocks.FirstOrDefault()??"");
        }
        else if (_ollamaActive == "N" && _geminiActive == "Y" && _openAiActive == "N")
        {
            var response = await _geminiService.AnalyzeAsync(prompt);
            return ParseAIResponse(response??"", request.FilePath??"", sourceCodeBlocks.FirstOrDefault()??"");
        }
        else if (_ollamaActive == "N" && _geminiActive == "N" && _openAiActive == "Y")
        {
            var response = await _openAIService.AnalyzeAsync(prompt);
            return ParseAIResponse(response??"", request.FilePath??"", sourceCodeBlocks.FirstOrDefault()??"");
        }

        return null;
    }

    private string BuildAnalysisPrompt(
        ExceptionAnalysisRequest request,
        List<string> sourceCodeBlocks,
        List<ExceptionGuide> similarCases,
        string? language)
    {
        // The prompt is Markdown: role lines, exception facts, a fenced code section tagged with
        // the language, similar cases, and a JSON template the reply must follow.
        var builder = new StringBuilder();

        // 역할 정의
        builder.AppendLine($"당신은 전문 소프트웨어 디버거이자 {language} 코드 수정 전문가입니다.");
        builder.AppendLine($"다음 {language} 코드를 분석하고 문제를 해결하는 구체적인 방법을 제시합니다.");
        builder.AppendLine();

        // 예외 정보
        builder.AppendLine($"**예외 타입**: {request.ExceptionType}");
        builder.AppendLine($"**예외 메시지**: {request.ExceptionMessage ?? "N/A"}");
        builder.AppendLine($"**발생 서비스**: {request.ServiceName ?? "Unknown"}");
        builder.AppendLine($"**프로그래밍 언어**: {language}");
        builder.AppendLine();

        // 소스코드
        if (sourceCodeBlocks.Any())
        {
            builder.AppendLine("## 관련 소스코드");
            // All code blocks share one fence, separated by blank lines; a null language leaves
            // the fence untagged.
            builder.AppendLine("```" + language);
            foreach (var code in sourceCodeBlocks)
            {
                builder.AppendLine(code);
                builder.AppendLine();
            }
            builder.AppendLine("```");
            builder.AppendLine();
        }

        // 유사 사례
        if (similarCases.Any())
        {
            builder.AppendLine("## 유사 사례");
            // The search asks for three cases but only the first two are written into the prompt.
            foreach (var similar in similarCases.Take(2))
            {
                builder.AppendLine($"- **{similar.ExceptionType}** ({similar.ServiceName})");
                builder.AppendLine($"  - 원인: {similar.RootCause}");
                builder.AppendLine($"  - 해결: {similar.Solution}");
            }
            builder.AppendLine();
        }

        // 분석 요청
        builder.AppendLine("## 분석 요청 사항");
        builder.AppendLine();

        builder.AppendLine("다음 형식의 JSON으로 응답해주세요:");
        builder.AppendLine("```json");
        // These key names are the same ones ParseAIResponse reads; renaming one here without
        // changing the parser sends every reply to the fallback result.
        builder.AppendLine("{");
        builder.AppendLine("  \"summary\": \"전체 요약 (2-3문장)\",");
        builder.AppendLine("  \"rootCause\": \"근본 원인 분석\",");
        builder.AppendLine("  \"primaryFix\": {");
        builder.AppendLine("    \"originalCode\": \"수정 전 코드\",");
        builder.AppendLine("    \"fixedCode\": \"수정 후 코드\",");
        builder.AppendLine("    \"explanation\": \"수정 설명\",");
        builder.AppendLine("    \"priority\": \"Critical|High|Medium|Low\"");
        builder.AppendLine("  },");

        builder.AppendLine("  \"preventionTips\": [\"예방 팁 1\", \"예방 팁 2\"]");
        builder.AppendLine("}");
        builder.AppendLine("```");

        return builder.ToString();
    }

    private ExceptionAnalysisResult ParseAIResponse(
        string aiResponse,
        string filePath,
        string originalCode)
    {
        try
        {
            // JSON 추출
            var jsonStartIndex = aiResponse.IndexOf('{');
            var jsonEndIndex = aiResponse.LastIndexOf('}');

            if (jsonStartIndex >= 0 && jsonEndIndex > jsonStartIndex)
            {
                var jsonStr = aiResponse.Substring(jsonStartIndex, jsonEndIndex - jsonStartIndex + 1);
                var parsed = JsonSerializer.Deserialize<JsonElement>(jsonStr);

                var result = new ExceptionAnalysisResult
                {
                    Summary = parsed.GetProperty("summary").GetString() ?? "",
                    RootCause = parsed.GetProperty("rootCause").GetString() ?? ""
                };

                // Primary Fix 파싱
                if (parsed.TryGetProperty("primaryFix", out var fixElement))
                {
                    // A JSON null for originalCode falls back to the first collected source block,
                    // but a missing property throws like the others.
                    var originalCode2 = fixElement.GetProperty("originalCode").GetString() ?? originalCode;
                    var fixedCode = fixElement.GetProperty("fixedCode").GetString() ?? "";

                    // PrimaryFix is set only when the reply contains primaryFix; otherwise it
                    // keeps the model's default.
                    result.PrimaryFix = new CodeFix
                    {
                        FilePath = filePath,
                        OriginalCode = originalCode2,
                        FixedCode = fixedCode,
                        Explanation = fixElement.GetProperty("explanation").GetString() ?? "",
                        Priority = ParsePriority(fixElement.GetProperty("priority").GetString() ?? "Medium"),
                        DiffView = GenerateDiff(originalCode2, fixedCode)
                    };
                }

                // 예방 팁
                if (parsed.TryGetProperty("preventionTips", out var tipsElement))
                {
                    // Empty or null tips are dropped, so ["a", "", null] becomes ["a"]; a
                    // non-array value throws and is caught.
                    result.PreventionTips = tipsElement.EnumerateArray()
                        .Select(t => t.GetString() ?? "")
                        .Where(t => !string.IsNullOrEmpty(t))
                        .ToList();
                }

                return result;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to parse AI response as JSON");
        }

        // 파싱 실패 시 텍스트로 반환
        return new ExceptionAnalysisResult
        {
            Summary = "AI 분석 파싱 실패. 원본 응답을 확인하세요.",
            RootCause = aiResponse
        };
    }

    private Priority ParsePriority(string priorityStr)
    {
        // Matching ignores case, and any unrecognised value becomes Medium; for example "HIGH"
        // gives High and "urgent" gives Medium.
        return priorityStr.ToLower() switch
        {
            "critical" => Priority.Critical,
            "high" => Priority.High,
            "low" => Priority.Low,
            _ => Priority.Medium
        };
    }

    private async Task SaveAnalysisResult(
        ExceptionAnalysisRequest request,
        ExceptionAnalysisResult result,
        string? sourceCode)
    {
        try
        {
            // A new GUID is used on every save, so analysing the same exception twice stores two
            // separate guides.
            var exceptionGuide = new ExceptionGuide
            {
                Id = Guid.NewGuid().ToString(),
                ExceptionType = request.ExceptionType,
                ExceptionMessage = request.ExceptionMessage,
                ServiceName = request.ServiceName,
                StackTrace = request.StackTrace,
                RootCause = result.RootCause,
                Solution = result.PrimaryFix?.Explanation ?? result.Summary,
                PreventionTips = result.PreventionTips,
                SourceCode = sourceCode,
                FileName = request.FilePath,
                LineNumber = request.LineNumber,
                CreatedAt = DateTime.UtcNow,
                ExceptionAnalysisResult = result
            };

            // The saved guide is the kind of record SearchSimilarExceptionsAsync returns, so each
            // analysis can later be offered as a similar case.
            await _searchService.SaveExceptionGuideAsync(exceptionGuide);
        }
        catch (Exception ex)
        {
            // Save errors are logged and swallowed, so a storage failure never discards an
            // analysis that already completed.
            _logger.LogError(ex, "Failed to save analysis result");
        }
    }

    private string GenerateDiff(string original, string fixed_)
    {
        // 간단한 diff 생성
        var originalLines = original.Split('\n');
        var fixedLines = fixed_.Split('\n');
        var builder = new StringBuilder();

        var maxLines = Math.Max(originalLines.Length, fixedLines.Length);
        // Lines are compared by position, not by an alignment algorithm, so one inserted line
        // marks every later line as changed. For example "a\nb" against "a\nc\nd" gives "  a", "-
        // b", "+ c", "+ d".
        for (int i = 0; i < maxLines; i++)
        {
            var origLine = i < originalLines.Length ? originalLines[i] : "";
            var fixLine = i < fixedLines.Length ? fixedLines[i] : "";

            if (origLine == fixLine)
            {
                builder.AppendLine($"  {origLine}");
            }
            else
            {
                // A changed line that is empty on one side produces only the other side's marker
                // line, so blank lines that were added or removed do not show up in the diff.
                if (!string.IsNullOrEmpty(origLine))
                    builder.AppendLine($"- {origLine}");
                if (!string.IsNullOrEmpty(fixLine))
                    builder.AppendLine($"+ {fixLine}");
            }
        }

        return builder.ToString();
    }

}
