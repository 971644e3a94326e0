using System.Text.Json;

namespace Backend.Helpers.MetricTrend
{
    /// <summary>
    /// Turns a folder of metric CSVs into one summary per project, using names parsed from each
    /// file name.
    /// </summary>
    public class SummaryJsonBuilder
    {
        private readonly MetricSummarizer _summarizer;
        public SummaryJsonBuilder(MetricSummarizer summarizer)
        {
            _summarizer = summarizer;
        }
        
        // rootFolder 안의 *.csv 파일명에서 project, 메트릭명 파악
        public List<ProjectMetricSummary> BuildProjectSummaries(string rootFolder)
        {
            // Project grouping ignores case, so files whose project parts differ only in case
            // merge into one summary.
            var projects = new Dictionary<string, ProjectMetricSummary>(StringComparer.OrdinalIgnoreCase);

            // *.csv를 모두 읽어 (project, metricName) 파악
            var csvFiles = Directory.GetFiles(rootFolder, "*.csv");
            foreach (var csvFilePath in csvFiles)
            {
                // 파일명을 파싱해서 프로젝트명, 시나리오명 추출 (예: OOO-ProjectA-Cpu -> (ooo-projectA, Cpu))
                var (projectName, metricName) = MetricFileNameParser.Parse(csvFilePath);

                // 해당 PROJECT Summary 가져오기 (없으면 생성)
                if (!projects.TryGetValue(projectName, out var psummary))
                {
                    psummary = new ProjectMetricSummary { ProjectName = projectName };
                    projects[projectName] = psummary;
                }

                // 실제 CSV 부분 통계/무결성 체크 (MetricSummarizer 사용)
                var pDataSummary = _summarizer.SummarizeCsvForAnalysis(csvFilePath);

                // project.metricName -> SummaryResult로 저장
                psummary.Metrics[metricName] = pDataSummary;
            }

            // 리스트 형태로 반환
            return projects.Values.ToList();
        }
    }
}
