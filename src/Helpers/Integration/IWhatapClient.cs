/*
 * Declares an asynchronous monitoring client built around a settable WhatApUrl. GetProjectInfo
 * takes an account API token, and every other call takes a project API token and project code to
 * fetch agents, servers, host totals, CPU figures or exception history.
 */
using System.Threading.Tasks;
using Backend.Models.SystemDTO;

namespace Backend.Helpers.Integration
{
    public interface IWhatapClient
    {
        string WhatApUrl { get; set; }

        Task<AgentList> GetAgentInfo(string projectApiToken, string projectCode);
        Task<AgentSpot> GetAgentSpotInfo(string projectApiToken, string projectCode);
        Task<WhatApExceptionHistory> GetApmExceptionHistory(string projectApiToken, string startTime, string endTime, string projectCode);
        Task<WhatapSpotDetail> GetApmSpotDetail(string projectApiToken, string projectCode);
        Task<int> GetHostCpuCoreTotal(string projectApiToken, string projectCode);
        Task<int> GetHostTotal(string projectApiToken, string projectCode);
        Task<ProjectList> GetProjectInfo(string accountApiToken);

        Task<ServerCpuUsageList> GetServerCpuUsage(string projectApiToken, string projectCode);
        /// <summary>
        /// Unlike the other calls this one also needs an int oid, and like the exception history
        /// call it takes its start and end times as strings.
        /// </summary>
        Task<ServerStatistics> GetServerCpuUsageHistory(string projectApiToken, string startTime, string endTime, int oid, string projectCode);
        Task<ServerList> GetServerInfo(string projectApiToken, string projectCode);
    }
}
