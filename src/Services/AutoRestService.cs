/*
 * Builds REST test definitions from a Swagger or OpenAPI file by running the AutoRest code
 * generator and reading the C# client it writes. SetUpAutoRest installs Node.js from a bundled MSI
 * when the user profile has no .autorest folder, then calls NodeJsSetup_Exited to install a pinned
 * AutoRest package through cmd.exe. RunAutoRestAsync checks the input file and its spec version,
 * clears the temp output folder, runs AutoRest through a shell and, if nothing reached standard
 * error, calls AutoRestProcess_Exited. That method reads the generated client line by line into
 * lists that line up by position, upserts one service per operation, and adds a RestBuilder
 * holding a serialized log/entries/request JSON document when none exists yet. RetrieveDtoInfo and
 * RetrieveSubDtoInfo call each other to turn generated model constructors into placeholder JSON,
 * and RetrieveEnum reads enum values back from the input file whose path RunAutoRestAsync stores
 * in _jsonFile.
 */
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Models;
using Backend.Models.SystemDTO;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Header = Backend.Models.SystemDTO.Header;
using QueryString = Backend.Models.SystemDTO.QueryString;

namespace Backend.Services
{
    /// <summary>
    /// The only state kept between calls is _jsonFile, written by RunAutoRestAsync and read by
    /// RetrieveEnum, so calls that overlap on one instance share that path; the generated files
    /// also live in one fixed temp folder under the web root that every run deletes and rewrites.
    /// </summary>
    public class AutoRestService : IAutoRestService
    {
        private readonly ILogger<AutoRestService> _logger;
        private readonly IServiceService _serviceService;
        private readonly IRestBuilderService _restBuilderService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IMapper _mapper;
        /// <summary>
        /// Path of the spec file from the latest RunAutoRestAsync call; RetrieveEnum depends on it,
        /// so RetrieveEnum only works after RunAutoRestAsync has set it in the same instance.
        /// </summary>
        private string _jsonFile = string.Empty;

        public AutoRestService(ILogger<AutoRestService> logger, IServiceService svcService, IRestBuilderService restBuilderService, IWebHostEnvironment webHostEnvironment, IMapper mapper)
        {
            _logger = logger;
            _serviceService = svcService;
            _restBuilderService = restBuilderService;
            _webHostEnvironment = webHostEnvironment;
            _mapper = mapper;
        }

        /// <summary>
        /// Returns an empty string when the .autorest folder already exists, because then nothing
        /// is installed; otherwise it runs the Node.js MSI, waits for it, and returns whatever
        /// NodeJsSetup_Exited returns. Any exception is logged and rethrown unchanged.
        /// </summary>
        public string SetUpAutoRest()
        {
            _logger.LogInformation("SetUpAutoRest : Started");
            string nodeJsMessage = string.Empty;

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();

                using (Process process_ = new Process())
                {
                    // The user profile path and folder name are joined with a backslash, so this
                    // check uses Windows path syntax; the folder existing is the only test for
                    // skipping the install.
                    DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\.autorest");

                    if (!di.Exists)
                    {
                        // StartInfo is given the psi object before its properties are set; this
                        // works because ProcessStartInfo is a reference type, so the settings
                        // below are the ones Start reads.
                        process_.StartInfo = psi;
                        psi.FileName = "msiexec";
                        psi.RedirectStandardOutput = true;
                        psi.UseShellExecute = false;
                        psi.WindowStyle = ProcessWindowStyle.Normal;
                        process_.EnableRaisingEvents = false;
                        psi.Verb = "runas"; // 관리자 모드 실행하며 클릭을 하지않아도 됌
                        // The MSI path is wrapped in quotes so a web root path with spaces still
                        // reaches msiexec as one argument after the /i install switch.
                        psi.Arguments = $"/i \"{_webHostEnvironment.WebRootPath}\\template\\program\\node-v18.14.2-x64.msi\"";
                        _logger.LogInformation("psi.Arguments :" + psi.Arguments);
                        process_.Start();
                        // Blocking until the installer exits ensures the npm step below runs only
                        // after Node.js has been installed.
                        process_.WaitForExit();

                        // Only the install path gets a message from the npm step; when the folder
                        // already exists the method returns the initial empty string.
                        nodeJsMessage = NodeJsSetup_Exited();
                    }
                }
            }
            catch (Exception ex)
            {
                // Because ?? binds more loosely than +, this logs only the inner exception's
                // message when there is one, and otherwise the outer message followed by the stack
                // trace; the bare throw then keeps the original stack for the caller.
                _logger.LogError("SetUpAutoRest Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("SetUpAutoRest : Failed");
                throw;
            }

            return nodeJsMessage;
        }

        /// <summary>
        /// NodeJS Setup - Update - autorest(3.0.6274) 
        /// </summary>
        public string NodeJsSetup_Exited()
        {
            // rtnawait is never assigned, so the result is always either an empty string or
            // exactly "Error : "; a caller can only tell the two apart by that prefix.
            _logger.LogInformation("NodeJsSetup_Exited : Started");
            string rtnawait = string.Empty;

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();

                using (Process process_ = new Process())
                {
                    process_.StartInfo = psi;
                    // Runs an interactive cmd.exe whose standard input is redirected, so each
                    // WriteLine below is executed as a command line in that one session.
                    psi.FileName = "cmd.exe";
                    psi.CreateNoWindow = true;
                    psi.RedirectStandardInput = true;
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true; //hide output in cmd window..our code will handle it
                    psi.UseShellExecute = false;
                    psi.Verb = "runas";
                    psi.WindowStyle = ProcessWindowStyle.Normal;

                    process_.Start();
                    // nodevars.bat runs first to set up the Node.js environment for this cmd
                    // session; both commands use absolute paths under the default Node.js install
                    // folder, so they don't depend on the PATH of this process.
                    process_.StandardInput.WriteLine(@"""C:\Program Files\nodejs\nodevars.bat""");
                    // Pins the same AutoRest version that the non-Windows branch of
                    // RunAutoRestAsync asks for with --version.
                    process_.StandardInput.WriteLine(@"""C:\Program Files\nodejs\npm.cmd"" install -g autorest --version=3.0.6274"); // 3.0 
                    process_.StandardInput.WriteLine("autorest --version"); // 3.0 
                    // Closing standard input sends end-of-file, so cmd exits after the last
                    // command; without it cmd would keep waiting for input and ReadToEnd below
                    // would not return.
                    process_.StandardInput.Close();

                    using (StreamReader reader = process_.StandardOutput)
                    {
                        // Any text on standard output ends the method here with the empty result,
                        // before standard error is read and before WaitForExit runs; the using
                        // block still disposes the process.
                        string message = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(message))
                            return rtnawait;
                    }

                    using (StreamReader reader = process_.StandardError)
                    {
                        string message = reader.ReadToEnd();

                        // Only reached when standard output was empty; any standard error text
                        // then returns the "Error : " prefix.
                        if (!string.IsNullOrEmpty(message))
                            return "Error : " + rtnawait;
                    }

                    process_.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("NodeJsSetup_Exited Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("NodeJsSetup_Exited : Failed");
                throw;
            }

            _logger.LogInformation("NodeJsSetup_Exited : Ended");

            return rtnawait;
        }

        /// <summary>
        /// Expects version to be the major spec version found in the file (2 for Swagger, 3 for
        /// OpenAPI). Returns AutoRest's standard output, or "Error : " plus its standard error; bad
        /// input throws ArgumentException or BizException before any process starts, and those
        /// checks sit outside the try, so they are not logged as failures.
        /// </summary>
        public async Task<string> RunAutoRestAsync(string projectName, string jsonFile, int version)
        {
            _logger.LogInformation("RunAutoRest : Started");
            string output = string.Empty;
            // Stored before validation so RetrieveEnum can later read the enum values from this
            // same file.
            _jsonFile = jsonFile;

            // The existence check runs first, so a missing file fails here before the path is
            // checked for characters.
            if (!System.IO.File.Exists(jsonFile))
            {
                _logger.LogError("jsonFile Not Exists: " + jsonFile);
                throw new ArgumentException("대상 파일이 없습니다.");
            }

            // The path is placed unquoted into a shell command line below, so characters that cmd
            // or bash treat as operators, quoting or variable syntax, and any control character,
            // are rejected here.
            if (jsonFile.IndexOfAny(new[] { '"', '&', '|', '<', '>', '^', '%', ';', '`', '$' }) >= 0 || jsonFile.Any(char.IsControl))
            {
                _logger.LogError("jsonFile Invalid: " + jsonFile);
                throw new ArgumentException("파일 경로에 허용되지 않는 문자가 있습니다.");
            }

            // Reads every line up front because the version check below inspects fixed lines; a
            // file with fewer than two lines makes lines[1] throw IndexOutOfRangeException.
            string[] lines = System.IO.File.ReadAllLines(jsonFile, System.Text.Encoding.Default);

            // 해당아래는 오픈Api 공식 문서 자동 인터페이스 추가하는 작업에 대해서만 진행합니다. (오픈API3.0.1, Swagger2.0)
            if (jsonFile.Contains(".json") && (lines[1].Contains("swagger") || lines[1].Contains("openapi")))
            {
                // Expects the second line to be indented with exactly two spaces, for example
                // "swagger": "2.0", where the opening quote of the value sits at index 13 and the
                // digit 2 at index 14; "openapi" has the same length, so "openapi": "3.0.1" gives
                // 3. A different layout gives another character, and int.Parse throws
                // FormatException if that character is not a digit.
                string ver = lines[1].ToString().Substring(14, 1);

                if (version != int.Parse(ver))
                    throw new BizException("파일내 스펙 정보는 v" + ver + "입니다.");
            }
            else if (jsonFile.Contains(".yaml") && (lines[0].Contains("swagger") || lines[1].Contains("openapi")))
            {
                // For YAML the major version is read at index 10 of the second line, for example
                // openapi: "3.0.1" where the opening quote is at index 9 and the digit 3 at index
                // 10; the value must be quoted for the digit to land there.
                string ver = lines[1].ToString().Substring(10, 1);

                if (version != int.Parse(ver))
                    throw new BizException("파일내 스펙 정보는 v" + ver + "입니다.");
            }
            else
            {
                // Any file that isn't .json or .yaml, or whose header lines don't mention swagger
                // or openapi, is rejected before AutoRest runs.
                throw new BizException("입력 파일이 Swagger에서 생성된 파일이 아닙니다.");
            }

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();

                using (Process process_ = new Process())
                {
                    process_.StartInfo = psi;
                    // Chooses the shell by OS: Windows runs a bundled batch script through
                    // cmd.exe, other systems call autorest from bash.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        psi.FileName = "cmd.exe";
                    }
                    else
                    {
                        psi.FileName = "/bin/bash";
                    }

                    psi.CreateNoWindow = true;
                    psi.UseShellExecute = false;
                    psi.RedirectStandardInput = true;
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true; //hide output in cmd window..our code will handle it
                    psi.WindowStyle = ProcessWindowStyle.Normal;
                    process_.EnableRaisingEvents = false;
                    psi.Verb = "runas"; // 관리자 모드 실행하며 클릭을 하지않아도 됌

                    // Empties the temp output folder first, so AutoRestProcess_Exited only finds
                    // files produced by this run.
                    FileMgmt.FolderDelete(Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp"), false);

                    process_.Start();
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // The batch script gets three positional arguments in this order: input
                        // file, spec version and output folder.
                        process_.StandardInput.WriteLine($"{Path.Combine(_webHostEnvironment.WebRootPath, "template", "program", "autorest.bat")} {jsonFile} {version} {Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp")}"); // Windows 버전
                        // Closing standard input lets the shell exit after this single command, so
                        // WaitForExit can return.
                        process_.StandardInput.Close();
                    }
                    else
                    {
                        process_.StandardInput.WriteLine($@" -c ""autorest --input-file={jsonFile} --csharp --v{version} --output-folder={Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest","temp")} --namespace=AutoRest --version=3.0.6274"""); // unix 버전
                        process_.StandardInput.Close();
                    }

                    process_.WaitForExit();

                    using(StreamReader reader = process_.StandardOutput)
                    {
                        string message = reader.ReadToEnd();

                        // Standard output becomes the method's return value when processing
                        // succeeds.
                        if (!string.IsNullOrEmpty(message))
                        {
                            Console.WriteLine("AutoRest Output : " + message);
                            _logger.LogInformation("AutoRest Output : " + message);
                            output = message;
                        }
                    }
                    
                    using (StreamReader reader = process_.StandardError)
                    {
                        string message = reader.ReadToEnd();
                        // Any text on standard error counts as failure: the error is returned with
                        // an "Error : " prefix and AutoRestProcess_Exited is skipped, so no
                        // services or requests are registered for this run.
                        if (!string.IsNullOrEmpty(message))
                        {
                            Console.WriteLine("AutoRest Error : " + message);
                            _logger.LogError("AutoRest Error : " + message);
                            return "Error : "+message;
                        }
                    }

                    // Post-processing starts only after the process has exited and standard error
                    // was empty, so the generated files are complete.
                    await AutoRestProcess_Exited(projectName);

                    return output;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("RunAutoRest Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("RunAutoRest : Failed");
                throw;
            }
        }

        /// <summary>
        /// AutoRest 자동 생성완료 후 처리
        /// </summary>
        public async Task<bool> AutoRestProcess_Exited(string projectName)
        {
            // Throws NotFoundException when the temp folder is missing. Otherwise it picks one
            // generated client file, scans it into lists of summaries, operation names, parameter
            // lists, URLs and HTTP methods, then for each operation upserts a service and adds a
            // RestBuilder record if none exists. Returns true on success; any failure is logged
            // and rethrown.
            _logger.LogInformation("AutoRestProcess_Exited : Started");

            if (!Directory.Exists(Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp")))
            {
                throw new NotFoundException(Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp") + " 디렉토리가 없습니다. 확인바랍니다.");
            }

            // GetFiles is not recursive, so only top-level .cs files are listed and the Models
            // subfolder is left to RetrieveDtoInfo.
            string[] classFiles = Directory.GetFiles(Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp"), "*.cs");
            string file = string.Empty;
            List<string> summaries = new List<string>();
            List<string> operations = new List<string>();
            List<string> urls = new List<string>();
            List<string> methods = new List<string>();
            List<string> inputs = new List<string>();
            string BaseUri = string.Empty;
            StringBuilder sbJsonData = new StringBuilder();
            StringBuilder sbQueryParam = new StringBuilder();
            int maxId = 0;
            int seq = 0;

            try
            {
                // Skips code-model-v1 files, files whose full path starts with the temp folder
                // followed by I, and files containing Extensions.cs; if several remain, the last
                // one in GetFiles order wins. If none remain, file stays empty and ReadAllLines
                // below throws.
                foreach (var item in classFiles)
                {
                    if (!item.Contains("code-model-v1") && !item.StartsWith(Path.Combine(Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp"), "I")) && !item.Contains("Extensions.cs"))
                    {
                        file = item;
                    }
                }

                List<string> lines = File.ReadAllLines(file, System.Text.Encoding.UTF8).ToList();

                for (int i = 0; i <= lines.Count - 1; i++)
                {
                    // Takes the next line from index 12 onward: for "        /// Gets pets" (8
                    // spaces plus "/// "), that yields "Gets pets". Every summary in the file is
                    // collected in order, not just those on operations, which is why an offset of
                    // 11 is used below.
                    if (lines[i].Contains("/// <summary>"))
                    {
                        summaries.Add(lines[i + 1].Substring(12, lines[i + 1].Length - 12));
                    }             
                    if (lines[i].Contains("BaseUri = new System.Uri"))
                    {
                        BaseUri = lines[i].Substring(38, (lines[i].Length-3 - 38));
                    }
                    if (lines[i].Contains("public async Task<HttpOperationResponse") && !lines[i].Contains("WithHttpMessagesAsync(Dictionary"))
                    {
                        // For "public async Task<HttpOperationResponse<Pet>>
                        // GetPetWithHttpMessagesAsync(long petId, Dictionary<..." the first "> "
                        // is the one after ">>", so the name is "GetPet"; the parameter text
                        // starts after "(" and stops 3 characters before "Dictionary", leaving
                        // "long petId" without the ", " separator.
                        operations.Add(lines[i].Substring(lines[i].IndexOf("> ") + 2, lines[i].IndexOf("WithHttpMessagesAsync") - lines[i].IndexOf("> ") - 2));
                        inputs.Add(lines[i].Substring(lines[i].IndexOf("(") + 1, lines[i].IndexOf("Dictionary") - lines[i].IndexOf("(") - 3));
                    }
                    else if (lines[i].Contains("public async Task<HttpOperationResponse") && lines[i].Contains("WithHttpMessagesAsync(Dictionary"))
                    {
                        // An operation whose first parameter is the headers Dictionary has no
                        // inputs; an empty string is still added so inputs stays aligned with
                        // operations by index.
                        operations.Add(lines[i].Substring(lines[i].IndexOf("> ") + 2, lines[i].IndexOf("WithHttpMessagesAsync") - lines[i].IndexOf("> ") - 2));
                        inputs.Add(string.Empty);
                    }
                    if (lines[i].Contains("System.Uri(_baseUrl + (_baseUrl.EndsWith"))
                    {
                        // Takes the segment after the seventh double quote on the generated line
                        // that appends the relative path to _baseUrl, which is the path literal
                        // stored per operation.
                        urls.Add(lines[i].Split('"')[7].ToString());
                    }
                    if (lines[i].Contains("_httpRequest.Method"))
                    {
                        // Takes the text between the first pair of quotes, so new
                        // HttpMethod("GET") yields GET. The log line below indexes the last
                        // operation and URL, so it throws ArgumentOutOfRangeException if a method
                        // line appears before any operation or URL line was recorded.
                        methods.Add(lines[i].Split('"')[1].ToString());
                        _logger.LogInformation($"AutoRestProcess_Exited : steps : {operations[operations.Count - 1]}, inputs : {inputs[operations.Count - 1]}, urls : {urls[urls.Count - 1]}, methods : {methods[methods.Count - 1]}");
                    }  
                }

                // The nth operation is matched with the nth input, URL and method through seq, so
                // the scan above must find exactly one of each per operation, in the same order.
                foreach (var operation in operations)
                {
                    string paramType = string.Empty;
                    string paramName = string.Empty;
                    string paramDescription = string.Empty;
                    string postDataDb = string.Empty;
                    string queryParam = string.Empty;
                    string binaryFile = string.Empty;
                    // New request objects are made and both builders cleared for each operation,
                    // so no parameters or body text carry over from the previous one.
                    HttpRoot httpRoot = new HttpRoot();
                    Entry entry = new Entry();
                    Request request = new Request();
                    sbQueryParam.Clear();
                    sbJsonData.Clear();
                    string description = string.Empty;

                    // Summaries are used only when there are exactly 11 more of them than
                    // operations; then operation n takes summaries[n + 11]. For example, 5
                    // operations and 16 summaries give operation 0 the summary at index 11. Any
                    // other count falls back to the operation name.
                    if (summaries.Count == operations.Count + 11)
                    {
                        description = summaries[seq + 11];
                    }
                    else
                    {
                        description = operation;
                    }

                    // A return of 0 means no service with this operation name exists in the
                    // project yet, so running again on the same spec updates the existing services
                    // instead of adding duplicates.
                    maxId = await _serviceService.GetBySvcIdAsync(projectName, operation);

                    if (maxId == 0)
                    {
                        // The new service carries the operation name and its description; AddAsync
                        // returns the id used for the RestBuilder lookup and record below.
                        Service service = new Service("0", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "중","N", string.Empty, string.Empty, operation, description);
                        maxId = await _serviceService.AddAsync(projectName, service);
                    }
                    else
                    {
                        // For an existing service only the name is refreshed with the current
                        // description before saving.
                        var service = await _serviceService.GetByIdAsync(maxId.ToString());
                        {
                            if (service != null)
                            {
                                service.SvcName = description;
                                var model = _mapper.Map<Service>(service);

                                await _serviceService.SaveAsync(model);
                            }
                        }
                        
                    }

                    // Picks one of four paths by parameter count (several, one, none) and, within
                    // the first two, by whether the request can carry a body: a non-GET method
                    // whose URL has no {} path placeholders.
                    if (inputs[seq].Contains(","))
                    {
                        // In this branch a parameter named dto or body becomes the JSON body or
                        // binary marker, and every other parameter becomes a query entry.
                        if (methods[seq].Trim() != "GET" && !urls[seq].Trim().Contains("{") && !urls[seq].Contains("}"))
                        {
                            foreach (var input in inputs[seq].Trim().Split(','))
                            {
                                // The type is the first word with a trailing ? removed, and the
                                // name is the second word: "int? page" gives type int and name
                                // page.
                                paramType = input.Trim().Split(' ')[0].ToString().Contains("?") ? input.Trim().Split(' ')[0].ToString().Substring(0, input.Trim().Split(' ')[0].ToString().Length - 1) : input.Trim().Split(' ')[0].ToString();
                                paramName = input.Trim().Split(' ')[1].ToString();

                                // A string-list body is written as a single "body":
                                // "IList<string>" pair holding the type name, not a generated
                                // example.
                                if (paramType.StartsWith("IList<string>") && (paramName == "dto" || paramName == "body" ))
                                {
                                    sbJsonData.Append(string.Format("\"{0}\": \"{1}\",", paramName, paramType));
                                }
                                else if (paramType.StartsWith("IList<") && !paramType.Contains("IList<string>") && (paramName == "dto" || paramName == "body"))
                                {
                                    // A list of models becomes a JSON array holding one
                                    // placeholder object for the element type.
                                    sbJsonData.Append(string.Format("[{0}]", RetrieveDtoInfo(paramType)));
                                }
                                else if (!paramType.StartsWith("IList<") && !paramType.StartsWith("string") && (paramName == "dto" || paramName == "body"))
                                {
                                    sbJsonData.Append(string.Format("{0}", RetrieveDtoInfo(paramType)));
                                }
                                else if (!paramType.StartsWith("IList<") && paramType.StartsWith("string") && (paramName == "dto" || paramName == "body"))
                                {
                                    // A string body is treated as a binary file upload; binaryFile
                                    // is stored in the RestBuilder record instead of JSON text.
                                    binaryFile = "<string>";
                                }
                                else
                                {
                                    // Query entries use name:value:comment:parameter plus a comma,
                                    // so int page becomes "page:0:<int>:N/A,". Types not listed
                                    // here add nothing.
                                    if (paramType == "long")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<long>", "N/A"));
                                    }
                                    else if (paramType == "int")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<int>", "N/A"));
                                    }
                                    else if (paramType == "double")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<double>", "N/A"));
                                    }
                                    else if (paramType == "string")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, string.Empty, "<string>", "N/A"));
                                    }
                                    else if (paramType == "System.DateTime")
                                    {
                                        // DateTime parameters get an empty value and the
                                        // ${curDateTime} token in the comment slot instead of a
                                        // fixed value.
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, string.Empty, "${curDateTime}", "N/A"));
                                    }
                                    else if (paramType == "bool")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, true, "<bool>", "N/A"));
                                    }
                                }
                            }

                            if (sbQueryParam.Length > 0)
                            {
                                // Drops the final comma: "page:0:<int>:N/A,size:0:<int>:N/A,"
                                // becomes "page:0:<int>:N/A,size:0:<int>:N/A", so the later
                                // Split(',') yields no empty entry.
                                queryParam = sbQueryParam.ToString().Substring(0, (sbQueryParam.ToString().Length - 1));
                            }

                            if (sbJsonData.Length > 0)
                            {
                                postDataDb = sbJsonData.ToString();
                            }
                        }
                        else
                        {
                            // GET requests and URLs with path placeholders land here; a dto or
                            // body model still becomes JSON text, and string lists become query
                            // entries.
                            foreach (var input in inputs[seq].Split(','))
                            {
                                paramType = input.Trim().Split(' ')[0].ToString().Contains("?") ? input.Trim().Split(' ')[0].ToString().Substring(0, input.Trim().Split(' ')[0].ToString().Length - 1) : input.Trim().Split(' ')[0].ToString();
                                paramName = input.Trim().Split(' ')[1].ToString();

                                if (paramType.StartsWith("IList<string>") && (paramName != "dto" && paramName != "body"))
                                {
                                    // The value slot holds the allowed enum values from the spec
                                    // joined with "/", for example available/pending/sold, with N
                                    // as the parameter flag.
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, RetrieveEnum(paramName), paramType, "N"));
                                }
                                else if (!paramType.StartsWith("IList<") && !paramType.StartsWith("string") && (paramName == "dto" || paramName == "body"))
                                {
                                    // Each model body is followed by a space, so a second model
                                    // parameter would be appended to the same text.
                                    sbJsonData.Append(string.Format("{0} ", RetrieveDtoInfo(paramType)));
                                }
                                else if (!paramType.StartsWith("IList<") && paramType.StartsWith("string") && (paramName == "dto" || paramName == "body"))
                                {
                                    binaryFile = "<string>";
                                }
                                else
                                {
                                    if (paramType == "long")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<long>", "N/A"));
                                    }
                                    else if (paramType == "int")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<int>", "N/A"));
                                    }
                                    else if (paramType == "double")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<double>", "N/A"));
                                    }
                                    else if (paramType == "string")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, string.Empty, "<string>", "N/A"));
                                    }
                                    else if (paramType == "System.DateTime")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, string.Empty, "${curDateTime}", "N/A"));
                                    }
                                    else if (paramType == "bool")
                                    {
                                        sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, true, "<bool>", "N/A"));
                                    }
                                }
                            }

                            if (sbQueryParam.Length > 0)
                            {
                                queryParam = sbQueryParam.ToString().Substring(0, (sbQueryParam.ToString().Length - 1));
                            }

                            if (sbJsonData.Length > 0)
                            {
                                postDataDb = sbJsonData.ToString();
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(inputs[seq]) && !inputs[seq].Contains(","))
                    {
                        // Single-parameter case; it follows the same body rules as the
                        // multi-parameter branch above, with the body test applied to the one
                        // input.
                        if (methods[seq] != "GET" && !urls[seq].Contains("{") && !urls[seq].Contains("}"))
                        {
                            paramType = inputs[seq].Trim().Split(' ')[0].ToString().Contains("?") ? inputs[seq].Trim().Split(' ')[0].ToString().Substring(0, inputs[seq].Trim().Split(' ')[0].ToString().Length - 1) : inputs[seq].Trim().Split(' ')[0].ToString();
                            paramName = inputs[seq].Trim().Split(' ')[1].ToString();

                            if (paramType.StartsWith("IList<") && (paramName == "dto" || paramName == "body"))
                            {
                                sbJsonData.Append(string.Format("[{0}]", RetrieveDtoInfo(paramType)));
                            }
                            else if (!paramType.StartsWith("IList<") && !paramType.StartsWith("string") && (paramName == "dto" || paramName == "body"))
                            {
                                sbJsonData.Append(string.Format("{0}", RetrieveDtoInfo(paramType)));
                            }
                            else if (!paramType.StartsWith("IList<") && paramType.StartsWith("string") && (paramName == "dto" || paramName == "body"))
                            {
                                binaryFile = "<string>";
                            }
                            else
                            {
                                if (paramType == "long")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<long>", "N/A"));
                                }
                                else if (paramType == "int")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<int>", "N/A"));
                                }
                                else if (paramType == "double")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, 0, "<double>", "N/A"));
                                }
                                else if (paramType == "string")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, string.Empty, "<string>", "N/A"));
                                }
                                else if (paramType == "System.DateTime")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, string.Empty, "${curDateTime}", "N/A"));
                                }
                                else if (paramType == "bool")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3},", paramName, true, "<bool>", "N/A"));
                                }
                            }

                            if (sbQueryParam.Length > 0)
                            {
                                queryParam = sbQueryParam.ToString();
                            }

                            if (sbJsonData.Length > 0)
                            {
                                postDataDb = sbJsonData.ToString();
                            }
                        }
                        else
                        {
                            // Single parameter on a GET or placeholder URL; the same type and name
                            // split is used as in the branches above.
                            paramType = inputs[seq].Trim().Split(' ')[0].ToString().Contains("?") ? inputs[seq].Trim().Split(' ')[0].ToString().Substring(0, inputs[seq].Trim().Split(' ')[0].ToString().Length - 1) : inputs[seq].Trim().Split(' ')[0].ToString();
                            paramName = inputs[seq].Trim().Split(' ')[1].ToString();

                            if (paramType.StartsWith("IList<string>") && (paramName != "dto" && paramName != "body"))
                            {
                                sbJsonData.Append(string.Format("{0}:{1}:{2}:{3}", paramName, RetrieveEnum(paramName), paramDescription, "N"));
                            }
                            else if (!paramType.StartsWith("IList<") && !paramType.StartsWith("string") && (paramName == "dto" || paramName == "body"))
                            {
                                sbJsonData.Append(string.Format("{0}", RetrieveDtoInfo(paramType)));
                            }
                            else if (!paramType.StartsWith("IList<") && paramType.StartsWith("string") && (paramName == "dto" || paramName == "body"))
                            {
                                binaryFile = string.Empty;
                            }
                            else
                            {
                                if (paramType == "long")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3}", paramName, 0, "<long>", "N/A"));
                                }
                                else if (paramType == "int")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3}", paramName, 0, "<int>", "N/A"));
                                }
                                else if (paramType == "double")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3}", paramName, 0, "<double>", "N/A"));
                                }
                                else if (paramType == "string")
                                {
                                    sbQueryParam.Append(string.Format("{0}:{1}:{2}:{3}", paramName, string.Empty, "<string>", "N/A"));
                                }
                                else if (paramType == "System.DateTime")
                                {
                                    sbJsonData.Append(string.Format("{0}:{1}:{2}:{3}", paramName, string.Empty, "${curDateTime}", "N/A"));
                                }
                                else if (paramType == "bool")
                                {
                                    sbJsonData.Append(string.Format("{0}:{1}:{2}:{3}", paramName, true, "<bool>", "N/A"));
                                }
                            }

                            if (sbQueryParam.Length > 0)
                            {
                                queryParam = sbQueryParam.ToString();
                            }

                            if (sbJsonData.Length > 0)
                            {
                                postDataDb = sbJsonData.ToString();
                            }
                        }
                    }
                    else if (string.IsNullOrEmpty(inputs[seq]))
                    {
                        // With no parameters both query and body stay empty; each branch just
                        // resets the field that method would use.
                        if (methods[seq] == "GET")
                        {
                            queryParam = string.Empty;
                        }
                        else
                        {
                            postDataDb = string.Empty;
                        }
                    }

                    // An existing RestBuilder for this service id and operation is left as it is;
                    // a record is written only when this lookup returns null.
                    var rb = await _restBuilderService.GetByServiceIdAsync(maxId.ToString(), operation);
                    // Every generated request gets one JSON Content-Type header with UTF-8
                    // charset.
                    Header header = new Header();
                    header.type= "Content-Type";
                    header.name = "Content-Type";
                    header.value = "application/json;charset=UTF-8";
                    request.headers.Add(header);

                    request.method = methods[seq];
                    // The stored URL keeps a literal {BaseUri} token instead of the scraped base
                    // address, for example "{BaseUri}/pets/{petId}".
                    request.url = "{BaseUri}/" + urls[seq];

                    if (!string.IsNullOrEmpty(queryParam))
                    {
                        // Each entry is split on ':' into name, value, comment and parameter:
                        // "page:0:<int>:N/A" gives name page, value 0, comment <int>, parameter
                        // N/A; a DateTime entry such as "from::${curDateTime}:N/A" gives an empty
                        // value.
                        foreach (var qParam in queryParam.Split(','))
                        {
                            QueryString queryString = new QueryString();
                            queryString.name = qParam.Split(':')[0];
                            queryString.value = qParam.Split(':')[1];
                            queryString.comment = qParam.Split(':')[2];
                            queryString.parameter = qParam.Split(':')[3];
                            request.queryString.Add(queryString);
                        }
                    }

                    request.postData.text = postDataDb;
                    entry.request = request;
                    httpRoot.log.entries.Add(entry);
                    // The whole log, entries and request structure is serialized with indentation
                    // and stored in the RestBuilder record.
                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(httpRoot, Newtonsoft.Json.Formatting.Indented);

                    if (rb == null)
                    {
                        // new Uri(BaseUri) throws UriFormatException when no BaseUri line was
                        // found and the value is still empty. The last argument is the current
                        // date as an eight-digit year-month-day string.
                        RestBuilder model = new RestBuilder("0", operation.Trim(), "1", "본처리", "{BaseUri}/" + urls[seq], new Uri(BaseUri), new Uri(BaseUri + "/" + urls[seq]), jsonString, binaryFile,string.Empty,string.Empty,string.Empty, Util.TestStatus.미수행.ToString(), "-1", maxId.ToString(), "-1", true, true, $"{DateTime.Now:yyyyMMdd}");
                        await _restBuilderService.AddAsync(projectName, model);
                    }

                    // seq advances for every operation, whether or not a record was added, which
                    // keeps the index lists aligned.
                    seq++;
                    header = null;
                }

                // The count logged is every operation processed, including ones whose RestBuilder
                // already existed.
                _logger.LogInformation(operations.Count.ToString() + "건을 등록하였습니다.");
            }
            catch (Exception ex)
            {
                _logger.LogError("AutoRestProcess_Exited Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("AutoRestProcess_Exited : Failed");
                throw;
            }

            _logger.LogInformation("AutoRestProcess_Exited : Ended");

            return true;
        }

        /// <summary>
        /// Builds a placeholder JSON object for a model by reading its generated file under
        /// temp\Models and parsing the constructor that takes parameters; nested models are
        /// expanded through RetrieveSubDtoInfo, which calls back into this method.
        /// </summary>
        public string RetrieveDtoInfo(string paramType)
        {
            _logger.LogInformation("RetrieveDtoInfo : Started");
            StringBuilder sb = new StringBuilder();
            
            try
            {
                // Strips an IList wrapper: "IList<Pet>" has length 10, so Substring(6, 3) yields
                // "Pet".
                string searchStr = paramType.StartsWith("IList<") ? paramType.Substring(6, paramType.Length - 7) : paramType;
                // The Models folder and file are joined with backslashes, and the model file must
                // be named after the type, otherwise ReadAllLines throws and the error is
                // rethrown.
                List<string> lines = File.ReadAllLines($"{Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp")}\\Models\\{searchStr}.cs", System.Text.Encoding.Default).ToList();

                for (int i = 0; i <= lines.Count - 1; i++)
                {
                    // 첫번째 생성자 부분에서 하나도 없는 파라미터를 지정한 생성자 이전까지 데이터 찾음
                    if (lines[i].Contains("public " + searchStr + "(") && !lines[i].Contains("public " + searchStr + "()"))
                    {
                        // Takes the text between the first "(" and the final character of the
                        // line, then splits on commas: for "public Pet(long id, string name =
                        // default(string))" each piece such as "string name = default(string)"
                        // gives type string and name name once the part after '=' is dropped.
                        string[] props = lines[i].Substring(lines[i].IndexOf("(")+1, lines[i].Length - lines[i].IndexOf("(") - 2).Split(',');
                        sb.Append("{");

                        foreach (string prop in props)
                        {
                            // A trailing ? is removed from the type, so "long? id" is handled as
                            // long.
                            string dtoparamType = prop.Trim().Split('=')[0].Split(' ')[0].ToString().Contains("?") ? prop.Trim().Split('=')[0].Split(' ')[0].ToString().Substring(0, prop.Trim().Split('=')[0].Split(' ')[0].ToString().Length - 1) : prop.Trim().Split('=')[0].Split(' ')[0].ToString(); //string?
                            string dtoparamName = prop.Trim().Split('=')[0].Split(' ')[1].ToString();

                            _logger.LogInformation("RetrieveDtoInfo : dtoparamType : " + dtoparamType + ", dtoparamName : " + dtoparamName);

                            // A list of models becomes a JSON array holding one placeholder object
                            // for the element type.
                            if (dtoparamType.StartsWith("IList") && !dtoparamType.Contains("IList<string>"))
                            {
                                sb.Append(string.Format("\"{0}\": [{1}],", dtoparamName, RetrieveSubDtoInfo(dtoparamType.Substring(6, dtoparamType.Length - 7))));
                            }
                            else if (dtoparamType.StartsWith("IList<string>"))
                            {
                                sb.Append(string.Format("\"{0}\": [\"{1}\"],", dtoparamName, "<string>"));
                            }
                            else if (!dtoparamType.StartsWith("IList") && !dtoparamType.StartsWith("string") && !dtoparamType.StartsWith("long") && !dtoparamType.StartsWith("int") && !dtoparamType.StartsWith("double") && !dtoparamType.StartsWith("System.DateTime") && !dtoparamType.StartsWith("bool"))
                            {
                                sb.Append(string.Format("\"{0}\": {1},", dtoparamName, RetrieveSubDtoInfo(dtoparamType)));
                            }
                            else
                            {
                                if (dtoparamType == "long")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "<long>"));
                                }
                                else if (dtoparamType == "int")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "<int>"));
                                }
                                else if (dtoparamType == "double")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "<double>"));
                                }
                                else if (dtoparamType == "string")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "<string>"));
                                }
                                else if (dtoparamType == "System.DateTime")
                                {
                                    // DateTime properties get the ${curDateTime} token instead of
                                    // a fixed example value.
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "${curDateTime}"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveDtoInfo Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("RetrieveDtoInfo : Failed");
                throw;
            }

            _logger.LogInformation("RetrieveDtoInfo : Ended");

            // Trims the last comma and closes the object: a builder holding {"id":
            // "<long>","name": "<string>", returns {"id": "<long>","name": "<string>"}. If no
            // constructor matched, the result is just "}".
            return sb.ToString().TrimEnd(',') + "}";
        }

        /// <summary>
        /// Works like RetrieveDtoInfo, but selects every line containing "default(", the
        /// constructor signatures whose parameters have default values, and expands nested models
        /// by calling RetrieveDtoInfo.
        /// </summary>
        public string RetrieveSubDtoInfo(string paramType)
        {
            _logger.LogInformation("RetrieveSubDtoInfo : Ended");
            StringBuilder sb = new StringBuilder();

            try
            {
                string searchStr = paramType.StartsWith("IList<") ? paramType.Substring(6, paramType.Length - 7) : paramType;
                List<string> lines = File.ReadAllLines($"{Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp")}\\Models\\{searchStr}.cs", System.Text.Encoding.Default).ToList();

                for (int i = 0; i <= lines.Count - 1; i++)
                {
                    // 파라미터 생성자 초기화되지 않은 생성자 빼고 나머지 문자열 가지고오기 
                    if (lines[i].Contains("default("))
                    {
                        // The same parameter split as RetrieveDtoInfo: the text inside the first
                        // "(" up to the final character, broken on commas.
                        string[] props = lines[i].Substring(lines[i].IndexOf("(")+1, lines[i].Length - lines[i].IndexOf("(") - 2).Split(',');
                        sb.Append("{");

                        foreach (string prop in props)
                        {
                            string dtoparamType = prop.Trim().Split('=')[0].Split(' ')[0].ToString().Contains("?") ? prop.Trim().Split('=')[0].Split(' ')[0].ToString().Substring(0, prop.Trim().Split('=')[0].Split(' ')[0].ToString().Length - 1) : prop.Trim().Split('=')[0].Split(' ')[0].ToString(); //string?
                            string dtoparamName = prop.Trim().Split('=')[0].Split(' ')[1].ToString();
                            _logger.LogInformation("RetrieveDtoInfo : dtoparamType : " + dtoparamType + ", dtoparamName : " + dtoparamName);

                            if (dtoparamType.StartsWith("IList") && !dtoparamType.Contains("IList<string>"))
                            {
                                sb.Append(string.Format("\"{0}\": [{1}],", dtoparamName, RetrieveDtoInfo(dtoparamType.Substring(6, dtoparamType.Length - 7))));
                            }
                            else if (dtoparamType.StartsWith("IList<string>"))
                            {
                                sb.Append(string.Format("\"{0}\": [\"{1}\"],", dtoparamName, "<string>"));
                            }
                            else if (!dtoparamType.StartsWith("IList") && !dtoparamType.StartsWith("string") && !dtoparamType.StartsWith("long") && !dtoparamType.StartsWith("int") && !dtoparamType.StartsWith("double") && !dtoparamType.StartsWith("System.DateTime") && !dtoparamType.StartsWith("bool"))
                            {
                                sb.Append(string.Format("\"{0}\": {1},", dtoparamName, RetrieveDtoInfo(dtoparamType)));
                            }
                            else
                            {
                                if (dtoparamType == "long")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "<long>"));
                                }
                                else if (dtoparamType == "int")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "<int>"));
                                }
                                else if (dtoparamType == "double")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "<double>"));
                                }
                                else if (dtoparamType == "string")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "<string>"));
                                }
                                else if (dtoparamType == "System.DateTime")
                                {
                                    sb.Append(string.Format("\"{0}\": \"{1}\",", dtoparamName, "${curDateTime}"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveDtoInfo Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("RetrieveDtoInfo : Failed");
                throw;
            }

            _logger.LogInformation("RetrieveDtoInfo : Ended");

            // Removes the last character, the trailing comma, and closes the object; if no line
            // contained "default(" the builder is empty and Substring throws
            // ArgumentOutOfRangeException.
            return sb.ToString().Substring(0, sb.ToString().Length - 1) + "}";
        }

        /// <summary>
        /// Enum tag 하위 값 추출
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string RetrieveEnum(string key)
        {
            // Returns the enum values of a spec property joined with "/", or an empty string when
            // the property name is not found in the input file.
            _logger.LogInformation("RetrieveEnum : Started");
            StringBuilder sb = new StringBuilder();

            try
            {
                // X,Y,Z
                key = string.Format("\"{0}\":", key);
                // Reads the spec file whose path RunAutoRestAsync stored, so this only works after
                // that method has run on this instance.
                var text = System.IO.File.ReadAllLines(_jsonFile, System.Text.Encoding.UTF8);
                // The first line containing the key wins, so another property with the same name
                // earlier in the file is matched instead.
                int rowNum = Array.FindIndex(text, row => row.Contains(key));
                
                if (rowNum < 0)
                {
                    return string.Empty;
                }

                //"X","Y","Z"
                for (int i = 4; i < text.Length; i++)
                {
                    sb.Append(text[rowNum + i].Split('"')[1].ToString() + "/");

                    if (text[rowNum + i].EndsWith('"'))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveEnum Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation("RetrieveEnum : Ended");

            // Drops the trailing slash from the joined values.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }

        /// <summary>
        /// Finds a &lt;param name='key'&gt; doc line in the generated client file and returns the
        /// following line from index 12 onward, or an empty string when no such line is found.
        /// </summary>
        private string RetrieveDescription(string key)
        {
            _logger.LogInformation("RetrieveDescription : Started");
            StringBuilder sb = new StringBuilder();

            // The client file is chosen with the same filter as AutoRestProcess_Exited, so both
            // read the same generated file.
            string[] classFiles = Directory.GetFiles(Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp"), "*.cs");
            string file = string.Empty;

            foreach (var item in classFiles)
            {
                if (!item.Contains("code-model-v1") && !item.StartsWith(Path.Combine(Path.Combine(_webHostEnvironment.WebRootPath, "download", "autorest", "temp"), "I")) && !item.Contains("Extensions.cs"))
                {
                    file = item;
                }
            }

            try
            {
                key = string.Format("<param name='{0}'>", key);
                var text = File.ReadAllLines(file, System.Text.Encoding.UTF8);
                int rowNum = Array.FindIndex(text, row => row.Contains(key));

                // Since the test is rowNum > 0, a match on the first line of the file is treated
                // the same as no match.
                if (rowNum > 0)
                {
                    // The same 12-character cut used for summaries removes the indentation and the
                    // comment prefix.
                    sb.Append(text[rowNum + 1].Substring(12, text[rowNum + 1].Length - 12));

                    _logger.LogInformation("RetrieveDescription : Ended");

                    return sb.ToString();
                }

                _logger.LogInformation("RetrieveDescription : Ended");

                return string.Empty;
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveDescription Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
    }
}
