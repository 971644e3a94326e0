/*
 * Turns a raw stack trace into a compact summary. It parses each line into a frame with a regex,
 * marks frames whose class name does not start with a framework namespace prefix, and keeps at
 * most the first five of those. It returns them as the call path, the first one as the exception
 * origin, and a rebuilt trace text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Backend.Models.ExceptionAnalyzerDTO;

namespace Backend.Services;

public class StackTraceParserService
{
    public StackTraceInfo ParseStackTrace(string stackTrace)
    {
        var frames = new List<StackFrame>();
        // Splitting on '\n' keeps the '\r' of CRLF line endings; the Trim below removes it and any
        // indentation. An empty string gives no frames.
        var lines = stackTrace.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        foreach (var line in lines)
        {
            // Lines that match no pattern yield null and are skipped, for example the exception
            // message line.
            var frame = ParseFrame(line.Trim());
            if (frame != null)
            {
                frame.IsUserCode = IsUserCode(frame);
                frames.Add(frame);
            }
        }

        // 비즈니스 로직 코드만 필터링 (최대 5개)
        var keyPath = frames
            .Where(f => f.IsUserCode)
            .Take(5)
            .ToList();

        // ExceptionOrigin is null when no user frame exists, and OptimizedTrace is then empty.
        // Each frame is rebuilt in the C#-style text form, whatever its Language.
        return new StackTraceInfo
        {
            ExceptionOrigin = keyPath.FirstOrDefault(),
            KeyCallPath = keyPath,
            OptimizedTrace = string.Join("\n", keyPath.Select(f => 
                $"at {f.ClassName}.{f.MethodName}() in {f.FilePath}:line {f.LineNumber}"))
        };
    }

    private StackFrame ParseFrame(string line)
    {
        // C# 스택 트레이스 패턴: at ClassName.MethodName() in FilePath:line LineNumber
        var csharpPattern = @"at\s+([^\(]+)\(([^\)]*)\)(?:\s+in\s+([^:]+):line\s+(\d+))?";
        var csharpMatch = Regex.Match(line, csharpPattern);

        if (csharpMatch.Success)
        {
            var fullMethod = csharpMatch.Groups[1].Value;
            // The class/method split is at the last dot: the example above gives class
            // "MyApp.Orders.OrderService" and method "Place". With no dot, or a dot only at index
            // 0, the whole text becomes both class and method.
            var lastDotIndex = fullMethod.LastIndexOf('.');
            
            return new StackFrame
            {
                ClassName = lastDotIndex > 0 ? fullMethod.Substring(0, lastDotIndex) : fullMethod,
                MethodName = lastDotIndex > 0 ? fullMethod.Substring(lastDotIndex + 1) : fullMethod,
                FilePath = csharpMatch.Groups[3].Success ? csharpMatch.Groups[3].Value : null,
                LineNumber = csharpMatch.Groups[4].Success ? int.Parse(csharpMatch.Groups[4].Value) : 0,
                Language = "csharp"
            };
        }

        // Java 스택 트레이스 패턴: at ClassName.MethodName(FileName:LineNumber)
        var javaPattern = @"at\s+([^\(]+)\(([^:)]+):(\d+)\)";
        // Tried only when the first pattern did not match. It expects the file name and line
        // number inside the parentheses, separated by a colon.
        var javaMatch = Regex.Match(line, javaPattern);

        if (javaMatch.Success)
        {
            var fullMethod = javaMatch.Groups[1].Value;
            var lastDotIndex = fullMethod.LastIndexOf('.');

            return new StackFrame
            {
                ClassName = lastDotIndex > 0 ? fullMethod.Substring(0, lastDotIndex) : fullMethod,
                MethodName = lastDotIndex > 0 ? fullMethod.Substring(lastDotIndex + 1) : fullMethod,
                FilePath = javaMatch.Groups[2].Value,
                LineNumber = int.Parse(javaMatch.Groups[3].Value),
                Language = "java"
            };
        }

        return null;
    }

    private bool IsUserCode(StackFrame frame)
    {
        // 시스템/프레임워크 코드 필터링
        var systemNamespaces = new[]
        {
            "System.", "Microsoft.", "java.", "javax.", 
            "org.springframework.", "com.sun.", "Internal."
        };

        // The check is by prefix and ignores case, so "Internal.Foo" is excluded while
        // "MyApp.Internal.Foo" counts as user code.
        return !systemNamespaces.Any(ns => frame.ClassName.StartsWith(ns, StringComparison.OrdinalIgnoreCase));
    }
}
