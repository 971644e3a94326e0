/*
 * Declares management of REST request steps: adding and updating them, looking them up by step,
 * id, service id or test id, executing them, and converting them into a JMeter test. It also
 * stores run-time settings per test and reads parameter names and test data locations for a test.
 */
using Backend.Models;
using Backend.Models.RestBuilderDTO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IRestBuilderService
    {
        /// <summary>
        /// Each add and update has an overload that also takes a project name.
        /// </summary>
        Task<string> AddAsync(RestBuilder restBuilder);
        Task<string> AddAsync(string projectName, RestBuilder restBuilder);
        Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetRestBuilderAllAsync(string id, string testType, bool initEnabled);
        Task<bool> UpdateAsync(string id, RestBuilder rb);
        Task<bool> UpdateAsync(string projectName, string id, RestBuilder rb);
        Task<RestBuilder> GetByStepAsync(string step, string id);
        Task<RestBuilder> GetByIdAsync(string id);
        /// <summary>
        /// Lookups by service id, test id and scenario test id each take a step as well.
        /// </summary>
        Task<RestBuilder> GetByServiceIdAsync(string serviceId, string step);
        Task<RestBuilder> GetByTestIdAsync(string testId, string step);
        Task<RestBuilder> GetByScenarioTestIdAsync(string testId, string step);
        Task<bool> UpdateTestAsync(string serviceId, string testId);
        Task<bool> DeleteAsync(string step, string id);
        /// <summary>
        /// The virtual user count and pacing time arrive as strings.
        /// </summary>
        Task<bool> ConvertToJmeterAsync(string id, string testId, string testCase, string testType, string sstVuser, string sstPacingTime, string testEnv);
        /// <summary>
        /// The duplicate check and the step count return strings rather than bools or numbers.
        /// </summary>
        Task<string> GetStepDuplicateCheckAsync(string step);
        /// <summary>
        /// Returns one tuple per request, with the same six-part shape as the Quartz service's
        /// ExecuteRestBuilderAsync, which does not take the tester and execDate arguments used
        /// here.
        /// </summary>
        Task<List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>>> ExecuteAsync(string id, string testcase, string testType, string tester, string testEnv, string buildNo, int runMode, string favoriteId, string execDate);
        /// <summary>
        /// Synchronous despite its name. Returns a seven-part tuple headed by a RestBuilder and
        /// followed by header, query parameter, binary and variable lists and a string.
        /// </summary>
        Tuple<RestBuilder, List<RequestHeader>, List<RequestQueryParam>, List<RequestQueryParam>, string, List<RequestBinary>, List<VariableDetail>> GetApiSpecAsync(RestBuilder rb);
        Task<string> GetStepCountAsync(string step);
        bool UpdateTestResultFile(string testName, string testResult);
        Task<bool> SaveRunTimeSettingAsync(string id, string testType, ServiceTestRunTimeSetting model);
        Task<ServiceTestRunTimeSetting> GetRunTimeSettingAsync(string id, string testType);
        Task<string> GetTestDataLocationAsync(string id, string testType, string parameter);
        Task<List<string>> GetParameterListAsync(string id, string testType);
        Task<string> GetCountByServiceIdAsync(string serviceId);
        Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string realfilePath, string fileName);
    }
}
