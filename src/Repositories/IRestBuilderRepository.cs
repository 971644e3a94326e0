/*
 * Declares the contract for REST builder steps: adding, reading, updating and deleting steps and
 * looking them up by id, step, service, test or scenario test id. It also covers converting a set
 * to a JMeter run and recording results, run-time settings, parameters and attachments. No
 * connection string is passed here. AddAsync and UpdateAsync each have an overload that takes
 * projectName first.
 */
using System.Data;
using Backend.Models;
using Backend.Models.RestBuilderDTO;
using Backend.Models.SystemDTO;
using QueryString = Backend.Models.SystemDTO.QueryString;

namespace Backend.Repositories;

public interface IRestBuilderRepository
{
    Task<string> AddAsync(RestBuilder restBuilder);
    Task<string> AddAsync(string projectName, RestBuilder restBuilder);
    Task<bool> DeleteAsync(string step, string id);
    Task<RestBuilder> GetByStepAsync(string step, string id);
    Task<RestBuilder> GetByIdAsync(string id);
    /// <summary>
    /// The result is a Tuple pairing the step list with a string-to-string dictionary, which
    /// callers read as Item1 and Item2.
    /// </summary>
    Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetRestBuilderAllAsync(string id,
        string testType, bool initEnabled);
    Task<bool> UpdateAsync(string id, RestBuilder rb);
    Task<bool> UpdateAsync(string projectName, string id, RestBuilder rb);
    /// <summary>
    /// Every run option, including sstVuser and sstPacingTime, is passed as a string, so numeric
    /// values are formatted by the caller.
    /// </summary>
    Task<bool> ConvertToJmeterAsync(string id, string testId, string testCase, string testType,
        string sstVuser, string sstPacingTime, string testEnv);
    Task<RestBuilder> GetByServiceIdAsync(string serviceId, string step);
    Task<string> GetTestDataLocationAsync(string id, string testType, string parameter);
    Task<bool> UpdateTestAsync(string serviceId, string testId);
    Task<RestBuilder> GetByTestIdAsync(string testId, string step);
    Task<RestBuilder> GetByScenarioTestIdAsync(string scenarioTestId, string step);
    Task<string> GetStepDuplicateCheckAsync(string step);
    /// <summary>
    /// Synchronous despite the suffix: the DataTable list is returned directly, not wrapped in a
    /// Task.
    /// </summary>
    List<DataTable> GetDataFileAsync(List<RestBuilder> rbList, string step);
    /// <summary>
    /// testResult and testResult1 sit side by side as strings, so passing them swapped compiles
    /// without error.
    /// </summary>
    Task<bool> UpdateTestResultAsync(string id, string testType, string tester, string buildno, float overallElapsedTime,
            string testResult, string testResult1, string overallStatus, string execDate, string favoriteId);
    Task<string> SetRealUrlWithEnvironmentAsync(RestBuilder rb, string testEnv);
    /// <summary>
    /// These two substitution members return a plain string, not a Task, despite the Async suffix.
    /// </summary>
    string ChangeUrlWithQueryParamAsync(string url, List<QueryString> queryStrings, string paramDataList,
        int seq, List<ResponseVariable> varList);
    string ChangePostDataWithParamAsync(RestBuilder rb, List<ResponseVariable> varList, string paramDataList, int seq);

    Task<string> GetStepCountAsync(string step);
    /// <summary>
    /// This member is synchronous and returns a bool.
    /// </summary>
    bool UpdateTestResultFile(string testName, string testResult);
    Task<bool> SaveRunTimeSettingAsync(string id, string testType, ServiceTestRunTimeSetting model);
    Task<ServiceTestRunTimeSetting> GetRunTimeSettingAsync(string id, string testType);
    Task<List<string>> GetParameterListAsync(string id, string testType);
    Task<string> GetCountByServiceIdAsync(string serviceId);
    Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string realfilePath, string fileName);
}
