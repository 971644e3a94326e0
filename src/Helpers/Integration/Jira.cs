/*
 * Talks to a Jira server's REST API for one logged-in session. LoginAsync tests Basic credentials
 * against the myself resource and, on success, keeps the authenticated HttpClient and the API base
 * URL in fields that every other call reuses. CreateServiceRequestAsync turns a Tuning defect
 * record into an issue-creation body, and GetIssuesByKeyAsync reads an issue back into an
 * EditIssue. Both take a JSON mapping whose values are the server's custom field names, which are
 * swapped in and out of the raw JSON text. LoginAsync must have returned true before either
 * request method or GetFieldASync is called.
 */
using Backend.Helpers.Exceptions;
using Backend.Models;
using Backend.Models.JiraDTO;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using NLog;
using System.Net.Http;

namespace Backend.Helpers.Integration;
public class Jira : IDisposable
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// {0} is the server host and {1} the resource; formatting with an empty {1} gives a base URL
    /// ending in "latest/", to which "issue", "field" or "issue/" plus a key are appended.
    /// </summary>
    private const string QUERY_URL_FORMAT = "https://{0}/rest/api/latest/{1}";
    /// <summary>
    /// Null until a successful LoginAsync, so the request methods need a prior login or they fail
    /// on the null client and rethrow.
    /// </summary>
    private string _baseUrl;
    private CookieContainer _cookies;
    private HttpClient _httpClient;

    private bool IsDisposed = false;

    public Jira()
    {

    }

    public async Task<bool> LoginAsync(string server, string userName, string password)
    {
        try
        {
            // A null or empty server stops before any request; the exception is logged and
            // rethrown by the catch below.
            if (String.IsNullOrEmpty(server))
            {
                throw new BadRequestException("Jira 서버와 Jira 프로젝트 정보가 없습니다. 관리자에게 문의하시기 바랍니다.");
            }

            // The myself resource is requested only to test the credentials; its body is never
            // read.
            string url = string.Format(QUERY_URL_FORMAT, server, "myself");
            string authHeader = CreateBasicAuth(userName, password);

            // Cookies
            HttpClientHandler handler = new HttpClientHandler();
            _cookies = new CookieContainer();
            handler.CookieContainer = _cookies;

            // The Authorization and JSON Accept headers are set as defaults, so every later
            // request through _httpClient carries them without adding its own.
            HttpClient hc = new HttpClient(handler);
            hc.DefaultRequestHeaders.Add("Authorization", authHeader);
            hc.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            HttpResponseMessage hrm = await hc.GetAsync(url);

            // Only 401 counts as a failed login: false is returned and the fields keep their
            // previous values, while any other status stores the client and base URL and yields
            // true.
            if (hrm.StatusCode == HttpStatusCode.Unauthorized)
                return false;

            _baseUrl = String.Format(QUERY_URL_FORMAT, server, "");
            _httpClient = hc;
        }
        catch (Exception ex)
        {
            // Logs only the inner exception's message when there is one, otherwise the message
            // plus stack trace, then rethrows with the original stack; every catch in these
            // classes follows this pattern.
            _logger.Error("Login Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return true;
    }

    /// <summary>
    /// For user "a" and password "b" the joined text "a:b" encodes to "YTpi", giving the header
    /// value "Basic YTpi".
    /// </summary>
    private string CreateBasicAuth(string userName, string password)
    {
        string value = userName + ":" + password;
        byte[] data = System.Text.Encoding.UTF8.GetBytes(value);
        return "Basic " + Convert.ToBase64String(data);
    }

    public async Task<string> CreateServiceRequestAsync(string projectKey, string issueType, Tuning tuning, string jiraMapping)
    {
        string result = string.Empty;
        try
        {
            AddIssue data = new AddIssue();

            data.fields.project.key = projectKey;
            // An Id of "12" gives a summary containing "[12]".
            data.fields.summary = "결함번호[" + tuning.Id + "] 등록";
            data.fields.description = tuning.Description;
            data.fields.issuetype.name = issueType;
            data.fields.labels.Add("TESTMANAGER");
            // "상" maps to priority "1", "중" to "2", and any other value, including null, to "3".
            data.fields.priority.id = tuning.Severity == "상" ? "1" : tuning.Severity == "중" ? "2" : "3";
            data.fields.defecttype = tuning.DefectType;
            data.fields.testyype = tuning.TestType;
            data.fields.defectno = tuning.Id;
            data.fields.reviewer = tuning.Reviewer;
            data.fields.reviewdate = tuning.ReviewDate;

            // Cookies
            HttpClientHandler handler = new HttpClientHandler();
            _cookies = new CookieContainer();
            handler.CookieContainer = _cookies;

            // From here tuning holds the mapping, not the defect: its properties carry the
            // server's custom field names.
            tuning = System.Text.Json.JsonSerializer.Deserialize<Tuning>(jiraMapping);
            string content = System.Text.Json.JsonSerializer.Serialize(data);
            // The placeholder property names written by the serializer, such as "defecttype", are
            // replaced in the JSON text by the mapped field names, so the server receives its own
            // custom field keys.
            content = content.Replace("defecttype", tuning.DefectType).Replace("testyype", tuning.TestType).Replace("cycle", tuning.Cycle).Replace("defectno", tuning.Id)
                             .Replace("reviewer", tuning.Reviewer).Replace("reviewdate", tuning.ReviewDate);

            // Create request body
            HttpContent bodyContent = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
            // The body is returned whatever the status, so the caller gets either the created
            // issue's JSON or the server's error JSON as text.
            HttpResponseMessage response = await _httpClient.PostAsync(_baseUrl + "issue", bodyContent);
            result = await response.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            _logger.Error("CreateServiceRequestAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }
        return result;
    }

    public async Task<List<FieldDetail>> GetFieldASync()
    {
        string url = _baseUrl + "field";

        try
        {
            HttpResponseMessage hrm = await _httpClient.GetAsync(url);
            string result = await hrm.Content.ReadAsStringAsync();
            // The status isn't checked; an error body that isn't a JSON array makes the
            // deserializer throw, which is logged and rethrown.
            List<FieldDetail> results = System.Text.Json.JsonSerializer.Deserialize<List<FieldDetail>>(result);
            return results;
        }
        catch (Exception ex)
        {
            _logger.Error("GetFieldASync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }
    }

    public async Task<EditIssue> GetIssuesByKeyAsync(string key, string jiraMapping)
    {
        string url = _baseUrl + "issue/" + key;
        try
        {
            HttpResponseMessage hrm = await _httpClient.GetAsync(url);
            string result = await hrm.Content.ReadAsStringAsync();
            Tuning tuning = System.Text.Json.JsonSerializer.Deserialize<Tuning>(jiraMapping);
            // Reverses the renaming done on create, turning the server's custom field names back
            // into placeholder names; every mapping value must be non-empty, since Replace throws
            // on a null or empty search string.
            result = result.Replace(tuning.DefectType, "defecttype").Replace(tuning.TestType, "testyype").Replace(tuning.Cycle, "cycle").Replace(tuning.Id, "defectno")
                                .Replace(tuning.Reviewer, "reviewer").Replace(tuning.ReviewDate, "reviewdate");
            // Parsed with Newtonsoft.Json after the renaming, so the custom fields are read under
            // the placeholder names.
            var results = Newtonsoft.Json.JsonConvert.DeserializeObject<EditIssue>(result);
            return results;
        }
        catch (Exception ex)
        {
            _logger.Error("GetIssuesByKeyAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only records disposal; any later call returns at once.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
        if (IsDisposed)
            return;

        IsDisposed = true;
    }
}
