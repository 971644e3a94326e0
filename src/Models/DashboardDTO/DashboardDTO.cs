using System;
using System.Text.Json.Serialization;

namespace Backend.Models.DashboardDTO
{
    /// <summary>
    /// 요청ID별 건수 DTO
    /// </summary>
    public class ApplicationRatio
    {
        /// <summary>
        /// 요청ID
        /// </summary>
        public string SvcId { get; set; }
        /// <summary>
        /// 건수
        /// </summary>
        public int Cnt { get; set; }
    }

    /// <summary>
    /// 부적합 대시보드 DTO
    /// </summary>
    public class DefectDashboard
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 업무유형
        /// </summary>
        public string BizType { get; set; }
        /// <summary>
        /// 부적합 건수
        /// </summary>
        public string Count { get; set; }
        /// <summary>
        /// 상태 합계
        /// </summary>
        public string StatusSum { get; set; }
        /// <summary>
        /// 신규
        /// </summary>
        public string New { get; set; }
        /// <summary>
        /// 재검토
        /// </summary>
        public string Open { get; set; }
        /// <summary>
        /// 안내중
        /// </summary>
        public string UnderGuide { get; set; }
        /// <summary>
        /// 처리중
        /// </summary>
        public string InProgress { get; set; }
        /// <summary>
        /// 수정
        /// </summary>
        public string Fixed { get; set; }
        /// <summary>
        /// 수정율
        /// </summary>
        public string FixedRate { get; set; }
        /// <summary>
        /// 개선미흡
        /// </summary>
        public string ReOpen { get; set; }
        /// <summary>
        /// 종료 건수
        /// </summary>
        public string Closed { get; set; }
        /// <summary>
        /// 종료 건수(튜닝대상 아닌경우)
        /// </summary>
        public string Closed1 { get; set; }
        /// <summary>
        /// 종료 합계
        /// </summary>
        public string ClosedSum { get; set; }
        /// <summary>
        /// 종료율
        /// </summary>
        public string ClosedRate { get; set; }
        /// <summary>
        /// 부적합수 합계
        /// </summary>
        public string DefectSum { get; set; }
        /// <summary>
        /// APP 합계
        /// </summary>
        public string App { get; set; }
        /// <summary>
        /// SQL 합계
        /// </summary>
        public string Sql { get; set; }
        /// <summary>
        /// APP + SQL 합계
        /// </summary>
        public string AppSql { get; set; }
        /// <summary>
        /// TMF 합계
        /// </summary>
        public string Tmf { get; set; }
        /// <summary>
        /// Interface 합계
        /// </summary>
        public string Interface { get; set; }
    }

    /// <summary>
    /// 부적합 To-Do-List DTO
    /// </summary>
    public class DefectToDoList
    {
        /// <summary>
        /// Unlike the other fields, this id is not documented and keeps an underscore in its name.
        /// </summary>
        public string Tuning_Id { get; set; }
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 테스트케이스 아이디
        /// </summary>
        public string TestCase { get; set; }
        /// <summary>
        /// 요청ID(Hostname)
        /// </summary>
        public string SvcId { get; set; }
        /// <summary>
        /// 부적합 유형
        /// </summary>
        public string DefType { get; set; }
        /// <summary>
        /// 테스트 유형
        /// </summary>
        public string TestType { get; set; }
        /// <summary>
        /// 검토자
        /// </summary>
        public string Reviewer { get; set; }
        /// <summary>
        /// 등록일자
        /// </summary>
        public string ReviewDate { get; set; }
        /// <summary>
        /// 튜너
        /// </summary>
        public string Tuner { get; set; }
        /// <summary>
        /// 완료일자 등록 상태
        /// </summary>
        public string SubmitType { get; set; }
        /// <summary>
        /// 담당자
        /// </summary>
        public string Responsible { get; set; }
        /// <summary>
        /// 완료일자 갱신 상태
        /// </summary>
        public string UpdateType { get; set; }
        /// <summary>
        /// 상태
        /// </summary>
        public string Status { get; set; }
    }

    /// <summary>
    /// 상세 부하테스트 DashBoad Summary
    /// </summary>
    public class DetailedDashBoardSummary
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 테스트 시나리오
        /// </summary>
        public string TestScenario { get; set; }
        /// <summary>
        /// 테스트 케이스
        /// </summary>
        public string TestCase { get; set; }
        /// <summary>
        /// 테스트 항목
        /// </summary>
        public string TestItem { get; set; }
        /// <summary>
        /// 전체 TPS (목표)
        /// </summary>
        public string TotalTargetTps { get; set; }
        /// <summary>
        /// 전체 TPS (실제)
        /// </summary>
        public string TotalActualTps { get; set; }
        /// <summary>
        /// TPS 목표 달성 비율
        /// </summary>
        public string TpsRate { get; set; }
        /// <summary>
        /// RT 평균 (목표)
        /// </summary>
        public string AverageTargetRt { get; set; }
        /// <summary>
        /// RT 평균 (실제)
        /// </summary>
        public string AverageActualRt { get; set; }
        /// <summary>
        /// RT 평균 (실제) 90pct 값
        /// </summary>
        public string AverageActual90Pct { get; set; }
        /// <summary>
        /// RT 목표 달성 비율
        /// </summary>
        public string RtRate { get; set; }
        /// <summary>
        /// 총 항목 수
        /// </summary>
        public string Executed { get; set; }
        /// <summary>
        /// Pass
        /// </summary>
        public string Passed { get; set; }
        /// <summary>
        /// Fail
        /// </summary>
        public string Failed { get; set; }
        /// <summary>
        /// 수행률
        /// </summary>
        public string ExecutionRate { get; set; }
    }

    /// <summary>
    /// 운영 적정성 테스트 DashBoad Summary
    /// </summary>
    public class OperationalReadinessTestDashBoardSummary
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 서버
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public string Total { get; set; }

        /// <summary>
        /// 시나리오 Total
        /// </summary>
        public string Scenario_SubTotal { get; set; }

        /// <summary>
        /// 시나리오 NoRun
        /// </summary>
        public string Scenario_NoRun { get; set; }

        /// <summary>
        /// 시나리오 NotCompleted
        /// </summary>
        public string Scenario_NotCompleted { get; set; }
        
        /// <summary>
        /// 시나리오 Pass
        /// </summary>
        public string Scenario_Pass { get; set; }
        
        /// <summary>
        /// 시나리오 통과율
        /// </summary>
        public string Scenario_PassRate { get; set; }

        /// <summary>
        /// 시나리오 Fail
        /// </summary>
        public string Scenario_Fail { get; set; }

        /// <summary>
        /// 시나리오 수행갯수
        /// </summary>
        public string Scenario_Executed { get; set; }

        /// <summary>
        /// 시나리오 수행률
        /// </summary>
        public string Scenario_ExecutedRate { get; set; }

        /// <summary>
        /// 케이스 Total
        /// </summary>
        public string Case_SubTotal { get; set; }

        /// <summary>
        /// 케이스 NoRun
        /// </summary>
        public string Case_NoRun { get; set; }

        /// <summary>
        /// 케이스 Exclude
        /// </summary>
        public string Case_Exclude { get; set; }

        /// <summary>
        /// 케이스 Pass
        /// </summary>
        public string Case_Pass { get; set; }

        /// <summary>
        /// 케이스 통과율
        /// </summary>
        public string Case_PassRate { get; set; }

        /// <summary>
        /// 케이스 Fail
        /// </summary>
        public string Case_Fail { get; set; }

        /// <summary>
        /// 케이스 수행갯수
        /// </summary>
        public string Case_Executed { get; set; }

        /// <summary>
        /// 케이스 수행률
        /// </summary>
        public string Case_ExecutedRate { get; set; }
    }

    /// <summary>
    /// 운영 적정성 테스트 History Summary
    /// </summary>
    public class OperationalReadinessTestHistorySummary
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 업무 유형
        /// </summary>
        public string TestType { get; set; }

        /// <summary>
        /// 회차
        /// </summary>
        public string Cycle { get; set; }

        /// <summary>
        /// 일시
        /// </summary>
        public string ExecDate { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public string Total { get; set; }

        /// <summary>
        /// NoRun
        /// </summary>
        public string NoRun { get; set; }

        /// <summary>
        /// Exclude
        /// </summary>
        public string Exclude { get; set; }

        /// <summary>
        /// Pass
        /// </summary>
        public string Pass { get; set; }

        /// <summary>
        /// Fail
        /// </summary>
        public string Fail { get; set; }

        /// <summary>
        /// 수행 갯수
        /// </summary>
        public string Executed { get; set; }

        /// <summary>
        /// 수행률
        /// </summary>
        public string Executed_Rate { get; set; }

        /// <summary>
        /// 통과율
        /// </summary>
        public string Pass_Rate { get; set; }
    }


    /// <summary>
    /// 시나리오 기능성 테스트 DashBoad Chart
    /// </summary>
    public class ScenarioFunDashBoardChart
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public string Total { get; set; }

        /// <summary>
        /// 수행 예정
        /// </summary>
        public string NoRun { get; set; }

        /// <summary>
        /// 항목 제외
        /// </summary>
        public string Exclude { get; set; }

        /// <summary>
        /// Pass
        /// </summary>
        public string Pass { get; set; }

        /// <summary>
        /// 통과율
        /// </summary>
        public string PassRate { get; set; }

        /// <summary>
        /// Fail
        /// </summary>
        public string Fail { get; set; }

        /// <summary>
        /// 수행 갯수
        /// </summary>
        public string Executed { get; set; }

        /// <summary>
        /// 수행률
        /// </summary>
        public string ExecutedRate { get; set; }
    }

    /// <summary>
    /// 시나리오 기능성 테스트 DashBoad Summary
    /// </summary>
    public class ScenarioFunDashBoardSummary
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 업무유형
        /// </summary>
        public string BizType { get; set; }



        /// <summary>
        /// Total
        /// </summary>
        public string Total { get; set; }

        /// <summary>
        /// 시나리오 Total
        /// </summary>
        public string Scenario_SubTotal { get; set; }

        /// <summary>
        /// 시나리오 NoRun
        /// </summary>
        public string Scenario_NoRun { get; set; }

        /// <summary>
        /// 시나리오 NotCompleted
        /// </summary>
        public string Scenario_NotCompleted { get; set; }
        
        /// <summary>
        /// 시나리오 Pass
        /// </summary>
        public string Scenario_Pass { get; set; }
        
        /// <summary>
        /// 시나리오 통과율
        /// </summary>
        public string Scenario_PassRate { get; set; }

        /// <summary>
        /// 시나리오 Fail
        /// </summary>
        public string Scenario_Fail { get; set; }

        /// <summary>
        /// 시나리오 수행갯수
        /// </summary>
        public string Scenario_Executed { get; set; }

        /// <summary>
        /// 시나리오 수행률
        /// </summary>
        public string Scenario_ExecutedRate { get; set; }

        /// <summary>
        /// 케이스 Total
        /// </summary>
        public string Case_SubTotal { get; set; }

        /// <summary>
        /// 케이스 NoRun
        /// </summary>
        public string Case_NoRun { get; set; }

        /// <summary>
        /// 케이스 Exclude
        /// </summary>
        public string Case_Exclude { get; set; }

        /// <summary>
        /// 케이스 Pass
        /// </summary>
        public string Case_Pass { get; set; }

        /// <summary>
        /// 케이스 통과율
        /// </summary>
        public string Case_PassRate { get; set; }

        /// <summary>
        /// 케이스 Fail
        /// </summary>
        public string Case_Fail { get; set; }

        /// <summary>
        /// 케이스 수행갯수
        /// </summary>
        public string Case_Executed { get; set; }

        /// <summary>
        /// 케이스 수행률
        /// </summary>
        public string Case_ExecutedRate { get; set; }
    }

    /// <summary>
    /// 시나리오 기능성 테스트 DashBoad Summary By Priority
    /// </summary>
    public class ScenarioFunDashBoardSummaryByPriority
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 업무유형
        /// </summary>
        public string BizType { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public string Count { get; set; }

        /// <summary>
        /// MCP Total
        /// </summary>
        public string McpTotal { get; set; }

        /// <summary>
        /// MCP Pass
        /// </summary>
        public string McpPass { get; set; }

        /// <summary>
        /// MCP Fail
        /// </summary>
        public string McpFail { get; set; }

        /// <summary>
        /// MCP Exclude
        /// </summary>
        public string McpExclude { get; set; }

        /// <summary>
        /// MCP NoRun
        /// </summary>
        public string McpNoRun { get; set; }

        /// <summary>
        /// MCP 수행률
        /// </summary>
        public string McpRatio { get; set; }


        /// <summary>
        /// CP Total
        /// </summary>
        public string CpTotal { get; set; }

        /// <summary>
        /// CP Pass
        /// </summary>
        public string CpPass { get; set; }

        /// <summary>
        /// CP Fail
        /// </summary>
        public string CpFail { get; set; }

        /// <summary>
        /// CP Exclude
        /// </summary>
        public string CpExclude { get; set; }

        /// <summary>
        /// CP NoRun
        /// </summary>
        public string CpNoRun { get; set; }

        /// <summary>
        /// CP 수행률
        /// </summary>
        public string CpRatio { get; set; }


        /// <summary>
        /// 기타 Total
        /// </summary>
        public string EtcTotal { get; set; }

        /// <summary>
        /// 기타 Pass
        /// </summary>
        public string EtcPass { get; set; }

        /// <summary>
        /// 기타 Fail
        /// </summary>
        public string EtcFail { get; set; }

        /// <summary>
        /// 기타 Exclude
        /// </summary>
        public string EtcExclude { get; set; }

        /// <summary>
        /// 기타 NoRun
        /// </summary>
        public string EtcNoRun { get; set; }

        /// <summary>
        /// 기타 수행률
        /// </summary>
        public string EtcRatio { get; set; }
    }

    /// <summary>
    /// 시나리오 기능성 테스트 History Summary
    /// </summary>
    public class ScenarioTestHistorySummary
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 테스트 타입
        /// </summary>
        public string TestType { get; set; }

        /// <summary>
        /// 회차
        /// </summary>
        public string Cycle { get; set; }
        /// <summary>
        /// From here on the history counts are ints, while the matching operational history summary
        /// holds the same kinds of counts as strings.
        /// </summary>
        public string ExecDate { get; set; }
        /// <summary>
        /// Total has no built-in link to the status counts below, so this type does not guarantee
        /// that they add up to it.
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// 수행 예정
        /// </summary>
        public int NoRun { get; set; }

        /// <summary>
        /// 항목 제외
        /// </summary>
        public int Exclude { get; set; }

        /// <summary>
        /// Pass
        /// </summary>
        public int Pass { get; set; }

        /// <summary>
        /// Fail
        /// </summary>
        public int Fail { get; set; }

        /// <summary>
        /// 수행 갯수
        /// </summary>
        public int Executed { get; set; }

        /// <summary>
        /// 수행률
        /// </summary>
        public int Executed_Rate { get; set; }

        /// <summary>
        /// 통과율
        /// </summary>
        public int Pass_Rate { get; set; }
    }

    /// <summary>
    /// 서비스 기능성 테스트 DashBoad Summary By BizType
    /// </summary>
    public class ServiceFunDashBoardSummaryByBizType
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 업무유형
        /// </summary>
        public string BizType { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public string Count { get; set; }

        /// <summary>
        /// Pass
        /// </summary>
        public string Pass { get; set; }

        /// <summary>
        /// Fail
        /// </summary>
        public string Fail { get; set; }

        /// <summary>
        /// Exclude
        /// </summary>
        public string Exclude { get; set; }

        /// <summary>
        /// NoRun
        /// </summary>
        public string NoRun { get; set; }

        /// <summary>
        /// 통과율
        /// </summary>
        public string PassRate { get; set; }

        /// <summary>
        /// 수행 갯수
        /// </summary>
        public string Executed { get; set; }

        /// <summary>
        /// 수행률
        /// </summary>
        public string ExecutedRate { get; set; }
    }

    /// <summary>
    /// 서비스 기능성 테스트 DashBoad Summary By Priority
    /// </summary>
    public class ServiceFunDashBoardSummaryByPriority
    {
        /// <summary>
        /// 타입
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 업무유형
        /// </summary>
        public string BizType { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public string Count { get; set; }

        /// <summary>
        /// MCP Total
        /// </summary>
        public string McpTotal { get; set; }

        /// <summary>
        /// MCP Pass
        /// </summary>
        public string McpPass { get; set; }

        /// <summary>
        /// MCP Fail
        /// </summary>
        public string McpFail { get; set; }

        /// <summary>
        /// MCP Exclude
        /// </summary>
        public string McpExclude { get; set; }

        /// <summary>
        /// MCP NoRun
        /// </summary>
        public string McpNoRun { get; set; }

        /// <summary>
        /// MCP 수행률
        /// </summary>
        public string McpRatio { get; set; }


        /// <summary>
        /// CP Total
        /// </summary>
        public string CpTotal { get; set; }

        /// <summary>
        /// CP Pass
        /// </summary>
        public string CpPass { get; set; }

        /// <summary>
        /// CP Fail
        /// </summary>
        public string CpFail { get; set; }

        /// <summary>
        /// CP Exclude
        /// </summary>
        public string CpExclude { get; set; }

        /// <summary>
        /// CP NoRun
        /// </summary>
        public string CpNoRun { get; set; }

        /// <summary>
        /// CP 수행률
        /// </summary>
        public string CpRatio { get; set; }


        /// <summary>
        /// 기타 Total
        /// </summary>
        public string EtcTotal { get; set; }

        /// <summary>
        /// 기타 Pass
        /// </summary>
        public string EtcPass { get; set; }

        /// <summary>
        /// 기타 Fail
        /// </summary>
        public string EtcFail { get; set; }

        /// <summary>
        /// 기타 Exclude
        /// </summary>
        public string EtcExclude { get; set; }

        /// <summary>
        /// 기타 NoRun
        /// </summary>
        public string EtcNoRun { get; set; }

        /// <summary>
        /// 기타 수행률
        /// </summary>
        public string EtcRatio { get; set; }
    }
    
    /// <summary>
    /// 서비스 성능 테스트 DashBoad Chart
    /// </summary>
    public class ServicePerfDashboardChart
    {
        /// <summary>
        /// Both values are strings, so a chart must parse them before treating them as numbers.
        /// </summary>
        public string ResponseTime { get; set; }
        public string Count { get; set; }
    }
}
