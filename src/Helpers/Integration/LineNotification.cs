/*
 * Posts a text message to the LINE Notify API, authenticating with the token passed on each call
 * as a Bearer header and sending the text as a form-encoded "message" field. The Dispose pair only
 * records that disposal happened.
 */
using NLog;
using System.Net.Http;

namespace Backend.Helpers.Integration
{
    public class LineNotification : IDisposable
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private bool IsDisposed = false;

        public async Task SendNotification(string message, string lineToken)
        {
            try
            {
                // A new client is made on every call, so each token applies only to its own
                // request.
                HttpClient _httpClient = new HttpClient();
                _httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + lineToken);

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("message", message);

                FormUrlEncodedContent encodedContent = new FormUrlEncodedContent(parameters);
                // The response isn't read; a rejected token or message completes normally, and
                // only transport failures reach the catch.
                await _httpClient.PostAsync("https://notify-api.line.me/api/notify", encodedContent);
            }
            catch (Exception ex)
            {
                _logger.Error("SendNotification Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
        }
    }
}
