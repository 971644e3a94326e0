using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Backend.Models.ExceptionAnalyzerDTO
{
    /// <summary>
    /// 예외 분석 요청 모델
    /// </summary>
    public class ExceptionAnalysisRequest
    {
        /// <summary>
        /// 예외 메시지
        /// </summary>
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// 예외 스택 트레이스
        /// </summary>
        public string StackTrace { get; set; }
        
        /// <summary>
        /// 예외 유형
        /// </summary>
        public string ExceptionType { get; set; } = string.Empty;
        
        /// <summary>
        /// 서비스 또는 컴포넌트 이름
        /// </summary>
        public string ServiceName { get; set; }
        
        /// <summary>
        /// 관련된 소스 파일 경로
        /// </summary>
        public string FilePath { get; set; }
        
        /// <summary>
        /// 에러가 발생한 라인 번호
        /// </summary>
        public int? LineNumber { get; set; }
        
        /// <summary>
        /// 환경 정보 (예: 개발, 테스트, 프로덕션)
        /// </summary>
        public string Environment { get; set; }
        
        /// <summary>
        /// 요청 URL (웹 API의 경우)
        /// </summary>
        public string RequestUrl { get; set; }
    }

    /// <summary>
    /// 예외 분석 결과 모델
    /// </summary>
    public class ExceptionAnalysisResult
    {
        /// <summary>
        /// 예외 요약
        /// </summary>
        public string Summary { get; set; } = string.Empty;
        
        /// <summary>
        /// 근본 원인 분석
        /// </summary>
        public string RootCause { get; set; } = string.Empty;
        
        /// <summary>
        /// 해결 방안
        /// </summary>
        public CodeFix? PrimaryFix { get; set; }
        
        /// <summary>
        /// 대체 해결 방안 (추가 제안)
        /// </summary>
        public List<CodeFix> AlternativeFixes { get; set; } = new List<CodeFix>();
        
        /// <summary>
        /// 예방 방법
        /// </summary>
        public List<string> PreventionTips { get; set; } = new List<string>();
        
        /// <summary>
        /// 유사 사례
        /// </summary>
        public List<SimilarCase> SimilarCases { get; set; } = new List<SimilarCase>();
        
        /// <summary>
        /// 동일 호출 스택 상의 연관된 ISSUE
        /// </summary>
        public List<RelatedIssue> RelatedIssues { get; set; } = new List<RelatedIssue>();
        
        /// <summary>
        /// 서비스별 특화된 가이드라인
        /// </summary>
        public List<string> ServiceSpecificRecommendations { get; set; } = new List<string>();
    }
    
    /// <summary>
    /// 관련 이슈 모델
    /// </summary>
    public class RelatedIssue
    {
        /// <summary>
        /// 호출 스택 상의 메서드/함수명
        /// </summary>
        public string MethodName { get; set; }
        
        /// <summary>
        /// 관련 소스 코드 경로
        /// </summary>
        public string FilePath { get; set; } = string.Empty;
        
        /// <summary>
        /// 해당 연관성이 문제에 미치는 영항에 대한 설명 및 개선 사항 쇼저제안            
        /// </summary>
        public string Suggestion { get; set; } = string.Empty;
    }

    /// <summary>
    /// 예외 가이드 정보 모델
    /// </summary>
    public class ExceptionGuide
    {
        /// <summary>
        /// 가이드 ID
        /// </summary>
        public string Id { get; set; } = string.Empty;
        
        /// <summary>
        /// 예외 메시지
        /// </summary>
        public string ExceptionMessage { get; set; }
        
        /// <summary>
        /// 예외 유형
        /// </summary>
        public string ExceptionType { get; set; } = string.Empty;
        
        /// <summary>
        /// 근본 원인 분석
        /// </summary>
        public string RootCause { get; set; } = string.Empty;
        
        /// <summary>
        /// 서비스/컴포넌트 이름
        /// </summary>
        public string ServiceName { get; set; }
        
        /// <summary>
        /// 스택 트레이스
        /// </summary>
        public string StackTrace { get; set; }
        
        /// <summary>
        /// 해결 방안
        /// </summary>
        public string Solution { get; set; } = string.Empty;
        
        /// <summary>
        /// 예방 팁
        /// </summary>
        public List<string> PreventionTips { get; set; }
        
        /// <summary>
        /// 소스 코드 (개선된 코드)
        /// </summary>
        public string SourceCode { get; set; }
        
        /// <summary>
        /// 개선된 코드 파일명
        /// </summary>
        public string FileName { get; set; }
        
        /// <summary>
        /// 에러가 발생한 라인 번호
        /// </summary>
        public int? LineNumber { get; set; }
        
        /// <summary>
        /// 생성 시간
        /// </summary>
        public DateTime CreatedAt { get; set; }
        
        /// <summary>
        /// 업데이트 시간
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        
        /// <summary>
        /// 조회 횟수
        /// </summary>
        public int ViewCount { get; set; }
        
        /// <summary>
        /// 유용한 정보로 평가된 횟수
        /// </summary>
        public int HelpfulCount { get; set; }
        
        /// <summary>
        /// 예외 분석 결과
        /// </summary>
        public ExceptionAnalysisResult ExceptionAnalysisResult { get; set; }
    }

    /// <summary>
    /// GitHub 파일 응답 모델
    /// </summary>
    public class GitHubFileResponse
    {
        /// <summary>
        /// 파일 내용 (Base64 인코딩)
        /// </summary>
        public string Content { get; set; }
        
        /// <summary>
        /// 파일 인코딩 방식 (일반적으로 base64)
        /// </summary>
        public string Encoding { get; set; }
    }
    
    /// <summary>
    /// GitHub 검색 응답 모델
    /// </summary>
    public class GitHubSearchResponse
    {
        /// <summary>
        /// 총 검색 결과 수
        /// </summary>
        public int TotalCount { get; set; }
        
        /// <summary>
        /// 검색 결과 항목 목록
        /// </summary>
        public List<GitHubSearchItem> Items { get; set; }
    }

    /// <summary>
    /// Git 저장소 모델
    /// </summary>
    public class GitHubRepository
    {
        /// <summary>
        /// 저장소 전체 이름 (owner/repo 형식)
        /// </summary>
        public string FullName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Git 검색 결과 모델
    /// </summary>
    public class GitSearchResult
    {
        /// <summary>
        /// 검색 결과 항목 목록
        /// </summary>
        public List<GitSearchItem> Items { get; set; } = new List<GitSearchItem>();
    }

    /// <summary>
    /// Git 검색 결과 항목 모델
    /// </summary>
    public class GitSearchItem
    {
        /// <summary>
        /// 파일 경로
        /// </summary>
        public string Path { get; set; } = string.Empty;
        
        /// <summary>
        /// 저장소 정보
        /// </summary>
        public string Repository { get; set; } = string.Empty;
    }

    /// <summary>
    /// 검색 조건 모델
    /// </summary>
    public class SearchCriteria
    {
        /// <summary>
        /// 예외 유형 필터
        /// </summary>
        public string ExceptionType { get; set; }
        
        /// <summary>
        /// 서비스명 필터
        /// </summary>
        public string ServiceName { get; set; }
        
        /// <summary>
        /// 검색 키워드
        /// </summary>
        public string SearchKeyword { get; set; }
        
        /// <summary>
        /// 정렬 필드
        /// </summary>
        public string OrderBy { get; set; } = "created_at";
    }

    /// <summary>
    /// 스택 트레이스 정보 모델
    /// </summary>
    public class StackTraceInfo
    {
        /// <summary>
        /// 예외 발생 원점 정보
        /// </summary>
        public StackFrame ExceptionOrigin { get; set; }
        
        /// <summary>
        /// 주요 호출 경로 (최대 3개)
        /// </summary>
        public List<StackFrame> KeyCallPath { get; set; } = new List<StackFrame>();
        
        /// <summary>
        /// 최적화된 스택 트레이스 문자열
        /// </summary>
        public string OptimizedTrace { get; set; } = string.Empty;
    }

    /// <summary>
    /// 예외 통계 정보 모델
    /// </summary>
    public class ExceptionStatistics
    {
        /// <summary>
        /// 전체 예외 수
        /// </summary>
        public int TotalExceptions { get; set; }
        
        /// <summary>
        /// 고유한 예외 유형 수
        /// </summary>
        public int UniqueExceptionTypes { get; set; }
        
        /// <summary>
        /// 고유한 서비스 수
        /// </summary>
        public int UniqueServices { get; set; }
        
        /// <summary>
        /// 가장 자주 발생하는 예외 유형별 수
        /// </summary>
        public List<ExceptionTypeCount> TopExceptions { get; set; } = new List<ExceptionTypeCount>();
        
        /// <summary>
        /// 가장 자주 발생하는 서비스별 예외 수
        /// </summary>
        public List<ServiceExceptionCount> TopServices { get; set; } = new List<ServiceExceptionCount>();
    }

    /// <summary>
    /// 예외 유형별 수 모델
    /// </summary>
    public class ExceptionTypeCount
    {
        /// <summary>
        /// 예외 유형
        /// </summary>
        public string ExceptionType { get; set; } = string.Empty;
        
        /// <summary>
        /// 발생 횟수
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// 서비스별 예외 수 모델
    /// </summary>
    public class ServiceExceptionCount
    {
        /// <summary>
        /// 서비스 이름
        /// </summary>
        public string ServiceName { get; set; } = string.Empty;
        
        /// <summary>
        /// 발생 횟수
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// 코드 수정 제안 모델
    /// </summary>
    public class CodeFix
    {
        public string FilePath { get; set; }
        public string OriginalCode { get; set; } = string.Empty;
        public string FixedCode { get; set; } = string.Empty;
        public string Explanation { get; set; } = string.Empty;
        public Priority Priority { get; set; }
        /// <summary>
        /// Line diff of OriginalCode against FixedCode.
        /// </summary>
        public string DiffView { get; set; } = string.Empty;
    }

    /// <summary>
    /// 유사 사례 모델 (no field is filled by the analyzer yet)
    /// </summary>
    public class SimilarCase
    {
    }

    /// <summary>
    /// 스택 프레임 모델. FilePath is null and LineNumber 0 when the trace line names no file.
    /// </summary>
    public class StackFrame
    {
        public string ClassName { get; set; } = string.Empty;
        public string MethodName { get; set; } = string.Empty;
        public string? FilePath { get; set; }
        public int LineNumber { get; set; }
        /// <summary>
        /// "csharp" or "java", after the trace syntax that matched.
        /// </summary>
        public string Language { get; set; } = string.Empty;
        public bool IsUserCode { get; set; }
    }

    /// <summary>
    /// GitHub 코드 검색 결과 항목 (search/code API item)
    /// </summary>
    public class GitHubSearchItem
    {
        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;

        [JsonPropertyName("repository")]
        public GitHubRepository Repository { get; set; } = new GitHubRepository();

        [JsonPropertyName("html_url")]
        public string HtmlUrl { get; set; } = string.Empty;

        [JsonPropertyName("score")]
        public double Score { get; set; }
    }

    /// <summary>
    /// 코드 검색 결과 모델. Content is the file text cut to a short preview.
    /// </summary>
    public class SearchResult
    {
        public string FilePath { get; set; } = string.Empty;
        public string Repository { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public double Score { get; set; }
        public string Content { get; set; } = string.Empty;
    }

    /// <summary>
    /// 코드 블록 모델. StartLine and EndLine are 1-based; TargetLine is the line asked for.
    /// </summary>
    public class CodeBlock
    {
        public string FilePath { get; set; } = string.Empty;
        public int StartLine { get; set; }
        public int EndLine { get; set; }
        public int TargetLine { get; set; }
        public string Code { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public string MethodName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Git 파일 내용 응답 모델 (contents API); Content is Base64 encoded.
    /// </summary>
    public class GitFileContent
    {
        public string Content { get; set; } = string.Empty;
    }
}
