/*
 * Quartz job that turns one firing into a SaveHostUsageAsync call for each host. Each host's
 * settings are stored in the job data map as parallel comma-separated strings; they are split into
 * lists and read at the same position. The connection string, web root path and time window are
 * shared by all hosts. The window runs from the stored startDate up to the moment this job fires.
 * The class has no DisallowConcurrentExecution, so Quartz may start a new firing while an earlier
 * one is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quartz;
using Backend.Services;
using NLog;
using Microsoft.Extensions.Configuration;

namespace Backend.Helpers.Quartz
{
    public class SaveHostUsageJob : IJob
    {
        private static Logger? _logger = LogManager.GetCurrentClassLogger();
        private readonly IQuartzService _quartzService;

        public SaveHostUsageJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }

        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;
            JobDataMap dataMap = context.JobDetail.JobDataMap;

            string connectionString = dataMap.GetString("connectionString");
            string hostType = dataMap.GetString("hostType");
            // ipAddrArr drives the loop, so every list split here needs at least as many entries
            // as ipAddr. A shorter list makes its index go out of range.
            List<string> hostTypeArr = hostType.Split(',').ToList();
            string ipAddr = dataMap.GetString("ipAddr");
            List<string> ipAddrArr = ipAddr.Split(',').ToList();
            string port = dataMap.GetString("port");
            List<string> portArr = port.Split(',').ToList();
            string alias = dataMap.GetString("alias");
            List<string> aliasArr = alias.Split(',').ToList();
            string userName = dataMap.GetString("userName");
            List<string> userNameArr = userName.Split(',').ToList();
            string password = dataMap.GetString("password");
            List<string> passwordArr = password.Split(',').ToList();
            string dbUserName = dataMap.GetString("dbUserName");
            List<string> dbUserNameArr = dbUserName.Split(',').ToList();
            string dbPassword = dataMap.GetString("dbPassword");
            List<string> dbPasswordArr = dbPassword.Split(',').ToList();
            string dbName = dataMap.GetString("dbName");
            List<string> dbNameArr = dbName.Split(',').ToList();
            string keyFile = dataMap.GetString("keyFile");
            List<string> keyFileArr = keyFile.Split(',').ToList();

            string servicePort = dataMap.GetString("servicePort");
            List<string> servicePortArr = servicePort.Split(',').ToList();
            string serviceList = dataMap.GetString("serviceList");
            List<string> serviceListArr = serviceList.Split(',').ToList();

            string webRootPath = dataMap.GetString("webRootPath");

            string startDate = dataMap.GetString("startDate");
            // endDate is the firing time in the same yyyy-MM-dd HH:mm:ss form used by the log
            // line. It closes the window that starts at the stored startDate.
            string endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

            _logger.Debug(string.Format("SaveHostUsageJob Started Job Key : {0} executing at {1}", key.Name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)));

            // Entries are paired by position across the lists. With ipAddr "hostA,hostB" and port
            // "22,2222", hostA gets port 22 and hostB gets port 2222. Each returned task is
            // discarded, so the loop starts the next host's call without awaiting the previous
            // one.
            for (int i = 0; i < ipAddrArr.Count; i++)
            {
                int index = i;
                _ = _quartzService.SaveHostUsageAsync(
                    connectionString: connectionString,
                    webRootPath: webRootPath,
                    startDate: startDate,
                    endDate: endDate,
                    hostType: hostTypeArr[index],
                    host: ipAddrArr[index],
                    port: portArr[index],
                    alias: aliasArr[index],
                    userName: userNameArr[index],
                    password: passwordArr[index],
                    dbUserName: dbUserNameArr[index],
                    dbPassword: dbPasswordArr[index],
                    dbName: dbNameArr[index],
                    keyFile: keyFileArr[index],
                    servicePort: servicePortArr[index],
                    serviceListArr[index]);
            }

            // The task returned here is already complete, even though the host saves started above
            // may still be in progress.
            return Task.CompletedTask;
        }
    }
}
