/*
 * Most methods pass requests for stored message-replay records, their counts and the filter values
 * used to search them straight to the injected repository and return its result unchanged. The one
 * method with its own logic, GetApiSpecAsync, takes an EditMessageReplay and fills its RealUrl,
 * TestUrl and Server. It also splits the record's delimited text fields into typed lists: headers,
 * query parameters, form or JSON post data, a formatted raw JSON body, binary file entries and
 * variables. The steps run in a fixed order because header parsing can set ContentType, and the
 * post-data step reads ContentType to choose its branch. Any parse failure is logged and rethrown,
 * so callers get either the full tuple or an exception.
 */
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.MessageReplayDTO;
using Backend.Models.RestBuilderDTO;
using Backend.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend.Services
{
    public class MessageReplayService : IMessageReplayService
    {
        /// <summary>
        /// All storage and lookups go through this repository; the service keeps no state of its
        /// own between calls.
        /// </summary>
        private readonly IMessageReplayRepository _messageReplayRepository;
        private readonly ILogger<MessageReplayService> _logger;
        public MessageReplayService(IMessageReplayRepository messageReplayRepository, ILogger<MessageReplayService> logger)
        {
            _messageReplayRepository = messageReplayRepository;
            _logger = logger;
        }

        /// <summary>
        /// API 자세 등록
        /// </summary>
        /// <returns></returns>
        public async Task<string> AddAsync(EditMessageReplay messageReplay)
        {
            // AddAsync returns whatever string the repository produces for the new record.
            return await _messageReplayRepository.AddAsync(messageReplay);
        }

        /// <summary>
        /// API 자세 삭제
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeleteAsync(string id)
        {
            return await _messageReplayRepository.DeleteAsync(id);
        }

        /// <summary>
        /// API 자세 목록전체 조회
        /// </summary>
        /// <returns></returns>
        public async Task<List<MessageReplayList>> GetAllAync(PaginationFilter filter, MessageReplayTestSearchCriteria searchCriteria)
        {
            return await _messageReplayRepository.GetAllAync(filter, searchCriteria);
        }

        /// <summary>
        /// API Spec 조회
        /// </summary>
        /// <param name="rb"></param>
        /// <returns>파일 생성에 필요한 RequestValues와 RestBuilder</returns>
        Tuple<EditMessageReplay, List<RequestHeader>, List<RequestQueryParam>, List<RequestQueryParam>, string, List<RequestBinary>, List<VariableDetail>> IMessageReplayService.GetApiSpecAsync(EditMessageReplay rb)
        {
            // A null record is rejected before anything is logged, so the "Started" log line
            // appears only for real input.
            if (rb == null)
            {
                throw new ArgumentException("프로젝트 정보가 없습니다.");
            }

            _logger.LogInformation("GetApiSpecAsync : Started");

            // Each output starts empty, so a field that is blank or lacks its separator comes back
            // as an empty list (or an empty rbRawBody), never null.
            List<RequestHeader> rbHeaders = new List<RequestHeader>();
            List<RequestQueryParam> rbParams = new List<RequestQueryParam>();
            List<RequestQueryParam> rbPostDatas = new List<RequestQueryParam>();
            string rbRawBody = string.Empty;
            List<RequestBinary> rbBinarys = new List<RequestBinary>();
            List<VariableDetail> rbVariables = new List<VariableDetail>();

            try
            {
                rb.RealUrl = new Uri(rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));
                rb.TestUrl = new Uri(rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));

                // Server keeps only the scheme, host and port of RealUrl, as built by
                // GetServerInfo.
                rb.Server = GetServerInfo(rb.RealUrl);

                // RequestHeader holds entries joined by '@', each written as "Type:Key:Value". An
                // entry with fewer than three colon-separated pieces throws
                // IndexOutOfRangeException.
                if (!string.IsNullOrEmpty(rb.RequestHeader) && rb.RequestHeader.Contains(":"))
                {
                    if (rb.RequestHeader.Contains("@"))
                    {
                        foreach (var str in rb.RequestHeader.Split('@'))
                        {
                            // When an entry's key is exactly "Content-Type", its value overwrites
                            // rb.ContentType. The post-data step further down depends on that
                            // value.
                            if (str.Split(':')[1].ToString() == "Content-Type")
                            {
                                rb.ContentType = str.Split(':')[2].ToString();
                            }
                            ;
                            RequestHeader hd = new RequestHeader();
                            hd.Type = str.Split(':')[0].ToString();
                            hd.HeaderKey = str.Split(':')[1].ToString();
                            hd.HeaderValue = str.Split(':')[2].ToString();
                            rbHeaders.Add(hd);
                        }
                    }
                    else
                    {
                        // With no '@' present, the whole string is treated as one "Type:Key:Value"
                        // entry and parsed the same way.
                        if (rb.RequestHeader.Split(':')[1].ToString() == "Content-Type")
                        {
                            rb.ContentType = rb.RequestHeader.Split(':')[2].ToString();
                        }
                        ;
                        RequestHeader hd = new RequestHeader();
                        hd.Type = rb.RequestHeader.Split(':')[0].ToString();
                        hd.HeaderKey = rb.RequestHeader.Split(':')[1].ToString();
                        hd.HeaderValue = rb.RequestHeader.Split(':')[2].ToString();
                        rbHeaders.Add(hd);
                    }
                }

                // QueryParam holds entries joined by ',', each written as
                // "Key:Value:Description:Parameterized". All four pieces are required. For
                // example, "page:1:page no:N" gives key "page", value "1", description "page no"
                // and Parameterized "N".
                if (!string.IsNullOrEmpty(rb.QueryParam) && rb.QueryParam.Contains(":"))
                {
                    if (rb.QueryParam.Contains(","))
                    {
                        foreach (var str in rb.QueryParam.Split(','))
                        {
                            RequestQueryParam param = new RequestQueryParam();
                            param.HeaderKey = str.Split(':')[0].ToString();
                            param.HeaderValue = str.Split(':')[1].ToString();
                            param.Description = str.Split(':')[2].ToString();
                            param.Parameterized = str.Split(':')[3].ToString();
                            rbParams.Add(param);
                        }
                    }
                    else
                    {
                        RequestQueryParam param = new RequestQueryParam();
                        param.HeaderKey = rb.QueryParam.Split(':')[0].ToString();
                        param.HeaderValue = rb.QueryParam.Split(':')[1].ToString();
                        param.Description = rb.QueryParam.Split(':')[2].ToString();
                        param.Parameterized = rb.QueryParam.Split(':')[3].ToString();
                        rbParams.Add(param);
                    }
                }

                // The form branch needs ContentType to equal "application/x-www-form-urlencoded"
                // exactly. The data is then read in the same four-piece format as QueryParam.
                if (!string.IsNullOrEmpty(rb.PostDataDb) && rb.PostDataDb.Contains(":") && rb.ContentType == "application/x-www-form-urlencoded")
                {
                    if (rb.PostDataDb.Contains(","))
                    {
                        foreach (var str in rb.PostDataDb.Split(','))
                        {
                            RequestQueryParam param = new RequestQueryParam();
                            param.HeaderKey = str.Split(':')[0].ToString();
                            param.HeaderValue = str.Split(':')[1].ToString();
                            param.Description = str.Split(':')[2].ToString();
                            param.Parameterized = str.Split(':')[3].ToString();
                            rbPostDatas.Add(param);
                        }
                    }
                    else
                    {
                        RequestQueryParam param = new RequestQueryParam();
                        param.HeaderKey = rb.PostDataDb.Split(':')[0].ToString();
                        param.HeaderValue = rb.PostDataDb.Split(':')[1].ToString();
                        param.Description = rb.PostDataDb.Split(':')[2].ToString();
                        param.Parameterized = rb.PostDataDb.Split(':')[3].ToString();
                        rbPostDatas.Add(param);
                    }
                }
                else if (!string.IsNullOrEmpty(rb.PostDataDb) && rb.PostDataDb.Contains(":") && rb.ContentType.Contains("application/json")
                    && (!rb.PostDataDb.Contains("{") && !rb.PostDataDb.Contains("}") && !rb.PostDataDb.Contains("[") && !rb.PostDataDb.Contains("]")))
                {
                    if (rb.PostDataDb.Contains(","))
                    {
                        foreach (var str in rb.PostDataDb.Split(','))
                        {
                            RequestQueryParam param = new RequestQueryParam();
                            param.HeaderKey = str.Split(':')[0].ToString();
                            param.HeaderValue = str.Split(':')[1].ToString();
                            param.Description = str.Split(':')[2].ToString();
                            param.Parameterized = str.Split(':')[3].ToString();
                            rbPostDatas.Add(param);
                        }
                    }
                    else
                    {
                        RequestQueryParam param = new RequestQueryParam();
                        param.HeaderKey = rb.PostDataDb.Split(':')[0].ToString();
                        param.HeaderValue = rb.PostDataDb.Split(':')[1].ToString();
                        param.Description = rb.PostDataDb.Split(':')[2].ToString();
                        param.Parameterized = rb.PostDataDb.Split(':')[3].ToString();
                        rbPostDatas.Add(param);
                    }
                }
                else if (!string.IsNullOrEmpty(rb.PostDataDb) && rb.ContentType.Contains("application/json") && ((rb.PostDataDb.Contains("{") && rb.PostDataDb.Contains("}"))
                    || (rb.PostDataDb.Contains("[") && rb.PostDataDb.Contains("]"))))
                {
                    rbRawBody = JToken.Parse(rb.PostDataDb).ToString(Newtonsoft.Json.Formatting.Indented);
                }

                // BinaryFile holds entries joined by ',', each written as "FileName:FileLocation".
                // Only the first two colon-separated pieces are used.
                if (!string.IsNullOrEmpty(rb.BinaryFile) && rb.BinaryFile.Contains(":"))
                {
                    if (rb.BinaryFile.Contains(","))
                    {
                        foreach (var str in rb.BinaryFile.Split(','))
                        {
                            RequestBinary bin = new RequestBinary();
                            bin.FileName = str.Split(':')[0].ToString();
                            bin.FileLocation = str.Split(':')[1].ToString();
                            rbBinarys.Add(bin);
                        }
                    }
                    else
                    {
                        RequestBinary bin = new RequestBinary();
                        bin.FileName = rb.BinaryFile.Split(':')[0].ToString();
                        bin.FileLocation = rb.BinaryFile.Split(':')[1].ToString();
                        rbBinarys.Add(bin);
                    }
                }
                // Variable holds entries joined by '@', with the pieces of each entry split on '-'
                // as "Type-Name-LeftBoundary-RightBoundary". The test for '-' only checks that the
                // field is non-trivial. An entry with fewer than four pieces throws.
                if (!string.IsNullOrEmpty(rb.Variable) && rb.Variable.Contains("-"))
                {
                    if (rb.Variable.Contains("@"))
                    {
                        foreach (var str in rb.Variable.Split('@'))
                        {
                            VariableDetail var = new VariableDetail();
                            var.Type = str.Split('-')[0].ToString();
                            var.Name = str.Split('-')[1].ToString();
                            var.LeftBoundary = str.Split('-')[2].ToString();
                            var.RightBoundary = str.Split('-')[3].ToString();
                            rbVariables.Add(var);
                        }
                    }
                    else
                    {
                        VariableDetail var = new VariableDetail();
                        var.Type = rb.Variable.Split('-')[0].ToString();
                        var.Name = rb.Variable.Split('-')[1].ToString();
                        var.LeftBoundary = rb.Variable.Split('-')[2].ToString();
                        var.RightBoundary = rb.Variable.Split('-')[3].ToString();
                        rbVariables.Add(var);
                    }
                }
            }
            catch (Exception ex)
            {
                // Because + binds tighter than ??, the inner exception's message is logged if
                // there is one. Otherwise the outer message is logged together with the stack
                // trace.
                _logger.LogError("GetApiSpecAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetApiSpecAsync : Failed");
                // The bare throw keeps the original stack trace. The "Ended" log and the return
                // below are skipped, so no partly filled tuple escapes.
                throw;
            }

            _logger.LogInformation("GetApiSpecAsync : Ended");
            // The tuple order matches the interface signature, so callers read it as Item1 through
            // Item7. Item1 is the same rb object that was passed in, now changed.
            return Tuple.Create(rb, rbHeaders, rbParams, rbPostDatas, rbRawBody, rbBinarys, rbVariables);
        }

        /// <summary>
        /// 서버정보 조회
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetServerInfo(Uri url)
        {
            // A null url raises NotFoundException rather than ArgumentException. GetApiSpecAsync
            // always passes the RealUrl it has just built, so that path never sends null.
            if (url == null)
            {
                throw new NotFoundException("url 정보가 없습니다.");
            }
            UriBuilder builder = new UriBuilder();
            builder.Scheme = url.Scheme;
            builder.Host = url.Host;
            builder.Port = url.Port;

            return builder.Uri.ToString().TrimEnd('/');
        }

        /// <summary>
        /// API 자세 조회
        /// </summary>
        /// <returns></returns>
        public async Task<EditMessageReplay> GetByIdAsync(string id)
        {
            // The repository's record comes back unchanged. Run it through
            // IMessageReplayService.GetApiSpecAsync to get its URLs and parsed lists.
            return await _messageReplayRepository.GetByIdAsync(id);
        }

        /// <summary>
        /// API 자세 목록전체 갯수 조회
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetCountAsync(MessageReplayTestSearchCriteria searchCriteria)
        {
            return await _messageReplayRepository.GetCountAsync(searchCriteria);
        }

        /// <summary>
        /// Message List IP Address 조회
        /// </summary>
        /// <param name="execDate">실행일자</param>
        /// <returns></returns>
        public async Task<List<string>> GetIpAddressAsync(string execDate)
        {
            // The IP address, run id and tester lookups all take the same execDate and return
            // lists of strings from the repository.
            return await _messageReplayRepository.GetIpAddressAsync(execDate);
        }

        /// <summary>
        /// API 자세 목록전체 조회
        /// </summary>
        /// <returns></returns>
        public async Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetMessageReplayAllAync(string runId)
        {
            // Returns the repository's pair for one run: a list of RestBuilder entries and a
            // string-to-string dictionary.
            return await _messageReplayRepository.GetMessageReplayAllAync( runId);
        }

        /// <summary>
        /// Message List Id 조회
        /// </summary>
        /// <param name="execDate">실행일자</param>
        /// <returns></returns>
        public async Task<List<string>> GetRunIdAsync(string execDate)
        {
            return await _messageReplayRepository.GetRunIdAsync(execDate);
        }

        /// <summary>
        /// Message List Tester 조회
        /// </summary>
        /// <param name="execDate">실행일자</param>
        /// <returns></returns>
        public async Task<List<string>> GetTesterAsync(string execDate)
        {
            return await _messageReplayRepository.GetTesterAsync(execDate);
        }

        /// <summary>
        /// API 자세 수정
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateAsync(string id, RestBuilder model)
        {
            // The update takes a RestBuilder model, while AddAsync takes an EditMessageReplay. The
            // repository's bool result is returned as is.
            return await _messageReplayRepository.UpdateAsync(id, model);
        }
    }
}
