/*
 * Fetches source files through GitHub's REST contents API and cuts out the code around a given
 * line, either as a fixed window or as the enclosing method found by regular expressions and brace
 * counting. One group of methods takes the owner and repository as arguments and returns CodeBlock
 * or SearchResult objects: GetCodeBlocksFromStackTraceAsync calls GetCodeBlockAsync, which calls
 * GetFileContentAsync. The other group (GetCodeByLocation, GetFullMethodCode) reads the owner,
 * repository and branch from configuration, returns line-numbered text and caches it in memory for
 * ten minutes. All requests go through the one HttpClient whose default headers are set in the
 * constructor. Failures while fetching are logged and returned as null or as an empty list.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Backend.Models.ExceptionAnalyzerDTO;
using Microsoft.Extensions.Caching.Memory;

namespace Backend.Services;

public class GitCodeRetrievalService
{
    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;
    private readonly ILogger<GitCodeRetrievalService> _logger;
    private readonly IMemoryCache _cache;

    public GitCodeRetrievalService(
        HttpClient httpClient,
        IConfiguration configuration,
        ILogger<GitCodeRetrievalService> logger,
        IMemoryCache cache)
    {
        _httpClient = httpClient;
        _configuration = configuration;
        _logger = logger;

        var githubToken = configuration["GitHub:Token"];
        if (!string.IsNullOrEmpty(githubToken))
        {
            // Authorization and User-Agent are added only when a token is configured, so without a
            // token requests carry neither header. Because they go into the client's default
            // headers, every later request from this instance sends them.
            _httpClient.DefaultRequestHeaders.Add("Authorization", $"token {githubToken}");
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "ExceptionAnalyzer");
        }

        _cache = cache;
    }

    /// <summary>
    /// Get file content from a GitHub repository.
    /// </summary>
    public async Task<string?> GetFileContentAsync(
        string owner,
        string repo,
        string filePath,
        string? branch = null)
    {
        try
        {
            // A null branch falls back to "main".
            branch ??= "main";
            var url = $"https://api.github.com/repos/{owner}/{repo}/contents/{filePath}?ref={branch}";

            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Failed to fetch file: {StatusCode}", response.StatusCode);
                return null;
            }

            var json = await response.Content.ReadAsStringAsync();
            var fileData = JsonSerializer.Deserialize<GitHubFileResponse>(json);

            if (fileData?.Content == null)
                return null;

            // The contents API returns the file as Base64 broken by newlines; those newlines are
            // removed before the text is decoded as UTF-8.
            var content = Encoding.UTF8.GetString(Convert.FromBase64String(fileData.Content.Replace("\n", "")));
            return content;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching file: {FilePath}", filePath);
            // Any exception, including malformed JSON or Base64, is logged and reported the same
            // way as a missing file.
            return null;
        }
    }

    /// <summary>
    /// Get code block around a specific line.
    /// </summary>
    public async Task<CodeBlock?> GetCodeBlockAsync(
        string owner,
        string repo,
        string filePath,
        int lineNumber,
        int contextLines = 15,
        string? branch = null)
    {
        var content = await GetFileContentAsync(owner, repo, filePath, branch);
        if (content == null)
            return null;

        // Line indexes are 0-based. Example: lineNumber 40, contextLines 15, a 100-line file gives
        // the window 25..55, both ends clamped to the file.
        var lines = content.Split('\n');
        var startLine = Math.Max(0, lineNumber - contextLines);
        var endLine = Math.Min(lines.Length - 1, lineNumber + contextLines);

        // Find method boundaries
        var methodBounds = FindMethodBounds(lines, lineNumber);
        // A method found by FindMethodBounds replaces the fixed window entirely, so the block can
        // be larger or smaller than 2 × contextLines + 1 lines.
        if (methodBounds != null)
        {
            startLine = methodBounds.Value.start;
            endLine = methodBounds.Value.end;
        }

        var codeLines = lines[startLine..(endLine + 1)];
        var codeBlock = string.Join("\n", codeLines);

        // StartLine and EndLine are converted back to 1-based numbers, while TargetLine is passed
        // through unchanged.
        return new CodeBlock
        {
            FilePath = filePath,
            StartLine = startLine + 1,
            EndLine = endLine + 1,
            TargetLine = lineNumber,
            Code = codeBlock,
            MethodName = ExtractMethodName(codeLines)
        };
    }

    /// <summary>
    /// Get multiple code blocks from stack trace.
    /// </summary>
    public async Task<List<CodeBlock>> GetCodeBlocksFromStackTraceAsync(
        string owner,
        string repo,
        StackTraceInfo stackTraceInfo,
        string? branch = null)
    {
        var codeBlocks = new List<CodeBlock>();

        // Get code from key call path (most relevant frames)
        foreach (var frame in stackTraceInfo.KeyCallPath.Take(5))
        {
            if (string.IsNullOrEmpty(frame.FilePath))
                continue;

            // Convert absolute path to relative
            var relativePath = NormalizeFilePath(frame.FilePath);

            var codeBlock = await GetCodeBlockAsync(
                owner,
                repo,
                relativePath,
                frame.LineNumber,
                contextLines: 20,
                branch);

            if (codeBlock != null)
            {
                // The frame's own class and method names overwrite the name that ExtractMethodName
                // guessed from the code.
                codeBlock.ClassName = frame.ClassName;
                codeBlock.MethodName = frame.MethodName;
                codeBlocks.Add(codeBlock);
            }
        }

        return codeBlocks;
    }

    /// <summary>
    /// Search code in GitHub repository.
    /// </summary>
    public async Task<List<SearchResult>> SearchCodeAsync(
        string owner,
        string repo,
        string query,
        string? language = null)
    {
        try
        {
            // Example: query "NullReference", repository o/r and language csharp give
            // "NullReference repo:o/r language:csharp", which is then URL-escaped as a whole.
            var searchQuery = $"{query} repo:{owner}/{repo}";
            if (!string.IsNullOrEmpty(language))
                searchQuery += $" language:{language}";

            var encodedQuery = Uri.EscapeDataString(searchQuery);
            var url = $"https://api.github.com/search/code?q={encodedQuery}&per_page=10";

            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("GitHub search failed: {StatusCode}", response.StatusCode);
                return new List<SearchResult>();
            }

            var json = await response.Content.ReadAsStringAsync();
            var searchResponse = JsonSerializer.Deserialize<GitHubSearchResponse>(json);

            var results = new List<SearchResult>();
            if (searchResponse?.Items != null)
            {
                // Ten hits are requested, but only the first five are used. Each hit is downloaded
                // again through GetFileContentAsync on its default "main" branch, and hits whose
                // download fails are dropped.
                foreach (var item in searchResponse.Items.Take(5))
                {
                    var content = await GetFileContentAsync(owner, repo, item.Path);
                    if (content != null)
                    {
                        results.Add(new SearchResult
                        {
                            FilePath = item.Path,
                            Repository = item.Repository.FullName,
                            Url = item.HtmlUrl,
                            Score = item.Score,
                            Content = TruncateContent(content, 500)
                        });
                    }
                }
            }

            return results;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching code");
            return new List<SearchResult>();
        }
    }

    #region Private Methods

    /// <summary>
    /// Treats targetLine as an array index and returns 0-based inclusive bounds, or null when no
    /// signature lies within 50 lines above it or the braces do not balance within 200 lines.
    /// </summary>
    private (int start, int end)? FindMethodBounds(string[] lines, int targetLine)
    {
        // Simple pattern matching for method start
        string methodPattern = @"^\s*(public|private|protected|internal|static).*\(.*\)\s*$";

        // Find method start (look backwards)
        int? methodStart = null;
        // Scans upward from targetLine through at most 50 earlier lines and keeps the first match,
        // which is the nearest one above.
        for (int i = targetLine; i >= 0 && i >= targetLine - 50; i--)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(lines[i], methodPattern))
            {
                methodStart = i;
                break;
            }
        }

        if (methodStart == null)
            return null;

        // Find method end (count braces)
        int braceCount = 0;
        // Braces are counted from the signature line onward, one match at a time, for at most 200
        // lines.
        for (int i = methodStart.Value; i < lines.Length && i < methodStart.Value + 200; i++)
        {
            var matches = System.Text.RegularExpressions.Regex.Matches(lines[i], @"[{}]");
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                if (match.Value == "{") braceCount++;
                else if (match.Value == "}") braceCount--;

                // The check i > start stops a balance on the signature line from ending the
                // method. Example: signature at 10, '{' at 11 and the matching '}' at 20 give (10,
                // 20).
                if (braceCount == 0 && i > methodStart.Value)
                {
                    return (methodStart.Value, i);
                }
            }
        }

        return null;
    }

    private string? ExtractMethodName(string[] codeLines)
    {
        // The greedy ".*" makes group 2 the last word that follows whitespace and precedes "(".
        // For example, "public async Task<int> Foo(int x)" yields "Foo". Only the first five lines
        // are searched.
        string pattern = @"(public|private|protected|internal|static).*\s+(\w+)\s*\(";

        foreach (var line in codeLines.Take(5))
        {
            var match = System.Text.RegularExpressions.Regex.Match(line, pattern);
            if (match.Success && match.Groups.Count >= 3)
            {
                return match.Groups[2].Value;
            }
        }

        return null;
    }

    private string NormalizeFilePath(string filePath)
    {
        // Remove absolute path prefix
        filePath = filePath.Replace("\\", "/");

        // Find common source roots
        var roots = new[] { "/src/", "/app/", "/lib/", "/core/" };
        // Roots are tried in the listed order, and the path is cut after the leading slash of the
        // first root found. For example, "C:\work\app\src\Api\Foo.cs" becomes "src/Api/Foo.cs"
        // because "/src/" is checked before "/app/".
        foreach (var root in roots)
        {
            var index = filePath.IndexOf(root, StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                return filePath[(index + 1)..];
            }
        }

        // Keep only the last two segments
        var parts = filePath.Split('/');
        // With no known root, "D:/x/Foo/Bar.cs" is reduced to "Foo/Bar.cs".
        if (parts.Length >= 2)
        {
            return string.Join("/", parts[^2..]);
        }

        return filePath;
    }

    private string TruncateContent(string content, int maxLength)
    {
        if (content.Length <= maxLength)
            return content;

        // The result can reach maxLength + 3 characters because of the appended "...".
        return content[..maxLength] + "...";
    }

    /// <summary>
    /// Returns the lines around a 1-based lineNumber, each prefixed with its line number, from the
    /// configured repository and branch.
    /// </summary>
    public async Task<string?> GetCodeByLocation(string filePath, int lineNumber, int contextLines = 10)
{
    try
    {
        // Cache ?? tránh g?i API nhi?u l?n
        var cacheKey = $"code_{filePath}_{lineNumber}_{contextLines}";
        // The key includes the path, the line and the context size, so the same location with a
        // different context is fetched separately.
        if (_cache.TryGetValue(cacheKey, out string cachedCode))
        {
            _logger.LogDebug($"Cache hit for {filePath}:{lineNumber}");
            return cachedCode;
        }

        // L?y config t? appsettings
        var owner = _configuration["GitHub:Owner"];
        var repo = _configuration["GitHub:Repository"];
        // Owner and repository are required, while the branch defaults to "main".
        var branch = _configuration["GitHub:Branch"] ?? "main";

        if (string.IsNullOrEmpty(owner) || string.IsNullOrEmpty(repo))
        {
            _logger.LogWarning("GitHub Owner or Repository not configured");
            return null;
        }

        // Chu?n hóa ???ng d?n file
        var cleanPath = filePath.TrimStart('/').Replace('\\', '/');

        // Build URL
        var url = $"https://api.github.com/repos/{owner}/{repo}/contents/{cleanPath}?ref={branch}";

        // The path has its leading '/' trimmed and backslashes turned into '/' before it goes into
        // the URL.
        _logger.LogInformation($"Fetching code from: {url}");

        // G?i API
        var response = await _httpClient.GetAsync(url);

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning($"Failed to retrieve file: {filePath}, Status: {response.StatusCode}");
            return null;
        }

        var content = await response.Content.ReadAsStringAsync();
        // Property names are matched case-insensitively, so the API's lowercase "content" field
        // fills Content.
        var fileContent = JsonSerializer.Deserialize<GitFileContent>(content, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        });

        if (fileContent == null || string.IsNullOrEmpty(fileContent.Content))
        {
            _logger.LogWarning($"Empty file content for: {filePath}");
            return null;
        }

        // Decode Base64
        var decodedContent = Encoding.UTF8.GetString(Convert.FromBase64String(fileContent.Content));
        // Splitting on '\n' leaves any trailing '\r' on each line.
        var lines = decodedContent.Split('\n');

        var startLine = Math.Max(0, lineNumber - contextLines - 1);
        // Each output line is prefixed with its 1-based number, right-aligned to width 4, as in "
        // 20: code".
        var endLine = Math.Min(lines.Length - 1, lineNumber + contextLines - 1);

        // Thêm line numbers vào code
        var codeBlock = string.Join("\n",
            lines[startLine..(endLine + 1)]
            .Select((line, idx) => $"{(startLine + idx + 1),4}: {line}"));

        // Cache 10 phút
        _cache.Set(cacheKey, codeBlock, TimeSpan.FromMinutes(10));

        // Only successful results reach the cache; failures return null earlier and are fetched
        // again on the next call.
        _logger.LogInformation($"Successfully retrieved code from {filePath}:{lineNumber}");
        return codeBlock;
    }
    catch (Exception ex)
    {
        _logger.LogError(ex, $"Error retrieving code: {filePath}:{lineNumber}");
        return null;
    }
}

/// <summary>
/// Returns the whole method around a 1-based lineNumber as numbered lines, or a 15-line window when
/// no signature is found.
/// </summary>
public async Task<string?> GetFullMethodCode(string filePath, int lineNumber)
{
    try
    {
        // A separate "method_" prefix keeps these entries apart from the windows cached by
        // GetCodeByLocation.
        var cacheKey = $"method_{filePath}_{lineNumber}";
        if (_cache.TryGetValue(cacheKey, out string cachedMethod))
        {
            _logger.LogDebug($"Cache hit for method at {filePath}:{lineNumber}");
            return cachedMethod;
        }

        // L?y config
        var owner = _configuration["GitHub:Owner"];
        var repo = _configuration["GitHub:Repository"];
        var branch = _configuration["GitHub:Branch"] ?? "main";

        if (string.IsNullOrEmpty(owner) || string.IsNullOrEmpty(repo))
        {
            _logger.LogWarning("GitHub Owner or Repository not configured");
            return null;
        }

        var cleanPath = filePath.TrimStart('/').Replace('\\', '/');
        var url = $"https://api.github.com/repos/{owner}/{repo}/contents/{cleanPath}?ref={branch}";

        var response = await _httpClient.GetAsync(url);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning($"Failed to retrieve file: {filePath}");
            return null;
        }

        var content = await response.Content.ReadAsStringAsync();
        var fileContent = JsonSerializer.Deserialize<GitFileContent>(content, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        });

        if (fileContent == null || string.IsNullOrEmpty(fileContent.Content))
        {
            return null;
        }

        var decodedContent = Encoding.UTF8.GetString(Convert.FromBase64String(fileContent.Content));
        var lines = decodedContent.Split('\n');

        // Detect language t? extension
        var extension = Path.GetExtension(filePath).ToLower();
        // The signature pattern is chosen by the lower-cased file extension, and unknown
        // extensions use a generic pattern based on modifiers. Several of these patterns accept
        // the opening brace on the signature line.
        string methodPattern = extension switch
        {
            ".java" => @"^\s*(public|private|protected)\s+[\w<>[\],\s]+\s+\w+\s*\([^)]*\)(?:\s+throws\s+[\w,\s]+)?\s*\{",
            ".cs" => @"^\s*(public|private|protected|internal)\s+(static\s+)?(async\s+)?[\w<>[\],\s]+\s+\w+\s*\([^)]*\)\s*\{?",
            ".js" => @"^\s*(async\s+)?function\s+\w+\s*\([^)]*\)\s*\{",
            ".ts" => @"^\s*(public|private|protected)?\s*(async\s+)?\w+\s*\([^)]*\)\s*:\s*[\w<>[\]]+\s*\{",
            ".py" => @"^\s*def\s+\w+\s*\([^)]*\)\s*:",
            _ => @"^\s*(public|private|protected|internal)\s+[\w<>[\],\s]+\s+\w+\s*\([^)]*\)\s*\{?"
        };

        // Tìm method bao quanh line l?i
        int methodStart = -1;
        // The scan starts at index lineNumber - 1, which is the reported line itself, and tests at
        // most 51 lines. The break fires once the distance exceeds 50.
        for (int i = lineNumber - 1; i >= 0; i--)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(lines[i], methodPattern))
            {
                methodStart = i;
                _logger.LogDebug($"Found method start at line {i + 1}");
                break;
            }

            // Không tìm quá 50 dòng ngu?c lên
            if (lineNumber - i > 50)
            {
                break;
            }
        }

        if (methodStart == -1)
        {
            _logger.LogWarning($"Could not find method start for {filePath}:{lineNumber}");
            // The fallback goes through GetCodeByLocation and so is cached there under its own
            // key.
            return await GetCodeByLocation(filePath, lineNumber, 15); // Fallback
        }

        // Tìm im c?a method b?ng cách ??m braces
        int methodEnd = -1;
        int braceCount = 0;
        bool foundFirstBrace = false;

        for (int i = methodStart; i < lines.Length; i++)
        {
            var line = lines[i];

            // Every brace character counts, including any inside strings or comments.
            foreach (var ch in line)
            {
                if (ch == '{')
                {
                    braceCount++;
                    foundFirstBrace = true;
                }
                else if (ch == '}')
                {
                    braceCount--;
                }
            }

            // Method k?t thúc khi brace count = 0 sau khi ?ã g?p brace ??u tiên
            if (foundFirstBrace && braceCount == 0)
            {
                // The method ends on the first line where at least one '{' has appeared and the
                // count is back to zero, so the signature line can open and close the method
                // itself.
                methodEnd = i;
                _logger.LogDebug($"Found method end at line {i + 1}");
                break;
            }

            // Safety: không quá 200 dòng
            if (i - methodStart > 200)
            {
                // The cap fires when i reaches methodStart + 201, so at most 202 lines are
                // returned.
                methodEnd = i;
                _logger.LogWarning($"Method too long, truncating at line {i + 1}");
                break;
            }
        }

        if (methodEnd == -1)
        {
            _logger.LogWarning($"Could not find method end for {filePath}:{lineNumber}");
            // This is reached only when the file ends before the braces balance. Up to 51 lines
            // from the start are then used. For brace-free files such as Python, the block ends
            // either here or at the 200-line cap.
            methodEnd = Math.Min(methodStart + 50, lines.Length - 1);
        }

        // L?y toàn b? method code
        var methodCode = string.Join("\n",
            lines[methodStart..(methodEnd + 1)]
            .Select((line, idx) => $"{(methodStart + idx + 1),4}: {line}"));

        // Cache 10 phút
        _cache.Set(cacheKey, methodCode, TimeSpan.FromMinutes(10));

        // The reported count is inclusive of both ends, so a single-line method counts as 1.
        _logger.LogInformation($"Successfully retrieved full method from {filePath}:{lineNumber} ({methodEnd - methodStart + 1} lines)");
        return methodCode;
    }
    catch (Exception ex)
    {
        _logger.LogError(ex, $"Error retrieving method code: {filePath}:{lineNumber}");
        return null;
    }
}
    #endregion
}
