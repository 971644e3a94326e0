/*
 * Declares one cancellable asynchronous call that turns a prompt string into a text result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IGeminiService
    {
        Task<string> AnalyzeAsync(string systemPrompt, CancellationToken cancellationToken = default);
    }
}
