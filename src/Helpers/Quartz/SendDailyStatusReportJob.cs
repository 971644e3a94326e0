/*
 * Quartz job that sends an Excel report by mail to each address in the comma-separated "to" value.
 * For each receiver it builds a subject and an HTML greeting stamped with the current time. It
 * then generates the report bytes with GenerateReportAsync, blocking on the result. The bytes are
 * written under webRootPath/download/report/reportName, and the file path is handed to
 * SendDailyStatusReportAsync without waiting for the send. The report is regenerated and the same
 * file path written again for every receiver.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Backend.Models;
using Backend.Repositories;
using Quartz;
using Backend.Services;
using NLog;
using ReportDTO = Backend.Models.ReportDTO;

namespace Backend.Helpers.Quartz
{
    [DisallowConcurrentExecution]
    public class SendDailyStatusReportJob : IJob
    {
        private static Logger? _logger = LogManager.GetCurrentClassLogger();
        private readonly IQuartzService _quartzService;

        public SendDailyStatusReportJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }

        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;
            JobDataMap dataMap = context.JobDetail.JobDataMap;

            string connectionString = dataMap.GetString("connectionString");
            string webRootPath = dataMap.GetString("webRootPath");
            string testType = dataMap.GetString("testType");
            string cycle = dataMap.GetString("cycle");
            string to = dataMap.GetString("to");
            string emailEnabled = dataMap.GetString("emailEnabled");
            string emailFrom = dataMap.GetString("emailFrom");
            string emailPassword = dataMap.GetString("emailPassword");
            string reportName = dataMap.GetString("reportName");

            // Split keeps empty entries. A trailing comma in "to" therefore yields an empty
            // receiver, which still gets a report written and a send started.
            string[] toArr = to.Split(',');

            foreach (var receiver in toArr)
            {
                // now is taken inside the loop, so each mail's subject and title show the time of
                // its own pass.
                string now = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                string subject = "테스트 결과 공유["+ now + " 기준]";
                string html =
                    "<!DOCTYPE html><html lang=\"en\" xmlns:th=\"http://www.thymeleaf.org\"><head>" +
                    "    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />" +
                    "    <title>테스트 결과 공유["+ now + " 기준]</title>" +
                    "    <link rel=\"stylesheet\" href=\"https://maxcdn.bootstrapcdn.com/bootstrap/3.3.2/css/bootstrap.min.css\" />" +
                    "</head><body><p>안녕하세요. " + receiver + "님</p> <p>테스트 결과를 동봉해 드리오니 업무 참조하시기 바랍니다.</p></body></html>";

                ReportDTO.SearchCriteria searchCriteria = new ReportDTO.SearchCriteria();
                searchCriteria.ReportName = reportName;
                // Format is fixed to EXCEL, so only the .xls branch below is taken. The pdf and
                // word branches handle other Format values.
                searchCriteria.Format = "EXCEL";
                searchCriteria.TestType = testType;
                searchCriteria.Cycle = cycle;
                searchCriteria.Planned = false;

                // 비동기 처리
                var bytes = Task.Run(async () => await _quartzService.GenerateReportAsync(connectionString, webRootPath, searchCriteria)).Result;

                // For a Format that matches none of the three names, extension stays empty and the
                // file is written with no extension.
                string extension = string.Empty;
                if (string.Equals(searchCriteria.Format, "pdf", StringComparison.OrdinalIgnoreCase))
                {
                    extension = ".pdf";
                }
                else if (string.Equals(searchCriteria.Format, "excel", StringComparison.OrdinalIgnoreCase))
                {
                    extension = ".xls";
                }
                else if (string.Equals(searchCriteria.Format, "word", StringComparison.OrdinalIgnoreCase))
                {
                    extension = ".doc";
                }

                var path = Path.Combine(webRootPath, "download", "report", searchCriteria.ReportName);
                DirectoryInfo di = new DirectoryInfo(path);
                // DirectoryInfo.Create also creates any missing parent folders, such as download
                // and report, so the first run works on a fresh web root.
                if (!di.Exists)
                {
                    di.Create();
                }
                // With webRootPath /srv/www and reportName Daily, the file is
                // /srv/www/download/report/Daily/Daily.xls. GetFullPath turns the joined string
                // into an absolute path.
                string filePath = Path.GetFullPath(path + "/" + searchCriteria.ReportName + extension);

                // WriteAllBytes replaces any file already at filePath, so each receiver's pass
                // overwrites the previous pass's file.
                System.IO.File.WriteAllBytes(filePath, bytes);

                _logger.Debug(string.Format("SendDailyStatusReportJob Job Started Job Key : {0} executing at {1}", key.Name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)));

                // 비동기 처리
                Task.Run(async () => await _quartzService.SendDailyStatusReportAsync(emailEnabled, emailFrom, emailPassword, receiver, subject, html, filePath));
            }

            // Execute returns after every receiver's file is written, though the mail sends may
            // still be running.
            return Task.FromResult(0);
        }
    }
}
