using Backend.Models;
using Backend.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Titanium.Web.Proxy;
using Titanium.Web.Proxy.EventArguments;
using Titanium.Web.Proxy.Http;
using Titanium.Web.Proxy.Models;
using Backend.Models.MessageReplayDTO;
using static Backend.Models.MessageReplayDTO.EditMessageReplay;

namespace Backend.Helpers
{
    public class WebProxyManager(ILogger<WebProxyManager> logger, IMessageReplayService messageReplayService) : IWebProxyManager
    {
        private readonly ILogger<WebProxyManager> _logger = logger;
        public ProxyServer? proxyServer { get; set; }
        public string? TransactionName { get; set; }
        public bool ProxyEnabled { get; set; }
        public string? Tester { get; set; }

        public const string _proxyPath = @"C:\temp\logs\proxylogs";
        private string? _tempDirPath = string.Empty;
        private IMessageReplayService _messageReplayService = messageReplayService;
                              


        [DllImport("wininet.dll")]
        private static extern bool InternetSetOption(IntPtr internetHandle, int option, IntPtr bufferHandle, int bufferLength);

        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        private const int INTERNET_OPTION_REFRESH = 37;
        public int RecordingCount { get; set; }

        /// <summary>
        /// Web Proxy 시작
        /// </summary>
        /// <param name="portNum"></param>
        /// <param name="filter"></param>
        /// <param name="testCase"></param>
        public void StartProxyServer(string portNum, RecordingFilter filter, string testCase)
        {
            try
            {
                proxyServer = new ProxyServer(true, true, true);
                ExplicitProxyEndPoint proxyEP = new(System.Net.IPAddress.Any, int.Parse(portNum), true);
                TransparentProxyEndPoint transProxyEP = new TransparentProxyEndPoint(System.Net.IPAddress.Any, int.Parse(portNum), true)
                {
                    GenericCertificateName = "google.com"
                };
                proxyServer.BeforeRequest += async (sender, e) => await OnBeforeRequest(sender, e, filter);
                proxyServer.BeforeResponse += async (sender, e) => await OnBeforeResponse(sender, e, filter);
                proxyServer.AddEndPoint(proxyEP);

                if (!Directory.Exists(_proxyPath))
                {
                    Directory.CreateDirectory(_proxyPath);
                }

                string basePath = Path.GetFullPath(_proxyPath);
                string fullPath = Path.GetFullPath(Path.Combine(basePath, testCase));
                if (!fullPath.StartsWith(basePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new Helpers.Exceptions.BadRequestException("testCase 정보가 올바르지 않습니다.");

                _tempDirPath = fullPath;
                if (System.IO.Directory.Exists(_tempDirPath))
                    FileMgmt.FolderDelete(_tempDirPath, false);

                FileMgmt.FolderCreate(_tempDirPath);
                SetInternetProxy("localhost", portNum.ToString());
                proxyServer.Start(true);
                ProxyEnabled = true;
            }
            catch (Exception e)
            {
                _logger.LogError("StartProxyServer Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Web Proxy 중지
        /// </summary>
        public void StopProxyServer()
        {
            ClearInternetProxy();
            RecordingCount = 0;
            try
            {
                if (proxyServer != null)
                {
                    proxyServer.BeforeRequest -= async (sender, e) => await OnBeforeRequest(sender, e, null);
                    proxyServer.BeforeResponse -= async (sender, e) => await OnBeforeResponse(sender, e, null);
                    proxyServer.Stop();
                    ProxyEnabled = false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError("StopProxyServer Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// 파일 Write
        /// </summary>
        /// <param name="requestFileName"></param>
        /// <param name="Message"></param>
        private void WriteToFile(string requestFileName, string Message)
        {
            if (!File.Exists(requestFileName))
            {
                using StreamWriter sw = File.CreateText(requestFileName);
                {
                    sw.WriteLine(Message);
                    sw.Flush();
                    sw.Close();
                }
            }
            else
            {
                using StreamWriter writer = File.AppendText(requestFileName);
                {
                    writer.WriteLine(Message);
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Request Recording
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private async Task OnBeforeRequest(object sender, SessionEventArgs e, RecordingFilter filter)
        {
            Request request = e.HttpClient.Request;
            e.UserData = request.HasBody ? await e.GetRequestBodyAsString() : string.Empty;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Response Recording
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private async Task OnBeforeResponse(object sender, SessionEventArgs e, RecordingFilter filter)
        {
            Request request = e.HttpClient.Request;
            string ipAddr = e.ClientEndPoint.Address.ToString();

            string[] urlExcludeFilterList = null;
            string[] urlIncludeFilterList = null;
            string[] contentExcludeFilterList = null;
            string[] contentIncludeFilterList = null;

            if (!string.IsNullOrEmpty(filter.UrlExclusion) && filter.UrlExclusion.Contains(","))
            {
                urlExcludeFilterList = filter.UrlExclusion.Split(',');
            }
            else if (!string.IsNullOrEmpty(filter.UrlExclusion) && !filter.UrlExclusion.Contains(","))
            {
                urlExcludeFilterList = new string[1] { filter.UrlExclusion };
            }

            if (!string.IsNullOrEmpty(filter.UrlInclusion) && filter.UrlInclusion.Contains(","))
            {
                urlIncludeFilterList = filter.UrlInclusion.Split(',');
            }
            else if (!string.IsNullOrEmpty(filter.UrlInclusion) && !filter.UrlInclusion.Contains(","))
            {
                urlIncludeFilterList = new string[1] { filter.UrlInclusion };
            }

            if (!string.IsNullOrEmpty(filter.ContentExclusion) && filter.ContentExclusion.Contains(","))
            {
                contentExcludeFilterList = filter.ContentExclusion.Split(',');
            }
            else if (!string.IsNullOrEmpty(filter.ContentExclusion) && !filter.ContentExclusion.Contains(","))
            {
                contentExcludeFilterList = new string[1] { filter.ContentExclusion };
            }

            if (!string.IsNullOrEmpty(filter.ContentInclusion) && filter.ContentInclusion.Contains(","))
            {
                contentIncludeFilterList = filter.ContentInclusion.Split(',');
            }
            else if (!string.IsNullOrEmpty(filter.ContentInclusion) && !filter.ContentInclusion.Contains(","))
            {
                contentIncludeFilterList = new string[1] { filter.ContentInclusion };
            }

            string domainStr = string.Empty;
            if (request.Host.Contains(":"))
                domainStr = request.Host.Split(':')[0];
            else
                domainStr = request.Host;

            Uri url = request.RequestUri;
            string contentStr = url.Segments[url.Segments.Length - 1];

            bool urlExcludefiltered = false;
            bool urlIncludefiltered = true;
            bool contentExcludefiltered = false;
            bool contentIncludefiltered = true;

            if (urlExcludeFilterList != null)
            {
                foreach (string urlFilter in urlExcludeFilterList)
                {
                    if (domainStr.Contains(urlFilter))
                    {
                        urlExcludefiltered = true;
                        break;
                    }
                }
            }

            if (urlIncludeFilterList != null)
            {
                urlIncludefiltered = false;
                foreach (string urlFilter in urlIncludeFilterList)
                {
                    if (domainStr.Contains(urlFilter))
                    {
                        urlIncludefiltered = true;
                        break;
                    }
                }
            }

            if (contentExcludeFilterList != null)
            {
                foreach (string contentFilter in contentExcludeFilterList)
                {
                    if (contentStr.Contains(contentFilter))
                    {
                        contentExcludefiltered = true;
                        break;
                    }
                }
            }

            if (contentIncludeFilterList != null)
            {
                contentIncludefiltered = false;
                foreach (string contentFilter in contentIncludeFilterList)
                {
                    if (contentStr.Contains(contentFilter))
                    {
                        contentIncludefiltered = true;
                        break;
                    }
                }
            }

            if (request.Method != "OPTIONS" && !urlExcludefiltered && urlIncludefiltered && !contentExcludefiltered && contentIncludefiltered && ProxyEnabled)
            {
                try
                {
                    string fileName = Path.Combine(_tempDirPath, string.Format("{0:HHmmssfff}.txt", DateTime.Now));

                    WriteToFile(fileName, "Transaction: " + TransactionName);
                    WriteToFile(fileName, "ClientIp: " + ipAddr);
                    WriteToFile(fileName, "Method: " + request.Method);
                    WriteToFile(fileName, "Uri: " + request.Url);
                    if (!string.IsNullOrEmpty(request.ContentType))
                    {
                        WriteToFile(fileName, "Content-Type: " + request.ContentType);
                    }
                    else
                    {
                        WriteToFile(fileName, "Content-Type: application/x-www-form-urlencoded; charset=UTF-8");
                    }
                    if (e.UserData == null)
                    {
                        WriteToFile(fileName, "BodyString: None");
                    }
                    else
                    {
                        WriteToFile(fileName, "BodyString: " + e.UserData.ToString());
                    }

                    if (!string.IsNullOrEmpty(request.ContentType))
                    {
                        WriteToFile(fileName, "Content-Type: " + request.ContentType);
                    }
                    else
                    {
                        WriteToFile(fileName, "Content-Type: application/x-www-form-urlencoded; charset=UTF-8");
                    }
                    System.Text.StringBuilder sbHeader = new();
                    string contentType;
                    if (string.IsNullOrEmpty(request.ContentType))
                        contentType = "application/x-www-form-urlencoded; charset=UTF-8";
                    else
                        contentType = request.ContentType;
                    sbHeader.Append($"Content-Type:Content-Type:{contentType}@");
                    foreach (HttpHeader header in request.Headers)
                    {
                        if (header.Name == "Authorization" || header.Name == "Origin" || header.Name == "TimeOut" || header.Name == "api-key" || header.Name == "Credentials" || header.Name == "TimeOut" || header.Name == "User-Agent" || header.Name == "Accept" || header.Name == "Accept-Language" || header.Name == "Accept-Encoding")
                        {
                            sbHeader.Append(header.Name);
                            sbHeader.Append(":");
                            sbHeader.Append(header.Name);
                            sbHeader.Append(":");
                            sbHeader.Append(header.Value);
                            sbHeader.Append("@");
                        }
                        else if (header.Name == "Content-Type" || header.Name == "content-type" || header.Name == "Host" || header.Name == "Connection" || header.Name == "connection" || header.Name == "Referer" || header.Name == "Content-Length")
                        {
                            continue;
                        }
                        else
                        {
                            sbHeader.Append("Custom");
                            sbHeader.Append(":");
                            sbHeader.Append(header.Name);
                            sbHeader.Append(":");
                            sbHeader.Append(header.Value);
                            sbHeader.Append("@");
                        }
                    }
                    WriteToFile(fileName, "HeaderText: " + sbHeader.ToString().TrimEnd('@'));
                    string resMessage = await e.GetResponseBodyAsString();
                    WriteToFile(fileName, "Response: " + resMessage);
                    RecordingCount += 1;
                }
                catch (Exception ex)
                {
                    string msg = "OnBeforeRequest : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace);
                    _logger.LogError(msg);
                    throw;
                }
            }
            await Task.CompletedTask;
        }

        public bool CreateTestMessage(string file, string seq, string runId, string testCase)
        {
            List<string> strTrasactionNameList = new List<string>();
            List<string?> strIpAddrList = new List<string?>();
            List<string> strMethodList = new List<string>();
            List<Uri?> strUrlList = new List<Uri?>();
            List<string> strHeaderList = new List<string>();
            List<string> strBodyList = new List<string>();
            List<string?> strResList = new List<string?>();
            string strCustomParm = string.Empty;
            int i = 0;
            bool bIsSucceeded = false;

            try
            {
                strIpAddrList.Add(FileMgmt.GetMessageFromFile(file, "ClientIp:", 10));
                strTrasactionNameList.Add(FileMgmt.GetMessageFromFile(file, "Transaction:", 13));
                strMethodList.Add(FileMgmt.GetMessageFromFile(file, "Method:", 8));
                strUrlList.Add(new Uri(FileMgmt.GetMessageFromFile(file, "Uri:", 5)));
                strHeaderList.Add(FileMgmt.GetMessageFromFile(file, "HeaderText:", 12));
                strBodyList.Add(FileMgmt.GetMessageFromFile(file, "BodyString:", 12));
                strResList.Add(FileMgmt.GetMessageFromFile(file, "Response:", 10));

                foreach (var uri in strUrlList)
                {
                    var host = GetServerInfo(uri);

                    string queryString = System.Web.HttpUtility.UrlDecode(uri.Query.TrimStart('?'), System.Text.Encoding.UTF8);

                    string testName = string.IsNullOrEmpty(strTrasactionNameList[i]) ? testCase : testCase + "-" + strTrasactionNameList[i];

                    //쿼리스트링이 있는 경우 분기문
                    if (!string.IsNullOrEmpty(queryString) && queryString.Contains('&'))
                    {
                        System.Text.StringBuilder sbr = new();
                        foreach (string str in queryString.Split('&'))
                        {
                            sbr.Append($"{str.Split('=')[0]}:{str.Split('=')[1]}:string:N,");
                        }
                        queryString = sbr.ToString().TrimEnd(',');
                    }
                    else if (!string.IsNullOrEmpty(queryString) && !queryString.Contains('&'))
                    {
                        queryString = $"{queryString.Split('=')[0]}:{queryString.Split('=')[1]}:string:N";
                    }

                    //Body 필드 Value 구성
                    string bodyStr = strBodyList[i];
                    bodyStr = bodyStr == "None" ? string.Empty : bodyStr;
                    bodyStr = bodyStr.Contains('{') ? bodyStr.Substring(bodyStr.IndexOf("{"), bodyStr.Length - bodyStr.IndexOf("{")) : bodyStr;
                    if (!string.IsNullOrEmpty(bodyStr) && bodyStr.Contains('&') && !bodyStr.Contains('{') && !bodyStr.Contains('}') && !bodyStr.Contains('[') && !bodyStr.Contains(']'))
                    {
                        System.Text.StringBuilder sbr = new();
                        foreach (string str in bodyStr.Split('&'))
                        {
                            sbr.Append($"{str.Split('=')[0]}:{str.Split('=')[1]}:string:N,");
                        }
                        bodyStr = sbr.ToString().TrimEnd(',');
                    }
                    else if (!string.IsNullOrEmpty(bodyStr) && !bodyStr.Contains('&') && !bodyStr.Contains('{') && !bodyStr.Contains('}') && !bodyStr.Contains('[') && !bodyStr.Contains(']'))
                    {
                        bodyStr = $"{bodyStr.Split('=')[0]}:{bodyStr.Split('=')[1]}:string:N";
                    }
                    else if (!string.IsNullOrEmpty(bodyStr) && !bodyStr.Contains('&') && ((bodyStr.Contains('{') && bodyStr.Contains('}')) || (bodyStr.Contains('[') && bodyStr.Contains(']'))))
                    {
                        bodyStr = bodyStr.Trim();
                    }

                    var scriptSeq = seq.ToString();
                    var path = uri.LocalPath;
                    var editObj = new EditMessageReplay("0", strIpAddrList[i], Tester, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), testName, scriptSeq, "본처리", "{BaseUri}" + path, new Uri(host), uri, strHeaderList[i], queryString, bodyStr, strCustomParm, strMethodList[i], string.Empty, string.Empty, string.Empty, Util.TestStatus.미수행.ToString(), runId, strResList[i], string.Empty);
                    _messageReplayService.AddAsync(editObj);
                    i++;
                }
            }
            catch (Exception e)
            {
                _logger.LogError("CreateTestMessage : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            return bIsSucceeded;
        }

        /// <summary>
        /// 서버정보 가져오기
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        #region "GetServerInfo"
        public string GetServerInfo(Uri url)
        {
            if (url == null)
                throw new Helpers.Exceptions.BadRequestException("url 정보가 없습니다.");

            UriBuilder newUrl = new()
            {
                Scheme = url.Scheme,
                Host = url.Host,
                Port = url.Port
            };
            return newUrl.Uri.ToString().TrimEnd('/');
        }
        #endregion

        #region "InternetProxy"
        /// <summary>
        /// 프록시 셋팅
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        public void SetInternetProxy(string ipAddress, string port)
        {
            RegistryKey registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
            registry.SetValue("ProxyServer", string.Format("{0}:{1}", ipAddress, port));
            registry.SetValue("ProxyEnable", 1);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);

        }

        /// <summary>
        /// 프록시 제거
        /// </summary>

        public void ClearInternetProxy()
        {
            RegistryKey registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);

            registry.SetValue("ProxyServer", "");
            registry.SetValue("ProxyEnable", 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);

        }
        #endregion
    }
}
