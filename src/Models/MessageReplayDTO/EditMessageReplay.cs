/*
 * Models message replay tests: one full test step record, a list row, search criteria and a
 * recording filter. EditMessageReplay keeps the request pieces (URLs, headers, query, body,
 * method, variables, verification) next to the run outcome. The parameterless constructor keeps
 * the property defaults, while the full constructor assigns every argument exactly as given.
 */
using System;
using static Backend.Helpers.Util;

namespace Backend.Models.MessageReplayDTO
{
    public class EditMessageReplay
    {
        /// <summary>
        /// Sets every property except TestUrl, UpdatedDate, ContentType and Server, which stay
        /// null. The arguments overwrite the defaults of StepNo, ApiType and Status, so passing
        /// null for these leaves them null rather than "0" or the TestStatus.미수행 name.
        /// </summary>
        public EditMessageReplay(string id, string ipAddr, string tester, string execDate, string step, string stepno, string apiType, string url, 
                                    Uri baseUri, Uri realUrl, string requestHeader, string queryParam, string postDataDb, string binaryfile, string method, 
                                    string paramData, string variable, string verification, string status, string runId, string response, string testResult)
        {
            Id = id;
            IpAddr = ipAddr;
            Tester = tester;
            ExecDate = execDate;
            Step = step;
            StepNo = stepno;
            ApiType = apiType;
            Url = url;
            BaseUri = baseUri;
            RealUrl = realUrl;
            RequestHeader = requestHeader;
            QueryParam = queryParam;
            PostDataDb = postDataDb;
            BinaryFile = binaryfile;
            Method = method;
            ParamData = paramData;
            Variable = variable;
            Verification = verification;
            Status = status;
            RunId = runId;
            Response = response;
            TestResult = testResult;
        }
    
        public EditMessageReplay()
        {
        }

        public string Id { get; set; }
        public string IpAddr { get; set; }
        public string Tester { get; set; }
        public string ExecDate { get; set; }
        public string Step { get; set; }
        public string StepNo { get; set; } = "0";
        public string ApiType { get; set; } = "본처리";
        /// <summary>
        /// Holds the enum member name as text, so any comparison against it must use the same
        /// ToString form.
        /// </summary>
        public string Status { get; set; } = TestStatus.미수행.ToString();

        public string Url { get; set; }
        public Uri BaseUri { get; set; }
        public Uri RealUrl { get; set; }
        public Uri TestUrl { get; set; }
        public string RequestHeader { get; set; }
        public string QueryParam { get; set; }
        public string PostDataDb { get; set; }
        public string BinaryFile { get; set; }
        public string Method { get; set; }
        public string ParamData { get; set; }
        public string Variable { get; set; }
        public string Verification { get; set; }
        
        public string RunId { get; set; }
        public string Response { get; set; }
        public string TestResult { get; set; }
        public string UpdatedDate { get; set; }
        public string ContentType { get; set; }
        public string Server { get; set; }
    }
    
    public class MessageReplayList : IDisposable
    {
        /// <summary>
        /// Defaults to "0" so a new row carries an id text before a real one is assigned.
        /// </summary>
        public string Id { get; set; } = "0";
        public string RunId { get; set; }
        public string Step { get; set; }
        public string StepNo { get; set; }
        public string IpAddr { get; set; }
        public string Tester { get; set; }
        public string ExecDate { get; set; }
        public string Url { get; set; }
        public string Method { get; set; }
        public string UpdatedDate { get; set; }
        public string Status { get; set; }
        public string AvgTime { get; set; }
        
        /// <summary>
        /// Marks the object as disposed and tells the runtime not to call a finalizer for it; a
        /// second call does nothing because of the flag check.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        // 외부 리소스를 사용하지 않기 때문에 별다른 로직은 추가하지 않아도 된다
        // 하지만 패턴을 완성하는 의미에서 작성해두는것이 좋을 수 있다
        private bool IsDisposed = false;

        /// <summary>
        /// Derived classes can override this to release their own resources; the isDisposing
        /// argument is not read here.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            // 이미 Dispose가 완료된 상태라면 반환
            if (IsDisposed) return;
            
            IsDisposed = true;
        }
    }

    public class MessageReplayTestSearchCriteria
    {
        public string RunId { get; set; }
        public string IpAddr { get; set; }
        public string Tester { get; set; }
    }
    
    public class RecordingFilter
    {
        /// <summary>
        /// Extensions excluded by default, as one comma-separated text; the inclusion and URL
        /// filters start as null.
        /// </summary>
        public string ContentExclusion { get; set; } = "gif,jpg,png,js,css,html,htm,dll";
        public string ContentInclusion { get; set; }
        public string UrlInclusion { get; set; }
        public string UrlExclusion { get; set; }
    }
}
