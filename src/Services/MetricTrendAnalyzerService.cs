/*
 * Builds an AI-written trend report from server metric CSV files and serves stored reports back.
 * AnalyzeMetricTrendAsync reads the CSV folder under the web root and has MetricSummarizer and
 * SummaryJsonBuilder turn it into per-project summaries. LlmPayloadFactory serializes those
 * summaries, and the JSON goes into a prompt for whichever one of the Ollama, Gemini or OpenAI
 * services the configuration marks active. The raw model reply is saved through the repository
 * with the summary JSON under the current date, then deserialized into a MetricTrendResponse and
 * returned. The remaining methods pass deletion, listing, lookup and counting straight to the same
 * repository.
 */
using Backend.Repositories;
using Backend.Helpers.Integration;
using Backend.Helpers.Filters;
using Backend.Helpers.MetricTrend;
using Newtonsoft.Json;
using Backend.Models.MetricTrendDTO;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.SemanticKernel;
using ProjectList = Backend.Models.SystemDTO.ProjectList;

namespace Backend.Services
{
    /// <summary>
    /// Every field is readonly and set once in the constructor, so the service keeps no state
    /// between calls, and each analysis starts from the folder contents as they are at that moment.
    /// </summary>
    public class MetricTrendAnalyzerService: IMetricTrendAnalyzerService
    {
        private readonly ILogger<MetricTrendAnalyzerService> _logger;
        /// <summary>
        /// The repository both receives each new analysis from AnalyzeMetricTrendAsync and answers
        /// every read and delete method at the end of the class.
        /// </summary>
        private readonly IMetricTrendAnalyzerRepository _metricTrendAnalyzerRepository;
        /// <summary>
        /// Provider activation flags, each read once from configuration. AnalyzeMetricTrendAsync
        /// reaches a model only when exactly one of the three holds "Y" and the other two hold "N".
        /// </summary>
        private readonly string _ollamaActive;
        private readonly string _geminiActive;
        private readonly string _openAiActive;
        /// <summary>
        /// Provider clients. During one analysis only the client whose flag selects a branch is
        /// called; the other two are left untouched for that request.
        /// </summary>
        private readonly IOpenAIService _openAIService;
        private readonly IGeminiService _geminiService;
        private readonly IOllamaService _ollamaService;
        /// <summary>
        /// Supplies WebRootPath, the base of the folder that holds the CSV metric files.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IMemoryCache _memoryCache;

        /// <summary>
        /// Copies the injected services into fields and resolves the three provider flags. A key
        /// missing from configuration counts as "N", so a configuration without any of these keys
        /// activates no provider, and every analysis then returns null.
        /// </summary>
        public MetricTrendAnalyzerService(
            IMetricTrendAnalyzerRepository metricTrendAnalyzerRepository,
            ILogger<MetricTrendAnalyzerService> logger, 
            IHttpContextAccessor httpContextAccessor,
            IWebHostEnvironment webHostEnvironment,
            IConfiguration configuration,
            IHttpClientFactory httpClientFactory,
            IOpenAIService openAIService,
            IGeminiService geminiService,
            IOllamaService ollamaService,
            Kernel kernel,
            IMemoryCache memoryCache)
        {
            _metricTrendAnalyzerRepository = metricTrendAnalyzerRepository;
            _logger = logger;
            _webHostEnvironment = webHostEnvironment;
            // The flags are later compared by exact, case-sensitive string equality, so a
            // configured "y" or "Yes" is not treated as active. Because the value is copied into a
            // field here, a configuration change made after construction is not seen by this
            // instance.
            _openAiActive = configuration["OpenAI:Active"] ?? "N";
            _ollamaActive = configuration["Ollama:Active"] ?? "N";
            _geminiActive = configuration["Gemini:Active"] ?? "N";
            _openAIService = openAIService;
            _geminiService = geminiService;
            _ollamaService = ollamaService;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Runs one full analysis per call: folder and file checks, summarizing, one model request,
        /// one repository insert, then deserialization. It returns null when the flags select no
        /// provider, for example Ollama "Y" together with Gemini "Y", because none of the three
        /// branches matches. Any exception along the way is logged and rethrown rather than turned
        /// into null.
        /// </summary>
        public async Task<MetricTrendResponse> AnalyzeMetricTrendAsync()
        {
            ProjectList? projectInfoList;

            _ = _memoryCache.TryGetValue("WhatapProjectInfoList", out projectInfoList);
            
            try
            {
                // The path is fixed at download/attachment/metric-trend under WebRootPath. The
                // same path is passed to the summary builder below, so the check here and the
                // builder look at one folder.
                string folderPath = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "metric-trend");

                // A missing folder is created and the call still fails with
                // DirectoryNotFoundException. On the first call after the folder disappears this
                // throw happens; a later call gets past this check and stops at the file check
                // below until CSV files are placed in the folder.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    throw new DirectoryNotFoundException($"{folderPath} 디렉토리가 없습니다.");
                }

                // Only the top level of the folder is searched. This array serves only the
                // emptiness check; the builder reads the folder itself by path.
                string[] files = Directory.GetFiles(folderPath, "*.csv");

                // With no CSV file the call stops here with FileNotFoundException, before any
                // model is contacted and before anything is stored.
                if (files.Length == 0)
                    throw new FileNotFoundException("메트릭 파일이 없습니다.");

                var summarizer = new MetricSummarizer();                 // 요약기
                var builder = new SummaryJsonBuilder(summarizer);        // 프로젝트별 요약 생성

                // The builder reads the folder by path and returns ProjectMetricSummary items.
                // Every provider branch receives these in the same serialized form.
                List<ProjectMetricSummary> projectSummaries = builder.BuildProjectSummaries(folderPath);

                // LLM에 전달할 JSON 객체
                var payload = LlmPayloadFactory.ToLlmPayload(projectSummaries);

                // summaryJson has two uses: it goes into the prompt, and it is stored next to the
                // model reply. A saved record therefore keeps the exact input that the model was
                // given.
                string summaryJson = LlmPayloadFactory.ToJsonString(payload);

                // Provider selection: each branch requires its own flag to be "Y" and the other
                // two to be "N". The branches differ only in prompt text and in the service they
                // call. Building the date code, saving, deserializing and returning are identical
                // in all three.
                if (_ollamaActive == "Y" && _geminiActive == "N" && _openAiActive == "N")
                {
                    // Interpolated verbatim Korean prompt with summaryJson placed in the middle,
                    // between the description of the input and the task. It asks for
                    // project_analysis, metric_summary and overall_summary. It covers only CPU,
                    // DISK, NETWORK-IN and NETWORK-OUT and limits trend to one of three fixed
                    // Korean words for rising, falling and stable. It also asks for network
                    // figures converted from bytes/sec to Mbytes/sec and demands JSON-only output,
                    // since the reply is deserialized as-is.
                    string prompt = $@"
                        당신은 인프라 성능 분석가입니다.

                        입력: 여러 프로젝트에 대한 JSON 데이터입니다.
                        각 프로젝트는 CPU, DISK, NETWORK-IN, NETWORK-OUT메트릭을 포함하며,
                        각 메트릭에는 mean, max, min, missing_rate, weekly_averages, anomaly_timestamps, sampled_series 값이 포함됩니다.

                        anomaly_timestamps는 EWMA(지수 가중 이동 평균) + Change Point Detection(CUSUM) 기반 알고리즘으로 감지된 시점입니다.
                        따라서 anomaly 설명 시 아래 내용을 반영하십시오:

                        - 단발성 스파이크가 아니라, 최근 패턴 대비 평균에서 유의미하게 벗어난 시점임
                        - EWMA는 노이즈를 제거하고 추세 기반으로 이상을 평가함
                        - CUSUM은 평균 자체가 변하는 구조적 변화(변화점)를 감지함
                        - anomaly_timestamps는 이 두 알고리즘의 조합으로 도출된 중요한 이벤트임

                        {summaryJson}

                        작업:
                        입력된 JSON을 기반으로 각 프로젝트에 대한 분석 결과 JSON을 생성하십시오.
                        각 프로젝트는 다음 구조를 따라야 합니다.

                        출력 JSON 구조 규칙:

                        1. project_analysis: 프로젝트별 분석 결과 배열
                            - project_name
                            - metrics:
                                CPU, DISK, NETWORK-IN, NETWORK-OUT 각각 포함
                                    - overview:
                                        mean, max, min, missing_rate, weekly_averages, sampled_series 포함
                                    - anomalies:
                                        anomalies 항목에는 각 anomaly timestamp에 대해 간단한 설명을 한국어로 작성
                                    - trend:
                                        weekly_averages와 sampled_series의 변화 패턴을 바탕으로
                                        반드시 다음 중 하나로만 선택하여 출력:
                                        ""상승""
                                        ""하락""
                                        ""안정""

                        2. metric_summary:
                            - general_pattern: 주요 패턴 총평
                            - risk_factors: 위험 가능성 목록
                            - recommendations: 권장 조치 목록

                        3. overall_summary:
                            - common_trends: 여러 프로젝트에 공통적으로 나타나는 경향을 한줄로 정리
                            - global_recommendations: 전체 시스템에 대한 권장 조치을 한줄로 정리

                        규칙:
                        - CPU 메트릭은 CPU USAGE, DISK 메트릭은 DISK SPACE USAGE, NETWORK-IN메트릭은 NETWORK Traffic In, NETWORK-OUT메트릭은 NETWORK Traffic Out를 의미합니다. 
                        - weekly_averages와 sampled_series는 결과 JSON에 반드시 그대로 포함해야 합니다.
                        - trend는 반드시 ""상승"", ""하락"", ""안정"" 중 하나의 단어만 사용합니다.
                        - 모든 설명은 한국어로 작성합니다.
                        - 출력에는 유효한 JSON만 포함하며, JSON 밖의 텍스트(설명, 문장, 코드블록 등)는 포함하지 않습니다.
                        - NETWORK overview상의 수치는 bytes/sec 로써 Mbytes/sec로 환산해서 제공해야 합니다. 
                        - common_trends와 global_recommendations는 반드시 ""단일 문자열(string)""로만 출력해야 합니다. 절대로 배열(list), 객체(object), 여러 줄 문자열을 사용하지 않습니다.
                        ";

                    // The reply text is used exactly as returned, with no trimming or stripping.
                    // Text in front of the JSON, such as a code fence, makes the deserialization
                    // below throw.
                    var clear = await _ollamaService.AnalyzeAsync(prompt);

                    // The record code is the local date in yyyy-MM-dd form, so every run on the
                    // same local day passes the same code. How a repeated code is treated is
                    // decided by the repository.
                    string code = DateTime.Now.ToString("yyyy-MM-dd");

                    // The reply is stored before it is parsed. A reply that later fails to parse
                    // is therefore still saved along with its input summary, and the parse
                    // exception then reaches the catch block.
                    await _metricTrendAnalyzerRepository.AddAsync(code, summaryJson, clear);

                    // Json.NET parses the reply into MetricTrendResponse. Malformed JSON throws
                    // here and goes to the catch block, which logs the error and rethrows it.
                    var metricTrend = JsonConvert.DeserializeObject<MetricTrendResponse>(clear);

                    return metricTrend;
                }
                else if (_ollamaActive == "N" && _geminiActive == "Y" && _openAiActive == "N")
                {         
                    // Verbatim, non-interpolated prompt, so the braces of the schema are literal
                    // text. summaryJson is appended after the text with a line break instead of
                    // being embedded. Unlike the Ollama prompt, it adds a HEAP metric with rules
                    // for reading JVM garbage-collection patterns, writes out a fixed schema, and
                    // lets trend carry a short explanation after the keyword.
                    string prompt = @"
                                    당신은 인프라 성능 분석 전문가이다.
                                    입력으로 제공된 CPU, HEAP, DISK, NETWORK 메트릭 요약(JSON)을 분석하여
                                    정해진 JSON 스키마와 데이터 타입을 절대적으로 준수하며 출력해야 한다.

                                    Gemini는 아래 모든 규칙을 반드시 지켜야 한다.

                                    ====================================================================================================
                                    🔒 JSON 스키마 (필드 추가/삭제/변경 금지)
                                    ====================================================================================================
                                    {
                                        """"project_analysis"""": [
                                        {
                                            """"project_name"""": """"string"""",
                                            """"metrics"""": {
                                            """"CPU"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            },
                                            """"HEAP"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            },
                                            """"DISK"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            },
                                            """"NETWORK-IN"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            },
                                            """"NETWORK-OUT"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            }
                                            },
                                            """"metric_summary"""": {
                                            """"general_pattern"""": """"string"""",
                                            """"risk_factors"""": [""""string""""],
                                            """"recommendations"""": [""""string""""]
                                            }
                                        }
                                        ],
                                        """"overall_summary"""": {
                                        """"common_trends"""": """"string"""",
                                        """"global_recommendations"""": """"string""""
                                        }
                                    }

                                    ====================================================================================================
                                    🔒 Gemini 타입·형식 강제 규칙
                                    ====================================================================================================
                                    - overview는 mean / max / min / missing_rate / weekly_averages / sampled_series 를 반드시 포함
                                    - anomalies는 string 배열 ONLY (중첩 배열, 객체, null 불가)
                                    - trend는 """"상승"""", """"하락"""", """"안정"""" 중 하나 (설명 추가 가능)
                                    - common_trends, global_recommendations는 반드시 단일 문자열
                                    - JSON ONLY 출력 (설명·텍스트·주석 금지)

                                    ====================================================================================================
                                    📌 anomaly 설명 규칙 (EWMA 기반)
                                    ====================================================================================================
                                    각 anomaly_timestamps 요소는 한 문장으로 표현:
                                    예: """"2025-11-18 05:00 - EWMA 기준 이상 감지""""

                                    ====================================================================================================
                                    📌 JVM HEAP 설명 규칙 (단순/정확 버전)
                                    ====================================================================================================
                                    - weekly_averages 상승 → 메모리 릭 가능성
                                    - GC 이후 바닥선 지속 상승 → Old Gen 축적
                                    - 급락 반복 → Full GC 가능성
                                    - 톱니형 유지 → GC 정상

                                    trend 예:
                                    - """"상승 - 바닥선 상승 → 릭 의심""""
                                    - """"안정 - 규칙적 GC 패턴""""

                                    ====================================================================================================
                                    📌 metric_summary 작성 규칙
                                    ====================================================================================================
                                    - general_pattern: 1개의 문자열
                                    - risk_factors: 문자열 배열
                                    - recommendations: 문자열 배열

                                    반드시 유효한 JSON만 출력.
                                    "";" + Environment.NewLine + summaryJson;

                    // Only this branch calls the Gemini service. The reply then follows the same
                    // store-then-parse order as the Ollama branch.
                    var clear = await _geminiService.AnalyzeAsync(prompt);

                    string code = DateTime.Now.ToString("yyyy-MM-dd");

                    // The summary JSON and the raw Gemini reply are saved before parsing, so a
                    // reply that fails to parse is kept in storage.
                    await _metricTrendAnalyzerRepository.AddAsync(code, summaryJson, clear);

                    var metricTrend = JsonConvert.DeserializeObject<MetricTrendResponse>(clear);

                    return metricTrend;
                }
                else if (_ollamaActive == "N" && _geminiActive == "N" && _openAiActive == "Y")
                {                    
                    // Built like the Gemini prompt, with the summary appended at the end. The
                    // structure rules are stricter: weekly_averages must be a three-element number
                    // array and anomalies a flat string array. HEAP trends are to be read from
                    // three consecutive weekly rises, the floor after GC, and the recovery rate.
                    string prompt = @"
                                    당신은 인프라 성능 분석가이자 데이터 과학자이다.
                                    입력으로 여러 프로젝트의 CPU, HEAP, DISK, NETWORK 메트릭 요약(JSON)을 분석하고,
                                    반드시 엄격한 JSON 스키마에 맞추어 결과를 생성한다.

                                    GPT는 아래 요구사항을 절대적으로 준수해야 한다.

                                    ====================================================================================================
                                    🔒 출력 JSON 스키마 (스키마 변경 금지)
                                    ====================================================================================================
                                    {
                                        """"project_analysis"""": [
                                        {
                                            """"project_name"""": """"string"""",
                                            """"metrics"""": {
                                            """"CPU"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            },
                                            """"HEAP"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            },
                                            """"DISK"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            },
                                            """"NETWORK-IN"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            },
                                            """"NETWORK-OUT"""": {
                                                """"overview"""": {
                                                """"mean"""": number,
                                                """"max"""": number,
                                                """"min"""": number,
                                                """"missing_rate"""": """"string"""",
                                                """"weekly_averages"""": [number, number, number],
                                                """"sampled_series"""": [number]
                                                },
                                                """"anomalies"""": [""""string""""],
                                                """"trend"""": """"string""""
                                            }
                                            },
                                            """"metric_summary"""": {
                                            """"general_pattern"""": """"string"""",
                                            """"risk_factors"""": [""""string""""],
                                            """"recommendations"""": [""""string""""]
                                            }
                                        }
                                        ],
                                        """"overall_summary"""": {
                                        """"common_trends"""": """"string"""",
                                        """"global_recommendations"""": """"string""""
                                        }
                                    }

                                    ====================================================================================================
                                    🔒 타입 및 구조 강제 규칙 (GPT는 반드시 준수해야 함)
                                    ====================================================================================================
                                    - overview는 반드시 아래 6개 필드를 포함해야 한다:
                                        mean, max, min, missing_rate, weekly_averages, sampled_series
                                    - weekly_averages는 길이 3의 숫자 배열이어야 한다.
                                    - sampled_series는 숫자 배열이어야 한다.
                                    - anomalies는 반드시 string 배열 ([]string) 이어야 한다.
                                        (배열 안에 배열, 객체, 숫자, null 금지)
                                    - trend는 반드시 아래 중 하나: """"상승"""", """"하락"""", """"안정"""" (설명 추가 가능)
                                    - common_trends와 global_recommendations는 반드시 단일 문자열(string)
                                    - JSON 외 텍스트 출력 금지

                                    ====================================================================================================
                                    📌 anomaly 설명 규칙 (EWMA + Change Point 기반)
                                    ====================================================================================================
                                    각 anomaly_timestamps 항목을 기반으로 다음 형식으로 변환한다:
                                    """"YYYY-MM-DD HH:mm - EWMA·변화점 기준 이상 감지""""
                                    """"2025-11-18 05:00 - 최근 평균 대비 급상승(EWMA 상한선 초과)""""

                                    ====================================================================================================
                                    📌 JVM HEAP 상세 분석 규칙 (메모리 릭 / GC 패턴)
                                    ====================================================================================================
                                    - weekly_averages가 3주 연속 증가 → 메모리 릭 의심
                                    - sampled_series에서 GC 이후 바닥선 상승 → Old Gen 축적 가능성
                                    - 규칙적인 톱니형 패턴 유지 → GC 패턴 정상
                                    - 급락 반복 → Full GC 가능성
                                    - GC 이후 회수율 감소 → 릭 가능성 증가

                                    Heap trend 예시:
                                    - """"상승 - GC 이후 바닥선 상승으로 메모리 릭 강하게 의심""""
                                    - """"안정 - 규칙적 GC 톱니 패턴 유지""""

                                    Heap anomalies 예시:
                                    - """"2025-11-19 05:00 - GC 후 회수 부족(EWMA 기준 감지)""""

                                    ====================================================================================================
                                    📌 metric_summary 규칙
                                    ====================================================================================================
                                    - general_pattern: 프로젝트 전체 성능 패턴 요약
                                    - risk_factors: 위험 요소 배열(string[])
                                    - recommendations: 튜닝/확장/조치 권장 사항 배열(string[])

                                    ====================================================================================================
                                    📌 overall_summary 규칙
                                    ====================================================================================================
                                    - common_trends: 전체 시스템 전반 흐름
                                    - global_recommendations: 전체 시스템 운영 개선 방향

                                    반드시 유효한 JSON ONLY 출력.
                                    "";" + Environment.NewLine + summaryJson;

                    // Only this branch calls the OpenAI service. The steps after the call mirror
                    // the other two branches.
                    var clear = await _openAIService.AnalyzeAsync(prompt);

                    string code = DateTime.Now.ToString("yyyy-MM-dd");

                    // As in the other branches, the reply is stored under the date code before
                    // parsing, so it is persisted even when parsing fails.
                    await _metricTrendAnalyzerRepository.AddAsync(code, summaryJson, clear);

                    var metricTrend = JsonConvert.DeserializeObject<MetricTrendResponse>(clear);

                    return metricTrend;
                }
            }
            catch (Exception e)
            {
                // Logs only the inner exception's message when an inner exception exists, and
                // otherwise the message plus the stack trace. For example, the
                // FileNotFoundException from the empty-folder check has no inner exception, so its
                // message and stack trace are logged.
                _logger.LogError($"AnalyzeMetricTrendAsync Error : {e.InnerException?.Message ?? $"{e.Message}\r\n{e.StackTrace}"}");

                // A bare throw rethrows the original exception with its stack trace. Callers see
                // the same type, such as FileNotFoundException or a Json.NET parse error, and
                // never receive null for a failure.
                throw;
            }

            // Reached only when no flag combination matched, meaning zero or more than one
            // provider is active. Callers must expect null here even though the declared return
            // type is not nullable.
            return null;
        }

        /// <summary>
        /// Deletion goes straight to the repository; its boolean result is returned unchanged, with
        /// no check or caching here.
        /// </summary>
        public async Task<bool> DeleteAsync(string id)
        {
            return await _metricTrendAnalyzerRepository.DeleteAsync(id);
        }

        /// <summary>
        /// The pagination filter is forwarded unchanged; this method applies no paging or ordering
        /// of its own.
        /// </summary>
        public async Task<List<MetricTrendList>> GetAllAsync(PaginationFilter filter)
        {
            return await _metricTrendAnalyzerRepository.GetAllAsync(filter);
        }

        /// <summary>
        /// Returns the stored response for the id exactly as the repository gives it, including
        /// null.
        /// </summary>
        public async Task<MetricTrendResponse?> GetByIdAsync(string id)
        {
            return await _metricTrendAnalyzerRepository.GetByIdAsync(id);
        }

        /// <summary>
        /// Takes no filter, so the count does not reflect the PaginationFilter passed to
        /// GetAllAsync.
        /// </summary>
        public async Task<int> GetCountAsync()
        {
            return await _metricTrendAnalyzerRepository.GetCountAsync();
        }
    }
}
