/*
 * Proxy server contract: start takes the port as a string with a RecordingFilter and test case,
 * stop takes nothing, and CreateTestMessage reports success as a bool.
 */
using Backend.Models.MessageReplayDTO;

namespace Backend.Helpers
{
    public interface IWebProxyManager
    {
        string TransactionName { get; set; }
        bool ProxyEnabled { get; set; }
        string Tester { get; set; }
        bool CreateTestMessage(string file, string seq, string runId, string testCase);
        void StartProxyServer(string portNum, RecordingFilter filter, string testCase);
        void StopProxyServer();
    }
}
