/*
 * Declares string-returning members; only RunAutoRestAsync is asynchronous, taking a project name,
 * JSON file and integer version.
 */
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IAutoRestService
    {
        string RetrieveDtoInfo(string paramType);
        string RetrieveSubDtoInfo(string paramType);
        Task<string> RunAutoRestAsync(string projectName, string jsonFile, int version);
        string SetUpAutoRest();
    }
}
