/*
 * Guesses a "...Service" class name from a file path or a stack trace with regexes. It then maps
 * that name to a Korean domain label by keyword lookup, with "Unknown" and a generic label as
 * fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Backend.Services;

public class ServiceNameExtractor
{
    private readonly Dictionary<string, string> _domainContextMap = new()
    {
        { "User", "사용자 관리" },
        { "Payment", "결제 처리" },
        { "Order", "주문 관리" },
        { "Product", "상품 관리" },
        { "Auth", "인증/인가" },
        { "Customer", "고객 관리" }
    };

    public string ExtractServiceName(string stackTrace, string filePath)
    {
        // 파일명에서 "Service"로 끝나는 클래스 찾기
        if (!string.IsNullOrEmpty(filePath))
        {
            // The file path wins over the stack trace. The pattern needs one capital and then only
            // lowercase letters before "Service": "src/UserService.cs" gives "UserService", while
            // "OrderItemService.cs" gives "ItemService".
            var match = Regex.Match(filePath, @"([A-Z][a-z]+)Service\.(cs|java)");
            if (match.Success)
                return match.Groups[1].Value + "Service";
        }

        // Stack Trace에서 Service 클래스 찾기
        if (!string.IsNullOrEmpty(stackTrace))
        {
            // Matches a frame such as "at App.Core.PaymentService.Pay", which captures
            // "PaymentService". The class name must be followed by a dot.
            var match = Regex.Match(stackTrace, @"at\s+[\w\.]*\.([A-Z][a-z]+Service)\.");
            if (match.Success)
                return match.Groups[1].Value;
        }

        return "Unknown";
    }

    public string GetDomainContext(string serviceName)
    {
        foreach (var (key, value) in _domainContextMap)
        {
            // Uses a case-insensitive substring match, so "CustomerService" hits "Customer". The
            // first key found during enumeration decides the label.
            if (serviceName.Contains(key, StringComparison.OrdinalIgnoreCase))
                return value;
        }
        return "일반 비즈니스 로직";
    }
}
