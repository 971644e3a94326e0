/*
 * Queries a remote host for monitoring data. Most methods send an HTTP GET to an agent on port
 * 5005 of the given address and return the response body as a raw string. Two methods fetch
 * web-server status pages through Util.GetURI, and Ping measures ICMP round-trip time. Every agent
 * call creates and disposes its own HttpClient with a 5-second timeout, so instances hold no
 * shared state besides the static logger and the methods can be called in any order. A non-success
 * status returns a fallback (null, or "0" for some metrics), while any exception is logged and
 * rethrown to the caller.
 */
using System.Net.NetworkInformation;
using System.Text;

namespace Backend.Helpers.Integration
{
    /// <summary>
    /// Implements IDisposable but owns no disposable fields; the HttpClient and Ping objects are
    /// all created inside the method that uses them.
    /// </summary>
    public class WindowsAgent : IDisposable
    {
        #region Properties

        /// <summary>
        /// One NLog logger, named after this class and shared by every instance.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion Properties

        #region Implementations

        /// <summary>
        /// 取得 Agent 上的 Host Name
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        public async Task<string> GetHostNameAsync(string ipAddr)
        {
            // Everything from creating the client to reading the body sits inside the try, so name
            // resolution, connection, timeout and read failures all reach the catch below.
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Caps the whole request at 5 seconds; a slower agent makes GetAsync throw,
                    // and that exception is logged and rethrown rather than turned into null.
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    // ipAddr is inserted into the string as-is, so it may be an IPv4 address or a
                    // host name; UriBuilder parses the result and ToString gives back the
                    // normalized URL.
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/hostname");
                    var url = uriBuilder.ToString();

                    // GetAsync does not throw on 4xx or 5xx replies; those are caught only by the
                    // status check below.
                    var responseMessage = await httpClient.GetAsync(url);

                    // Only 2xx replies return the body; any other status leaves the using block
                    // and falls through to return null.
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        // The body is returned verbatim with no parsing or trimming, so the caller
                        // receives whatever text format the agent writes.
                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the middleware, an inner exception's message is logged alone; otherwise
                // the message and stack trace are logged together.
                _logger.Error($"GetHostNameAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                // A bare throw keeps the original stack trace, so callers must handle network
                // failures themselves.
                throw;
            }
            // Reached only when the agent answered with a non-2xx status; exceptions never get
            // here.
            return null;
        }

        /// <summary>
        /// Same request pattern as GetHostNameAsync against the os-version path: body on 2xx, null
        /// on other statuses, log and rethrow on exceptions.
        /// </summary>
        public async Task<string> GetOsVersionAsync(string ipAddr)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/os-version");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetOsVersionAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Fetches cpu-info with the same flow, returning null for non-success replies.
        /// </summary>
        public async Task<string> GetCpuInfoAsync(string ipAddr)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/cpu-info");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetCpuInfoAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Fetches cpu-detail with the same timeout, success check and rethrow as the other agent
        /// calls.
        /// </summary>
        public async Task<string> GetCpuDetailAsync(string ipAddr)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/cpu-detail");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetCpuDetailAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Fetches memory-info; unlike most getters here, it falls back to "0" instead of null on a
        /// non-success status.
        /// </summary>
        public async Task<string> GetMemoryInfoAsync(string ipAddr)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/memory-info");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetMemoryInfoAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            // "0" is returned only when the agent replied with a non-2xx status; a failed request
            // throws instead.
            return "0";
        }

        /// <summary>
        /// 取得 Agent 上的 CPU 使用率
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        public async Task<string> GetCpuUtilizationAsync(string ipAddr)
        {
            // Fallback returned when the agent answers with a non-2xx status; a successful reply
            // returns the body directly and never uses this variable.
            var cpuUsage = "0";

            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/cpu-usage");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetCpuUtilizationAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return cpuUsage;
        }

        /// <summary>
        /// Fetches load-average; non-success replies give null, and failures are logged and
        /// rethrown.
        /// </summary>
        public async Task<string> GetLoadAverageAsync(string ipAddr)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/load-average");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetCpuUtilizationAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// 取得 Agent 上的 Memory 使用率
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        public async Task<string> GetMemoryUtilizationAsync(string ipAddr)
        {
            // Same "0" fallback as GetCpuUtilizationAsync, returned only for non-2xx replies.
            var memoryUsage = "0";

            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/memory-usage");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetMemoryUtilizationAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }

            return memoryUsage;
        }

        /// <summary>
        /// 取得 Disk 使用率
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        public async Task<string> GetDiskUtilizationAsync(string ipAddr, string? deviceName = null)
        {
            var sb = new StringBuilder();

            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    // Requests disk-utilization; the result is the agent's raw body, or null on a
                    // non-success status.
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/disk-utilization");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetDiskUtilizationAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Fetches disk-devicename and returns the body on 2xx, null otherwise.
        /// </summary>
        public async Task<string> GetDiskDeviceNameAsync(string ipAddr)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/disk-devicename");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetDiskDeviceName Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Fetches disk-usage with the same 5-second timeout and body-or-null flow.
        /// </summary>
        public async Task<string> GetDiskUsageAsync(string ipAddr)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/disk-usage");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetDiskUsageAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// 取得 Network 裝置名稱
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        public async Task<string> GetNetworkDeviceNameAsync(string ipAddr)
        {
            // Requests network-devicename; the raw body is returned on 2xx, and null on other
            // statuses.
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/network-devicename");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetNetworkDeviceNameAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// 取得 Network 的使用率
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        public async Task<string> GetNetworkUtilizationAsync(string ipAddr, string? deviceName = null)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    // Requests network-usage; a non-success reply falls through to null.
                    var uriBuilder = new UriBuilder("http://" + ipAddr + ":5005/api/agent/network-usage");
                    var url = uriBuilder.ToString();

                    var responseMessage = await httpClient.GetAsync(url);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        //Contact the HttpResponseMessage content for the data from httpClient
                        var data = await responseMessage.Content.ReadAsStringAsync();

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Upload Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Reads the Apache status page on the default HTTP port 80, with the ?auto query that asks
        /// mod_status for its machine-readable format. Task.Run(...).Result blocks the calling
        /// thread until Util.GetURI finishes, and any failure surfaces wrapped in an
        /// AggregateException rather than as the original exception.
        /// </summary>
        public string GetApacheStatus(string ipAddr)
        {
            var uriString = new Uri("http://" + ipAddr + "/server-status?auto");
            var statusMsg = Task.Run(async () => await Util.GetURI(uriString)).Result;

            return statusMsg;
        }

        /// <summary>
        /// Same blocking pattern for the nginx status page on port 80; no timeout is set here, so
        /// how long it can block depends on Util.GetURI.
        /// </summary>
        public string GetNginxStatus(string ipAddr)
        {
            var uriString = new Uri("http://" + ipAddr + "/nginx_status");
            var statusMsg = Task.Run(async () => await Util.GetURI(uriString)).Result;

            return statusMsg;
        }

        #endregion Implementations

        #region Methods

        /// <summary>
        /// Sends one ICMP echo and returns the round-trip time in milliseconds, or 0 when the reply
        /// status is anything other than Success.
        /// </summary>
        public long Ping(string ipAddr)
        {
            var thisPing = new Ping();
            // DontFragment asks that the echo packet not be split in transit.
            var pingOptions = new PingOptions()
            {
                DontFragment = true
            };

            // The 14 ASCII characters become a 14-byte echo payload.
            string data = "aaaaaaaaaaaaaa";
            byte[] bufferData = Encoding.ASCII.GetBytes(data);
            // The timeout is in milliseconds, so a host that takes longer than 120 ms reports
            // TimedOut and this method returns 0.
            int timeout = 120;
            // Send blocks the thread until a reply or the timeout; it throws rather than returning
            // a status when the host name cannot be resolved or the arguments are invalid.
            PingReply reply = thisPing.Send(ipAddr, timeout, bufferData, pingOptions);

            if (reply.Status == IPStatus.Success)
            {
                // RoundtripTime is counted in whole milliseconds, so a reply under 1 ms also
                // returns 0.
                return reply.RoundtripTime;
            }
            else
            {
                return 0;
            }
        }

        #endregion Methods

        #region Dispose

        /// <summary>
        /// Set once disposal has run, so later calls do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Standard dispose pattern; there is nothing to release, so the only effect is setting the
        /// flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 請勿變更此程式碼。請將清除程式碼放入上方的 'Dispose(bool disposing)' 方法中
            Dispose(disposing: true);
            // Tells the runtime not to run a finalizer for this object; this class declares none.
            GC.SuppressFinalize(this);
        }

        #endregion Dispose
    }
}
