/*
 * Two-method contract: a stack trace yields a name that GetDomainContext maps further.
 */
using static System.Net.Mime.MediaTypeNames;

namespace Backend.Services
{
    public interface IServiceNameExtractor
    {
        string ExtractServiceName(string stackTrace, string filePath = null);
        string GetDomainContext(string serviceName);
    }

}
