/*
 * Turns test-tracking data into outputs: it e-mails an HTML status report over SMTP, renders RDLC
 * report templates into bytes, and reads the latest scenario test cycle. GenerateReportAsync finds
 * a template under the web root's Reports folder and picks a fixed set of queries by report name.
 * It binds each query's first table to a data source name the template expects, then renders in
 * the requested format. Scenario reports first replace the cycle with GetMaxCycleAsync's value, so
 * later queries see the newest cycle. Query methods open a MySqlDbConnectForQuartz per call, log
 * failures through _logger and rethrow them.
 */
using Backend.Helpers.Quartz;
using Backend.Repositories;
using Microsoft.Extensions.Hosting;
using MimeKit;
using MimeKit.Text;
using Mscc.GenerativeAI;
using System.Data;
using System.Data.Common;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using System.Threading;

namespace Backend.Services
{
    public partial class QuartzService : IQuartzService
    {
        /// <summary>
        /// A cookie container owned by this service instance, created once when the service is
        /// constructed.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();

        /// <summary>
        /// The repository that defect summary updates are passed to; it is set once in the
        /// constructor.
        /// </summary>
        private readonly IQuartzRepository _quartzRepository;
        /// <summary>
        /// Receives the repository through the constructor, so the host's dependency setup decides
        /// which implementation is used.
        /// </summary>
        public QuartzService(IQuartzRepository quartzRepository)
        {
            _quartzRepository = quartzRepository;
        }

        /// <summary>
        /// Passes the connection string to the repository and returns its result unchanged; this
        /// method adds no logic of its own.
        /// </summary>
        public async Task<bool> UpdateDefectSummaryAsync(string connectionString)
        {
            return await _quartzRepository.UpdateDefectSummaryAsync(connectionString);
        }

        /// <summary>
        /// Builds a MIME message from the arguments and sends it only when emailEnabled is exactly
        /// "Y", so "y", "N" or null skip sending without error. The message is built before that
        /// check, so an address that MailboxAddress.Parse rejects throws even when sending is off.
        /// That throw happens outside the try block and is not logged here.
        /// </summary>
        public async Task SendDailyStatusReportAsync(
        string emailEnabled,                              // 메일 전송 유무
        string emailFrom,                                 // 보내는사람 email 주소
        string emailPassword,                             // 보내는사람 email 인증용 암호
        string to,                                        // 받는 사람 회람 처리
        string subject,                                   // 메일 제목
        string html,                                      // 본문
        string attachment = null,
        CancellationToken ct = default)
        {
            // Create email message
            var email = new MimeMessage();
            // Only one sender and one recipient are added, because each parse yields a single
            // mailbox.
            email.From.Add(MailboxAddress.Parse(emailFrom));
            email.To.Add(MailboxAddress.Parse(to));
            email.Subject = subject;

            // Create the BodyBuilder and set the HTML body
            if (string.IsNullOrEmpty(attachment))
            {
                // With no attachment, the body is a single HTML text part, with no multipart
                // wrapper.
                email.Body = new TextPart(TextFormat.Html) { Text = html };
            }
            else
            {
                // With an attachment, BodyBuilder builds a multipart body holding the HTML part
                // and the attached file.
                var builder = new BodyBuilder();
                builder.HtmlBody = html;
                // The attachment string is treated as a file path and the file is read into the
                // message here, so a missing file throws before any connection is made.
                await builder.Attachments.AddAsync(attachment);
                email.Body = builder.ToMessageBody();
            }
            // Only the SMTP exchange sits inside this try; failures here are logged and then
            // rethrown, so the caller still sees them.
            try
            {
                // Use the SmtpClient to send the email
                if (emailEnabled == "Y")
                {
                    // A new client is created for each send and disposed at the end of the block,
                    // so no connection stays open between reports.
                    using (var smtp = new MailKit.Net.Smtp.SmtpClient())
                    {
                        // The timeout is in milliseconds, so each SMTP operation may take at most
                        // one second before it fails.
                        smtp.Timeout = 1000;
                        // Connects to Gmail's submission port 587 and upgrades to TLS with
                        // STARTTLS before any credentials are sent.
                        await smtp.ConnectAsync("smtp.gmail.com", 587, MailKit.Security.SecureSocketOptions.StartTls, ct);
                        // Authenticates with the sender address as the user name, so emailFrom
                        // must be the account that emailPassword belongs to.
                        await smtp.AuthenticateAsync(emailFrom, emailPassword, ct);
                        await smtp.SendAsync(email, ct);
                        // Passing true sends QUIT so the server closes the session cleanly before
                        // the client is disposed.
                        await smtp.DisconnectAsync(true, ct);
                    }
                }

            }
            catch (Exception ex)
            {
                // Because + binds tighter than ??, the stack trace is added only when there is no
                // inner exception; otherwise only the inner message is logged.
                _logger.Error("SendAdminEmailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        /// <summary>
        /// Returns the rendered report bytes for searchCriteria.Format. The template file is chosen
        /// by report name, and the branch below decides which queries feed it. A name that matches
        /// no branch adds no data sources and is rendered as loaded. Several branches change
        /// searchCriteria.Cycle, and the caller sees that change.
        /// </summary>
        public async Task<byte[]> GenerateReportAsync(string connectionString, string webRootPath, Backend.Models.ReportDTO.SearchCriteria searchCriteria)
        {
            // "테스트집합현황" reuses the "모니터링요약" template file. The branches below still test the
            // original ReportName, so that name gets the GetTestSetMonitoring* queries bound to
            // the data source names the monitoring template uses.
            var reportName = (searchCriteria.ReportName == "테스트집합현황") ? "모니터링요약" : searchCriteria.ReportName;
            // GetFullPath resolves the folder to an absolute path, so the prefix check below
            // compares two paths in the same form.
            var reportsDirectory = Path.GetFullPath(Path.Combine(webRootPath, "Reports"));
            var rdlcFilePath = Path.GetFullPath(Path.Combine(reportsDirectory, $"{reportName}.rdlc"));
            // The resolved file must lie directly under or below Reports. For example, a name of
            // "../x" resolves to the web root itself, fails this prefix test and throws
            // ArgumentException. Adding the separator also rejects a sibling folder such as
            // "ReportsOld".
            if (!rdlcFilePath.StartsWith(reportsDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new ArgumentException("Invalid report name.", nameof(searchCriteria));
            }

            // FileMode.Open requires the file to exist, so an unknown report name that passes the
            // path check throws here, before any query runs.
            using var fs = new FileStream(rdlcFilePath, FileMode.Open);

            // Registers the code-page encodings so that Encoding.GetEncoding can return legacy
            // code pages under .NET; without it the next line throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var koreanEncoding = Encoding.GetEncoding("windows-1252");
            // The LocalReport is created for this call only and collects the data sources and
            // parameters added below until Render is called.
            var report = new Microsoft.Reporting.NETCore.LocalReport();
            // The definition must be loaded before data sources and parameters are added, because
            // the template declares the data source names and the parameters that SetParameters
            // fills.
            report.LoadReportDefinition(fs); // LoadReportDefinition로 정의를 먼저 로드합니다.

            // Each branch binds the first table of each query result to the data source name the
            // matching template declares. A name that differs from the template's name leaves that
            // dataset unfilled.
            if (searchCriteria.ReportName == "서비스테스트현황")
            {
                // The DataSet is released when the block ends, but the data source keeps its own
                // reference to Tables[0], which Render reads later.
                using (var ds = await GetSvcPerfDashboardSummary(connectionString)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("svcPerfDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetSvcFunDashboardSummary(connectionString)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("svcFunDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetSvcDefectDashboardSummary(connectionString)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("svcDefectDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetSvcDefectType(connectionString)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("svcDefectType", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "서비스테스트대상목록")
            {
                using (var ds = await GetSvcTestList(connectionString, searchCriteria.Cycle)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("svcTestResultSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "서비스테스트결함목록")
            {
                using (var ds = await GetSvcTestDefectList(connectionString, searchCriteria.Cycle)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("svcTestDefectListSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "종합상황판")
            {
                // Whatever cycle the caller supplied is overwritten with the latest cycle for this
                // test type before the scenario queries run.
                searchCriteria.Cycle = await GetMaxCycleAsync(connectionString, searchCriteria.TestType);

                using (var ds = await GetScenarioFun1DashBoardSummary1(connectionString, searchCriteria.Cycle, searchCriteria.TestType, searchCriteria.Planned)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("TestStatus", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetScenarioDefectDashboardSummary1(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("DefectStatus", ds.Tables[0])); // DataSource를 추가합니다.
                }

                // The template's testName parameter is built from test type and cycle. For
                // example, TestType "A" with cycle "3" gives "A 3차".
                report.SetParameters(new[] {
                    new Microsoft.Reporting.NETCore.ReportParameter
                    (
                        "testName",searchCriteria.TestType + " "+ searchCriteria.Cycle + "차"
                    )
                });
            }
            else if (searchCriteria.ReportName == "수행팀별시나리오테스트현황")
            {
                // As in the other scenario branches, the cycle comes from GetMaxCycleAsync, so
                // every query here runs against the same latest cycle.
                searchCriteria.Cycle = await GetMaxCycleAsync(connectionString, searchCriteria.TestType);

                // The same performance, defect and defect-type queries are used here as in the
                // priority branch below. Only the first query and the extra scenarioType source
                // differ.
                using (var ds = await GetScenarioFun1DashBoardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType, searchCriteria.Planned)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioFun1DashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetScenarioPerfDashboardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioPerfDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetScenarioDefectDashboardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioDefectDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetScenarioDefectType(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioDefectType", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetScenarioType(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioType", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "우선순위별시나리오테스트현황")
            {
                // Here too the caller's cycle is replaced by the latest cycle for TestType before
                // any query runs.
                searchCriteria.Cycle = await GetMaxCycleAsync(connectionString, searchCriteria.TestType);

                using (var ds = await GetScenarioFunDashBoardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType, searchCriteria.Planned)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioFunDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetScenarioPerfDashboardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioPerfDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetScenarioDefectDashboardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioDefectDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetScenarioDefectType(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioDefectType", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "시나리오테스트대상목록")
            {
                // The list and defect-list branches also use the latest cycle, so these reports
                // cannot show an earlier cycle.
                searchCriteria.Cycle = await GetMaxCycleAsync(connectionString, searchCriteria.TestType);

                using (var ds = await GetScenarioTestList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioTestResultSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "시나리오테스트결함목록")
            {
                searchCriteria.Cycle = await GetMaxCycleAsync(connectionString, searchCriteria.TestType);

                using (var ds = await GetScenarioTestDefectList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioTestDefectListSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "시나리오테스트결함통계현황")
            {

                searchCriteria.Cycle = await GetMaxCycleAsync(connectionString, searchCriteria.TestType);

                using (var ds = await GetScenarioTestDefectHistorySummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("scenarioTestDefectHistorySummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "성능테스트현황")
            {
                // This branch uses the caller's Cycle unchanged; only the scenario branches look
                // up the latest cycle.
                using (var ds = await GetTestDashBoardSummary(connectionString, searchCriteria.Cycle)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("testDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetTestDetailsDashBoardSummary(connectionString, searchCriteria.Cycle)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("testDetailDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                // Here an empty string is passed in place of TestType, while the load-test
                // branches below pass searchCriteria.TestType to the same two methods.
                using (var ds = await GetPerfTestDefectList(connectionString, "")) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("defectDashboard", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetDefectChart(connectionString, "")) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("testDefectType", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "단위부하테스트현황")
            {
                // The three load-test branches share four of their five queries and differ in the
                // first summary call and in their data source names (sst, ct, st prefixes).
                using (var ds = await GetSstDashBoardSummary(connectionString, searchCriteria.Cycle)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("sstDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("sstResultSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetDefectDashboardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("defectDashboard", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestDefectList(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("sstDefectList", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetDefectChart(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("sstDefectType", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "목표부하테스트현황")
            {
                using (var ds = await GetCtDashBoardSummary(connectionString, searchCriteria.Cycle)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("ctDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("ctResultSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetDefectDashboardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("defectDashboard", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestDefectList(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("ctDefectList", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetDefectChart(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("ctDefectType", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "과부하테스트현황")
            {
                using (var ds = await GetStDashBoardSummary(connectionString, searchCriteria.Cycle)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("stDashboardSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("stResultSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetDefectDashboardSummary(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("defectDashboard", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestDefectList(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("stDefectList", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetDefectChart(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("stDefectType", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "성능테스트대상목록")
            {
                // One performance test list query is bound under the name testListSummary.
                using (var ds = await GetPerfTestList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("testListSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "성능테스트결과목록")
            {
                // The same query with the same arguments is run three times. Each resulting table
                // is bound under its own name (sst, ct, st), so the template gets three separate
                // copies of identical data.
                using (var ds = await GetPerfTestList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("sstResultSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("ctResultSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestList(connectionString, searchCriteria.Cycle, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("stResultSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "성능테스트결함목록")
            {
                // As in the results list, one defect-list query is repeated and bound under three
                // different names.
                using (var ds = await GetPerfTestDefectList(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("sstDefectList", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestDefectList(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("ctDefectList", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetPerfTestDefectList(connectionString, searchCriteria.TestType)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("stDefectList", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "모니터링요약")
            {
                // The summary report filters by Period only; the date and service arguments are
                // left empty.
                using (var ds = await GetMonitoringSummary(connectionString, searchCriteria.Period, string.Empty, string.Empty)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetMonitoringSummaryList(connectionString, searchCriteria.Period, string.Empty, string.Empty)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummaryList", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetMonitoringSummaryChart(connectionString, searchCriteria.Period, string.Empty, string.Empty)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummaryChart", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }
            else if (searchCriteria.ReportName == "모니터링상세")
            {
                // The detail report runs the same three queries as the summary report, filtered by
                // ExecDate and SvcId instead of Period.
                using (var ds = await GetMonitoringSummary(connectionString, string.Empty, searchCriteria.ExecDate, searchCriteria.SvcId)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetMonitoringSummaryList(connectionString, string.Empty, searchCriteria.ExecDate, searchCriteria.SvcId)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummaryList", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetMonitoringSummaryChart(connectionString, string.Empty, searchCriteria.ExecDate, searchCriteria.SvcId)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummaryChart", ds.Tables[0])); // DataSource를 추가합니다.
                }

            }
            else if (searchCriteria.ReportName == "테스트집합현황")
            {
                // The query results are bound under the monitoring data source names because this
                // report renders with the "모니터링요약" template chosen above.
                using (var ds = await GetTestSetMonitoringSummary(connectionString, searchCriteria.Period, searchCriteria.SvcId)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummary", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetTestSetMonitoringSummaryList(connectionString, searchCriteria.Period, searchCriteria.SvcId)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummaryList", ds.Tables[0])); // DataSource를 추가합니다.
                }
                using (var ds = await GetTestSetMonitoringSummaryChart(connectionString, searchCriteria.Period, searchCriteria.SvcId)) // DataSet으로 쿼리 결과 반환
                {
                    report.DataSources.Add(new Microsoft.Reporting.NETCore.ReportDataSource("monitoringSummaryChart", ds.Tables[0])); // DataSource를 추가합니다.
                }
            }

            // Rendering happens after every data source has been added; Format is passed through
            // as given, and the result is the whole rendered file in memory.
            return report.Render(searchCriteria.Format);
        }
        /// <summary>
        /// Returns the highest cycle recorded for testType as a string, or "0" when there are no
        /// rows, because IFNULL turns the NULL from MAX over no rows into 0. Scenario reports call
        /// this first so their queries use the newest cycle.
        /// </summary>
        public async Task<string> GetMaxCycleAsync(string connectionString, string testType)
        {
            _logger.Info("GetMaxCycleAsync : Started");
            // Starts empty, but it is always replaced on success; on failure the method throws
            // instead of returning it.
            var ret = "";
            // A connection is opened for this single query and disposed when the block ends,
            // including when an exception is rethrown.
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // The value is inlined as a SQL string literal after doubling backslashes and
                    // single quotes, so "a'b" becomes 'a''b'. A null testType makes the ?. chain
                    // return null, which concatenates as nothing, so the filter becomes testtype =
                    // ''.
                    var statement = "SELECT IFNULL(MAX(cycle),0) FROM APIRUN_SCENARIO_TEST WHERE testtype = '" + testType?.Replace("\\", "\\\\").Replace("'", "''") + "'";
                    _logger.Info("GetMaxCycleAsync statement : {statement}", statement);
                    // Count runs a single-value query; its result is turned into a string so
                    // callers can store it in searchCriteria.Cycle and join it into text.
                    var testResult = await dc.Count(statement);
                    // The number is kept in its string form, so a cycle of 3 is returned as "3".
                    ret = testResult.ToString();
                    _logger.Info("GetMaxCycleAsync : Ended");
                }
                catch (Exception ex)
                {
                    // The logged text uses the same inner-message-or-message-plus-stack rule as
                    // the e-mail method; the exception is then rethrown to the report caller.
                    _logger.Error("GetMaxCycleAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }
                return ret;
            }
        }
        /// <summary>
        /// Returns a DataSet with one table holding each defect type and its rounded share of all
        /// tuning defects for the service test type. GenerateReportAsync binds that table as
        /// svcDefectType.
        /// </summary>
        private async Task<DataSet> GetSvcDefectType(string connectionString)
        {
            var ds = new DataSet();
            try
            {
                using (var dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    // Subquery A counts tuning rows per deftype, and subquery B counts all of
                    // them. The comma join pairs every A row with B's single row, and the ratio is
                    // a whole percent: 3 of 12 gives 25. With no matching rows, A has no groups,
                    // so the result is empty and no division by zero is reached.
                    var statement = "SELECT A.deftype ,ROUND(A.cnt / B.cnt * 100,0) AS ratio " +
                    "FROM(SELECT  deftype AS 'deftype', COUNT(deftype)  AS 'cnt' " +
                    "FROM APIRUN_TUNING A " +
                    "INNER JOIN APIRUN_SERVICE_TEST B " +
                    "ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID " +
                    "WHERE tuntype = 'Y'  AND testtype = '서비스테스트' " +
                    "GROUP BY deftype) A," +
                    "(SELECT  '' AS 'deftype', COUNT(deftype)  AS 'cnt' " +
                    "FROM APIRUN_TUNING A " +
                    "INNER JOIN APIRUN_SERVICE_TEST B " +
                    "ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID " +
                    "WHERE tuntype = 'Y'  AND testtype = '서비스테스트' ) B";
                    // The query's table is added to the DataSet before the connection is disposed,
                    // so the caller gets the rows without needing an open connection.
                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from both the connection and the query are logged here and rethrown, so
                // GenerateReportAsync stops without rendering.
                _logger.Error("GetSvcDefectDashboardSummary Error :" + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            // The DataSet returned holds exactly one table, which is why callers read Tables[0].
            return ds;
        }
    }
}
