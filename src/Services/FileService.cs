/*
 * Handles the backend's file work. It saves uploaded files under the web root or a project folder,
 * and it turns single-sheet Excel templates into string DataTables for the repositories. It also
 * pushes a local file over TCP and imports a Postman collection as service and stored-request
 * records. Paths built from caller-supplied names go through CombineInside, which refuses any path
 * that resolves outside its base folder. The project-folder methods read the project name from the
 * current request's Items and the root from ISystemService, so they need a live request. Methods
 * wrapped in try/catch log the failure and rethrow it, so callers still see the original
 * exception.
 */
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Integration;
using Backend.Models;
using Backend.Models.SystemDTO;
using QueryString = Backend.Models.SystemDTO.QueryString;
using Backend.Repositories;
using Newtonsoft.Json;
using OfficeOpenXml;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using static Backend.Helpers.Util;

namespace Backend.Services
{
    /// <summary>
    /// Implements IFileService. Every dependency arrives through the constructor and is held
    /// read-only, so no mutable state is shared between calls.
    /// </summary>
    public class FileService : IFileService
    {
        private readonly ILogger<FileService> _logger; // 로깅
        private readonly IFileRepository _fileRepository; // 파일
        private readonly ITestRepository _testRepository; // 성능시험목록
        private readonly IScenarioTestRepository _scenarioTestRepository; // 시나리오테스트목록
        private readonly IUserRepository _userRepository; // 사용자
        /// <summary>
        /// Supplies WebRootPath. FetchFiles reads template/&lt;subDirectory&gt; under it, and the
        /// upload methods write download/attachment/&lt;subDirectory&gt; under it.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// Gives access to the current request. The project-folder methods read
        /// Items["projectName"] from it, so an exception is thrown when there is no request or the
        /// item is absent.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Source of the project root folder that SaveFileToProjectAsync, SaveCsvFileToProjectAsync
        /// and ConvertFileToStringList combine with the project name.
        /// </summary>
        private readonly ISystemService _systemService;
        /// <summary>
        /// Used only by CreateMessage to find, add or rename the service record a Postman request
        /// belongs to.
        /// </summary>
        private readonly IServiceService _serviceService;
        /// <summary>
        /// Used only by CreateMessage to look up, add or update the stored request for a service id
        /// and request name.
        /// </summary>
        private readonly IRestBuilderService _restBuilderService;
        /// <summary>
        /// Used only in CreateMessage, to map the fetched service into a Service before it is
        /// saved.
        /// </summary>
        private readonly IMapper _mapper; // AutoMapper 인스턴스

        /// <summary>
        /// Each parameter is stored unchanged in its matching field; testInfoRepository becomes
        /// _testRepository and sysInfoService becomes _systemService.
        /// </summary>
        public FileService(ILogger<FileService> logger, IFileRepository fileRepository
            , ITestRepository testInfoRepository
            , IWebHostEnvironment webHostEnvironment
            , IHttpContextAccessor httpContextAccessor
            , ISystemService sysInfoService
            , IScenarioTestRepository scenarioTestRepository
            , IUserRepository userRepository
            , IServiceService serviceService
            , IRestBuilderService restBuilderService
            , IMapper mapper)
        {
            _logger = logger;
            _fileRepository = fileRepository;
            _testRepository = testInfoRepository;
            _webHostEnvironment = webHostEnvironment;
            _httpContextAccessor = httpContextAccessor;
            _systemService = sysInfoService;
            _scenarioTestRepository = scenarioTestRepository;
            _userRepository = userRepository;
            _serviceService = serviceService;
            _restBuilderService = restBuilderService;
            _mapper = mapper;
        }

        /// <summary>
        /// Reads every file in wwwroot/template/&lt;subDirectory&gt; as text and writes them back
        /// to back into one memory buffer. The buffer is returned with the spreadsheet content type
        /// and an empty file name. A missing folder makes Directory.GetFiles throw, and nothing
        /// here catches it.
        /// </summary>
        public (string contentType, byte[] arry, string fileName) FetchFiles(string subDirectory)
        {
            List<string> fileList = Directory.GetFiles(Path.Combine(_webHostEnvironment.WebRootPath, "template", subDirectory)).ToList();

            using (MemoryStream memStream = new MemoryStream())
            {
                using (TextWriter streamWriter = new StreamWriter(memStream))
                {
                    foreach (string path in fileList)
                    {
                        // Files are appended in the order Directory.GetFiles returned them, with
                        // no separator between one file's text and the next.
                        streamWriter.Write(File.ReadAllText(path));
                    }
                    // Flushing pushes the writer's buffered text into memStream before the writer
                    // is disposed; without it the tail of the text could be lost.
                    streamWriter.Flush();
                }

                // MemoryStream.ToArray still works after the stream is disposed by the inner
                // using, so the bytes can be taken here.
                return ("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", memStream.ToArray(), string.Empty);
            }
        }

        /// <summary>
        /// Replaces the contents of download/attachment/&lt;subDirectory&gt; with one upload: the
        /// old files are deleted first, then the upload is written under its own name. It returns
        /// false for an empty upload, by which time the old files are already gone.
        /// </summary>
        public async Task<bool> SaveFileAsync(IFormFile formFile, string? subDirectory)
        {
            try
            {
                // A null subDirectory targets the attachment folder itself.
                subDirectory = subDirectory ?? string.Empty;
                // CombineInside throws ArgumentException when subDirectory resolves outside
                // download/attachment, for example "../x". The catch below logs that exception and
                // rethrows it.
                var target = CombineInside(Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment"), subDirectory);

                if (Directory.Exists(target))
                {
                    string[] fileArr = Directory.GetFiles(target);
                    // Only files directly in the folder are deleted; subfolders and their contents
                    // stay.
                    foreach (string fileName in fileArr)
                    {
                        File.Delete(fileName);
                    }
                }

                Directory.CreateDirectory(target);

                if (formFile.Length <= 0) return false;
                // The uploaded name is checked the same way, so a name such as "../a.txt" is
                // rejected instead of being written beside the folder.
                var filePath = CombineInside(target, formFile.FileName);
                // FileMode.Create truncates an existing file of the same name.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    await formFile.CopyToAsync(stream);
                }
            }
            catch (Exception e)
            {
                // Because + binds tighter than ??, the stack trace is appended only when there is
                // no inner exception. When there is one, just the inner message is logged. The
                // other catch blocks build their message the same way.
                _logger.LogError("SaveFileAsync Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                // A bare throw keeps the original stack, so callers receive the same exception
                // after it is logged.
                throw;
            }

            return true;
        }

        /// <summary>
        /// Does the same clearing and path guarding as SaveFileAsync, but writes each upload, in
        /// list order, into the one folder.
        /// </summary>
        public async Task<bool> SaveFileListAsync(List<IFormFile> formFiles, string subDirectory)
        {
            try
            {
                subDirectory = subDirectory ?? string.Empty;
                var target = CombineInside(Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment"), subDirectory);

                if (Directory.Exists(target))
                {
                    string[] fileArr = Directory.GetFiles(target);
                    foreach (string fileName in fileArr)
                    {
                        File.Delete(fileName);
                    }
                }

                Directory.CreateDirectory(target);

                // An empty list leaves the folder cleared and returns true.
                foreach (var formFile in formFiles)
                {
                    // The first empty upload ends the method with false. Files written before it
                    // stay on disk, and later ones are not written.
                    if (formFile.Length <= 0) return false;
                    // Two uploads with the same file name map to the same path, so the later one
                    // overwrites the earlier.
                    var filePath = CombineInside(target, formFile.FileName);
                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        await formFile.CopyToAsync(stream);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError("SaveFileListAsync Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// 단위부하 산출물을 파일로 저장
        /// </summary>
        /// <param name="formFile"></param>
        /// <returns></returns>
        public async Task<bool> SaveFileToProjectAsync(IFormFile formFile, string id, string testCase, string tester)
        {
            try
            {
                // The project name comes from the current request and the root folder from the
                // system service, so both must be available before this runs.
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"]!.ToString();
                var rootFolder = _systemService.GetProjectFolderPath();
                string filePath = string.Empty;
                // Only the Extension of this FileInfo is used. It keeps the dot and its case, so
                // "RUN.JMX" matches neither branch below.
                FileInfo fileInfo = new FileInfo(formFile.FileName);
                string testType = string.Empty;

                // The extension picks the folder and the test type: .py goes to UI자동화 as "2", .jmx
                // goes to 단위부하 as "1". The file is renamed <id>_<testCase><ext>, so id "12",
                // testCase "login" and "run.jmx" give 12_login.jmx.
                if (fileInfo.Extension == ".py")
                {
                    filePath = Path.Combine(rootFolder!, projectName!, "200_설계", "230_시나리오설계", "UI자동화", id + "_" + testCase + fileInfo.Extension);
                    testType = "2";
                }
                else if (fileInfo.Extension == ".jmx")
                {
                    filePath = Path.Combine(rootFolder!, projectName!, "200_설계", "230_시나리오설계", "단위부하", id + "_" + testCase + fileInfo.Extension);
                    testType = "1";
                }

                // The length check comes first, so an empty upload returns false without touching
                // disk or database. With any other extension filePath stays empty, and a non-empty
                // upload then fails in the FileStream constructor, which is logged and rethrown.
                if (formFile.Length <= 0) return false;
                // The folder is not created here, so FileStream throws when the project's design
                // folder does not exist yet.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    await formFile.CopyToAsync(stream);
                    // Flushing before SaveAttachmentAsync puts the bytes on disk before the
                    // attachment record points at them.
                    await stream.FlushAsync();

                    // The full path is passed as both the real-path and the file-name argument,
                    // and the record is saved while the stream is still open.
                    await _fileRepository.SaveAttachmentAsync(id, testType, tester, filePath, filePath);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("SaveFileToProjectAsync Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Joins relative onto baseDir and throws ArgumentException unless the resolved path is
        /// baseDir itself or lies beneath it. GetFullPath collapses ".." segments before the
        /// comparison. If relative is absolute, Path.Combine drops baseDir, and the result fails
        /// unless it already points inside. Example: base /w/att with "../etc" resolves to /w/etc,
        /// which is neither /w/att nor under /w/att/, so it throws. The unresolved combined string
        /// is what gets returned.
        /// </summary>
        private static string CombineInside(string baseDir, string relative)
        {
            string combined = Path.Combine(baseDir, relative);
            string baseFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDir));
            string full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(combined));
            // Comparing against the base plus a separator stops a sibling such as /w/att2 from
            // passing as a prefix match of /w/att. The comparison is ordinal, so it is
            // case-sensitive even on file systems that are not.
            if (!string.Equals(full, baseFull, StringComparison.Ordinal)
                && !full.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new ArgumentException("허용되지 않은 경로입니다.");
            }
            return combined;
        }

        /// <summary>
        /// Formats a byte count for display and returns a string boxed as object. Anything below
        /// 1024, including negative counts, gets the fixed text. KB is rounded to a whole number,
        /// MB and GB to two places, with midpoints rounded away from zero. Examples: 1536 bytes is
        /// 1.5 KB, which rounds to "2KB"; 5,767,168 bytes gives "5.5MB".
        /// </summary>
        public static object SizeConverter(long bytes)
        {
            decimal bytesValue = new decimal(bytes);
            decimal Kilo = new decimal(1024);
            decimal Mega = new decimal(1024 * 1024);
            // 1024*1024*1024 is 1,073,741,824, which still fits in an int, so this multiplication
            // does not overflow before the conversion.
            decimal Giga = new decimal(1024 * 1024 * 1024);

            return bytesValue < Kilo ? "Less then 1KB" : bytesValue < Mega ? $"{Math.Round(bytesValue / Kilo, 0, MidpointRounding.AwayFromZero):##,###.##}KB" : bytesValue < Giga ? $"{Math.Round(bytesValue / Mega, 2, MidpointRounding.AwayFromZero):##,###.##}MB" : bytesValue >= Giga ? $"{Math.Round(bytesValue / Giga, 2, MidpointRounding.AwayFromZero):##,###.##}GB" : "n/a";
        }

        /// <summary>
        /// 성능테스트 결과 데이터 템플릿 파일을 DB에 저장
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public async Task<bool> UploadApmDataTemplateAsync(MemoryStream stream, string filter)
        {
            // Reads the first worksheet into a DataTable named after the sheet and passes both to
            // ImportApmDataDB. The sheet name must be 10 characters long. filter is a
            // comma-separated list of substrings, and a data row whose first cell contains any of
            // them is left out. Returns true whenever nothing throws, even if no row survived and
            // nothing was imported.
            _logger.LogInformation("ExportApmDataExcelAsync : Started");
            // Marks the current row as excluded by the filter; it is reset at the start of each
            // row that is not skipped.
            bool isTemp = false;
            try
            {
                using var excelPackage = new ExcelPackage(stream);

                // ExcelPackage에 설정된 단일 시트를 가져오기 위한 부분
                var worksheet = excelPackage.Workbook.Worksheets[0]; // 또는 기본 인덱스가 0일 경우 생략 가능
                var sheetName = worksheet.Name;

                // Dimension.End gives the last used row and column indexes, not counts, and the
                // loop always starts at row 1. On a sheet with no cells Dimension is null, so
                // reading it throws, and that is logged and rethrown.
                int rowCount = worksheet.Dimension.End.Row;     // get row count
                int colCount = worksheet.Dimension.End.Column;  // get Column Count

                //sheet 이름(날짜)값이 10 길이인지 체크(yyyy-mm-dd)
                if (string.IsNullOrEmpty(sheetName) || sheetName.Length != 10)
                {
                    throw new ArgumentException("sheetName은 'yyyy-MM-dd' 형태로 입력되어야 합니다.");
                }

                // The template is recognised only by its last used column being the ninth.
                if (colCount != 9 || rowCount == 0)
                {
                    throw new ArgumentException("제공된 엑셀 템플릿을 사용하시기 바랍니다.");
                }

                var table = new DataTable(sheetName);
                DataRow? row = null;

                // Row 1 is the header row, and each of its cells becomes a string column named by
                // the cell text. Later rows become DataRows that follow the same column order.
                for (int rowNo = 1; rowNo <= rowCount; rowNo++)
                {
                    //첫 번째 열 값이 없는 행은 건너뜀
                    if (string.IsNullOrEmpty(worksheet.Cells[rowNo, 1].Value?.ToString()))
                    {
                        continue;
                    }

                    isTemp = false;
                    if (rowNo > 1 && !isTemp) row = table.NewRow();
                    for (int colNo = 1; colNo <= colCount; colNo++)
                    {
                        if (rowNo == 1)
                        {
                            // Header texts become column names, and a duplicate name makes
                            // DataTable throw DuplicateNameException, which aborts the import.
                            table.Columns.Add(worksheet.Cells[rowNo, colNo].Value?.ToString(), typeof(string));
                        }
                        else if (colNo == 1 && !string.IsNullOrEmpty(filter))
                        {
                            var arr = filter.Split(",");
                            foreach (var f in arr)
                            {
                                //필터 조건이랑 일치할 경우 필터 예외처리
                                if (worksheet.Cells[rowNo, colNo].Value.ToString().Contains(f))
                                {
                                    _logger.LogInformation($"{worksheet.Cells[rowNo, colNo].Value.ToString()}는 필터 조건({f})에 의해서 추출대상에서 제외됩니다.");
                                    // Setting isTemp stops the later cells of this row from being
                                    // copied and keeps the row out of the table.
                                    isTemp = true;
                                }
                                else
                                {
                                    string text = worksheet.Cells[rowNo, colNo].Value.ToString();
                                    // When a term does not match, the first cell's text is written
                                    // into the row.
                                    row![colNo - 1] = text;
                                }
                            }
                        }
                        else if (!isTemp)
                        {
                            // Cells are stored as strings, and an empty cell is written as null.
                            row![colNo - 1] = worksheet.Cells[rowNo, colNo].Value?.ToString();
                        }
                    }

                    // Only data rows not excluded by the filter are appended.
                    if (rowNo > 1 && !isTemp)
                        table.Rows.Add(row);
                }

                // The repository is called only when at least one data row survived, and the sheet
                // name is sent along with the table.
                bool success = table.Rows.Count > 0;
                if (success)
                {
                    await _fileRepository.ImportApmDataDB(sheetName, table);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("ExportApmDataExcelAsync Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            _logger.LogInformation("ExportApmDataExcelAsync : Ended");
            return true;
        }

        public async Task<bool> UploadPerformanceTestCaseTemplateAsync(MemoryStream stream)
        {
            // Loads a 13-column test-case sheet the same way, but with no row skipping or
            // filtering: every row after the header is added, blank ones included. The
            // repository's result only decides whether the count is logged; the method returns
            // true whenever nothing throws.
            _logger.LogInformation("UploadPerformanceTestCaseTemplateAsync : Started");
            try
            {
                using var excelPackage = new ExcelPackage(stream);

                // ExcelPackage에 설정된 단일 시트를 가져오기 위한 부분
                var worksheet = excelPackage.Workbook.Worksheets[0]; // 또는 기본 인덱스가 0일 경우 생략 가능
                var sheetName = worksheet.Name;

                int rowCount = worksheet.Dimension.End.Row;     // get row count
                int colCount = worksheet.Dimension.End.Column;  // get Column Count

                var table = new DataTable(sheetName);

                DataRow? row = null;

                // The check runs before any column is added, so a rejected sheet builds nothing.
                if (colCount != 13 || rowCount == 0)
                {
                    throw new ArgumentException("제공된 엑셀 템플릿을 사용하시기 바랍니다.");
                }

                for (int rowNo = 1; rowNo <= rowCount; rowNo++)
                {
                    if (rowNo > 1) row = table.NewRow();
                    for (int colNo = 1; colNo <= colCount; colNo++)
                    {
                        if (rowNo == 1)
                        {
                            table.Columns.Add(worksheet.Cells[rowNo, colNo].Value?.ToString(), typeof(string));
                        }
                        else
                        {
                            row![colNo - 1] = worksheet.Cells[rowNo, colNo].Value?.ToString();
                        }
                    }

                    if (rowNo > 1)
                        table.Rows.Add(row);
                }

                bool success = table.Rows.Count > 0;
                if (success)
                {
                    success = await _testRepository.ImportDBToTestAsync(table);

                    if (success)
                        _logger.LogInformation($"테스트대상항목 ({table.Rows.Count})건이 저장되었습니다.");
                }
            }
            catch (Exception e)
            {
                _logger.LogError("UploadPerformanceTestCaseTemplateAsync Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            _logger.LogInformation("UploadPerformanceTestCaseTemplateAsync : Ended");
            return true;
        }

        /// <summary>
        /// API 일련결번 관리대장 양식을 DB에 저장
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public async Task<bool> UploadApiMgmtTemplateAsync(MemoryStream stream)
        {
            // Applies the same header-plus-rows conversion to a 10-column sheet and sends the
            // table to ImportAPIInfoDB, whose result is not checked. When only the header row
            // exists, nothing is imported.
            try
            {
                using var excelPackage = new ExcelPackage(stream);

                // ExcelPackage에 설정된 단일 시트를 가져오기 위한 부분
                var worksheet = excelPackage.Workbook.Worksheets[0]; // 또는 기본 인덱스가 0일 경우 생략 가능
                var sheetName = worksheet.Name;

                int rowCount = worksheet.Dimension.End.Row;     // get row count
                int colCount = worksheet.Dimension.End.Column;  // get Column Count

                var table = new DataTable(sheetName);

                DataRow? row = null;

                if (colCount != 10 || rowCount == 0)
                {
                    throw new ArgumentException("제공된 엑셀 템플릿을 사용하시기 바랍니다.");
                }

                for (int rowNo = 1; rowNo <= rowCount; rowNo++)
                {
                    if (rowNo > 1) row = table.NewRow();
                    for (int colNo = 1; colNo <= colCount; colNo++)
                    {
                        if (rowNo == 1)
                        {
                            table.Columns.Add(worksheet.Cells[rowNo, colNo].Value?.ToString(), typeof(string));
                        }
                        else
                        {
                            row![colNo - 1] = worksheet.Cells[rowNo, colNo].Value?.ToString();
                        }
                    }

                    if (rowNo > 1)
                        table.Rows.Add(row);
                }

                if (table.Rows.Count > 0)
                {
                    await _fileRepository.ImportAPIInfoDB(table);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("ExportExcel Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            return true;
        }

        public async Task<bool> SaveCsvFileToProjectAsync(IFormFile csvFile, string testCase)
        {
            try
            {
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"]!.ToString();
                var rootFolder = _systemService.GetProjectFolderPath();
                string csvPath = string.Empty;

                // CombineInside rejects a CSV file name that would resolve outside the testCase
                // folder.
                csvPath = CombineInside(Path.Combine(rootFolder!, projectName!, "200_설계", "230_시나리오설계", PerfTestType.단위부하.ToString(), testCase), csvFile.FileName);
                // Creates the whole folder chain when it is missing, so this works even before any
                // script has been saved for the project.
                Directory.CreateDirectory(Path.GetDirectoryName(csvPath)!);

                // An existing CSV of the same name is overwritten.
                using (var stream = new FileStream(csvPath, FileMode.Create))
                {
                    await csvFile.CopyToAsync(stream);
                }

                // After the CSV is written, FileMgmt.UpdateFile receives the saved path, the file
                // name and an XML stringProp line whose filename value is the uploaded name. The
                // leading spaces inside the literal are passed as part of that line.
                FileMgmt.UpdateFile("JM", csvPath, csvFile.FileName, $"              <stringProp name=\"filename\">{csvFile.FileName}</stringProp>");
            }
            catch (Exception e)
            {
                _logger.LogError("SaveCsvFileToProjectAsync Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            return true;
        }

        public async Task<bool> UploadScenarioTestCaseTemplateAsync(MemoryStream stream)
        {
            // Applies the same conversion to a 20-column scenario sheet and sends it to
            // ImportDBToScenarioTestInfoAsync. A wrong column count raises BizException here,
            // whereas the APM, test-case and API imports raise ArgumentException.
            _logger.LogInformation("ImportExcel : Started");
            try
            {
                using var excelPackage = new ExcelPackage(stream);

                // ExcelPackage에 설정된 단일 시트를 가져오기 위한 부분
                var worksheet = excelPackage.Workbook.Worksheets[0]; // 또는 기본 인덱스가 0일 경우 생략 가능
                var sheetName = worksheet.Name;

                int rowCount = worksheet.Dimension.End.Row;     // get row count
                int colCount = worksheet.Dimension.End.Column;  // get Column Count

                var table = new DataTable(sheetName);

                DataRow? row = null;

                if (colCount != 20 || rowCount == 0)
                {
                    throw new BizException("제공된 엑셀 템플릿을 사용하시기 바랍니다.");
                }

                for (int rowNo = 1; rowNo <= rowCount; rowNo++)
                {
                    if (rowNo > 1) row = table.NewRow();
                    for (int colNo = 1; colNo <= colCount; colNo++)
                    {
                        if (rowNo == 1)
                        {
                            table.Columns.Add(worksheet.Cells[rowNo, colNo].Value?.ToString(), typeof(string));
                        }
                        else
                        {
                            row![colNo - 1] = worksheet.Cells[rowNo, colNo].Value?.ToString();
                        }
                    }

                    if (rowNo > 1)
                        table.Rows.Add(row);
                }

                bool success = table.Rows.Count > 0;
                if (success)
                {
                    success = await _scenarioTestRepository.ImportDBToScenarioTestInfoAsync(table);

                    if (success)
                        _logger.LogInformation($"테스트대상항목 ({table.Rows.Count})건이 저장되었습니다.");
                }
            }
            catch (Exception e)
            {
                _logger.LogError("ExportExcel Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            _logger.LogInformation("ImportExcel : Ended");
            return true;
        }

        /// <summary>
        /// 사용자 일련결번 관리대장 양식을 DB에 저장
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public async Task<bool> UploadUserMgmtTemplateAsync(MemoryStream stream)
        {
            // Applies the same conversion to a 6-column user sheet and hands it to
            // ImportDBToUserList. It throws BizException on a mismatched column count and returns
            // true even when the repository reports failure.
            _logger.LogInformation("ImportExcel : Started");
            try
            {
                using var excelPackage = new ExcelPackage(stream);

                // ExcelPackage에 설정된 단일 시트를 가져오기 위한 부분
                var worksheet = excelPackage.Workbook.Worksheets[0]; // 또는 기본 인덱스가 0일 경우 생략 가능
                var sheetName = worksheet.Name;

                int rowCount = worksheet.Dimension.End.Row;     // get row count
                int colCount = worksheet.Dimension.End.Column;  // get Column Count

                var table = new DataTable(sheetName);

                DataRow? row = null;

                if (colCount != 6 || rowCount == 0)
                {
                    throw new BizException("제공된 엑셀 템플릿을 사용하시기 바랍니다.");
                }

                for (int rowNo = 1; rowNo <= rowCount; rowNo++)
                {
                    if (rowNo > 1) row = table.NewRow();
                    for (int colNo = 1; colNo <= colCount; colNo++)
                    {
                        if (rowNo == 1)
                        {
                            table.Columns.Add(worksheet.Cells[rowNo, colNo].Value?.ToString(), typeof(string));
                        }
                        else
                        {
                            row![colNo - 1] = worksheet.Cells[rowNo, colNo].Value?.ToString();
                        }
                    }

                    if (rowNo > 1)
                        table.Rows.Add(row);
                }

                bool success = table.Rows.Count > 0;
                if (success)
                {
                    success = await _userRepository.ImportDBToUserList(table);

                    if (success)
                        _logger.LogInformation($"사용자리스트 ({table.Rows.Count})건이 저장되었습니다.");
                }
            }
            catch (Exception e)
            {
                _logger.LogError("ExportExcel Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            _logger.LogInformation("ImportExcel : Ended");
            return true;
        }

        /// <summary>
        /// 파일을 전송
        /// </summary>
        /// <param name="server"></param>
        /// <param name="fileName"></param>
        public bool Send(string server, string fileName)
        {
            // Sends one local file to TCP port 10000 on server as a framed message. An empty name
            // throws NotFoundException before any connection is tried. A missing file is only
            // logged.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new NotFoundException("전송할 파일이 없습니다.");
            }

            string IP = server;
            string filename = fileName;

            // IPAddress.Parse runs outside the try, so a server string that is not an IP address
            // throws FormatException without being logged. Host names are not resolved.
            IPEndPoint ie = new IPEndPoint(IPAddress.Parse(IP), 10000);
            FileInfo file = new FileInfo(filename);

            try
            {
                if (file.Exists)
                {
                    // The whole file is read into one array, so memory use matches the file size,
                    // and a file too large for a single byte array fails here.
                    byte[] data = new byte[file.Length];

                    using FileStream fsm = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
                    using Socket server_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Connect blocks until the peer accepts or the attempt fails. A refusal throws
                    // SocketException, which is logged and rethrown.
                    server_socket.Connect(ie);
                    fsm.Read(data, 0, data.Length);

                    // Frame order is: a zero byte; four bytes holding file.Name.Length in machine
                    // byte order; marker 1 and the UTF-8 bytes of the full path; marker 2 and the
                    // data length as four bytes; marker 3 and the file bytes. The receiver has to
                    // read the parts in exactly this order.
                    server_socket.Send(new byte[1]);                                            // 최초 1비트
                    server_socket.Send(BitConverter.GetBytes(file.Name.Length));                // 파일명 길이
                    server_socket.Send(new byte[1] { 1 });                                      // 파일명 전송 명세
                    server_socket.Send(Encoding.UTF8.GetBytes(file.FullName));  // 파일명
                    server_socket.Send(new byte[1] { 2 });                                      // data 길이 전송 명세
                    server_socket.Send(BitConverter.GetBytes(data.Length));                     // data 길이
                    server_socket.Send(new byte[1] { 3 });                                      // data 전송 명세
                    server_socket.Send(data);                                                   // data 
                }
                else
                {
                    // Nothing is sent in this branch, yet the method still returns true below.
                    _logger.LogError("전송할 파일이 없습니다. 확인바랍니다.");
                }
            }
            catch (Exception e)
            {
                _logger.LogError("파일을 전송하는 도중 오류가 발생했습니다." + "\r\n" + "오류메시지 : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            return true;
        }

        public async Task<bool> UploadPostManJsonFileAsync(string projectName, string fileName)
        {
            // Parses the collection in fileName into a Root and walks its top-level items. A null
            // parse result ends with true and no records written.
            _logger.LogInformation("UploadPostManJsonFileAsync : Started");
            try
            {
                Postman p = new Postman();
                Root? retStr = p.ConvertToClass(fileName);
                if (retStr != null)
                {
                    // Iterate awaits each request in turn, so records are written one at a time in
                    // collection order and the first failure stops the rest.
                    await this.Iterate(projectName, retStr.item);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("UploadPostManJsonFileAsync Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Walks the tree depth first. An item with no child list is treated as a request and
        /// turned into records. An item with children is a folder, and its children are finished
        /// before the next sibling. An empty folder adds nothing, and a null itemList throws.
        /// </summary>
        private async Task Iterate(string projectName, List<Item> itemList)
        {
            foreach (var item in itemList)
            {
                if (item.item == null) // last node
                {
                    await CreateMessage(projectName, item);
                }
                else // sub folder
                {
                    await Iterate(projectName, item.item);
                }
            }
        }

        /// <summary>
        /// Turns one collection request into a service record and a stored REST request. The
        /// request's headers, query parameters and form body are copied into an httpRoot log with
        /// one entry and serialized to JSON. That JSON is saved as the RestBuilder for the service
        /// id and request name, either added or updated in place.
        /// </summary>
        private async Task CreateMessage(string projectName, Item item)
        {
            // baseUri is fixed. Url keeps a {BaseUri} placeholder, while BaseUri and RealUrl are
            // built from this value.
            string baseUri = "http://localhost";
            string binaryFile = string.Empty;
            try
            {
                // A result of 0 means the request name has no service yet; in that case one is
                // added with the name in both name fields, and AddAsync returns its id.
                int maxId = await _serviceService.GetBySvcIdAsync(projectName, item.name);
                if (maxId == 0)
                {
                    Service service = new Service("0", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "중", "N", string.Empty, string.Empty, item.name, item.name);
                    maxId = await _serviceService.AddAsync(projectName, service);
                }
                else
                {
                    var service = await _serviceService.GetByIdAsync(maxId.ToString());
                    // When GetByIdAsync returns an object whose Id is "0", the rename and save are
                    // skipped.
                    if (service.Id != "0")
                    {
                        service.SvcName = item.name;
                        var asisService = _mapper.Map<Service>(service);
                        await _serviceService.SaveAsync(asisService);
                    }
                }

                //url.path
                StringBuilder sbPath = new StringBuilder();
                // Path segments are joined with a slash after each one: ["api","users"] gives
                // "api/users/", which is later trimmed to "api/users", so Url becomes
                // "{BaseUri}/api/users".
                if (item.request.url.path != null)
                {
                    foreach (string path in item.request.url.path)
                    {
                        sbPath.Append(path);
                        sbPath.Append("/");
                    }
                }

                HttpRoot httpRoot = new HttpRoot();
                Entry entry = new Entry();
                Backend.Models.SystemDTO.Request request = new Backend.Models.SystemDTO.Request();
                if (item.request.header != null)
                {
                    // The header's key becomes the name, and its type and value are copied
                    // unchanged.
                    foreach (Backend.Helpers.Integration.Header header in item.request.header)
                    {
                        Backend.Models.SystemDTO.Header header1 = new Backend.Models.SystemDTO.Header();
                        header1.type = header.type;
                        header1.name = header.key;
                        header1.value = header.value;
                        request.headers.Add(header1);
                    }
                }
                request.method = item.request.method;
                request.url = item.request.url.raw;

                // Each query parameter is copied with its description as the comment and a fixed
                // parameter value of "N/A".
                if (item.request.url.query != null)
                {
                    foreach (Query query in item.request.url.query)
                    {
                        QueryString queryString = new QueryString();
                        queryString.name = query.key;
                        queryString.value = query.value;
                        queryString.comment = query.description;
                        queryString.parameter = "N/A";
                        request.queryString.Add(queryString);
                    }
                }

                // Form-data pairs are flattened to key:value joined by &. For example, a=1 and b=2
                // give "a:1&b:2" once the trailing & is trimmed.
                if (item.request.body != null)
                {
                    StringBuilder sbBody = new StringBuilder();
                    foreach (Query postData in item.request.body.formdata)
                    {
                        sbBody.Append(postData.key);
                        sbBody.Append(":");
                        sbBody.Append(postData.value);
                        sbBody.Append("&");
                    }
                    request.postData.text = sbBody.ToString().TrimEnd('&');
                }

                // This lookup decides between adding and updating below; an Id of "0" means no
                // stored request was found.
                RestBuilder rb = await _restBuilderService.GetByServiceIdAsync(maxId.ToString(), item.name);
                entry.request = request;
                httpRoot.log.entries.Add(entry);
                // Formatting.Indented stores the JSON across several lines.
                string jsonString = JsonConvert.SerializeObject(httpRoot, Formatting.Indented);

                if (rb.Id == "0")
                {
                    // A new record starts at step 1 with status 미수행, test and scenario ids of
                    // "-1", and a Version of the current local date formatted as yyyyMMdd.
                    RestBuilder restBuilder = new RestBuilder("0", item.name.Trim(), "1", "본처리", "{BaseUri}/" + sbPath.ToString().TrimEnd('/'), new Uri(baseUri), new Uri(baseUri + sbPath.ToString().TrimEnd('/')), jsonString, binaryFile, string.Empty, string.Empty, string.Empty, TestStatus.미수행.ToString(), "-1", maxId.ToString(), "-1", false, true, $"{DateTime.Now:yyyyMMdd}");
                    await _restBuilderService.AddAsync(projectName, restBuilder);
                }
                else
                {
                    // The update overwrites the same fields the insert would set but keeps the
                    // record's Id, so importing a collection again refreshes the existing requests
                    // found by the lookup.
                    rb.Step = item.name;
                    rb.ApiType = "본처리";
                    rb.Url = "{BaseUri}/" + sbPath.ToString().TrimEnd('/');
                    rb.BaseUri = new Uri(baseUri);
                    rb.RealUrl = new Uri(baseUri + sbPath.ToString().TrimEnd('/'));
                    rb.JsonString = jsonString;
                    rb.BinaryFile = binaryFile;
                    rb.Status = TestStatus.미수행.ToString();
                    rb.Test_Id = "-1";
                    rb.Service_Id = maxId.ToString();
                    rb.ScenarioTest_Id = "-1";
                    rb.StepNo = "1";
                    rb.Modified = false;
                    rb.NewType = true;
                    rb.Version = $"{DateTime.Now:yyyyMMdd}";
                    await _restBuilderService.UpdateAsync(projectName, maxId.ToString(), rb);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("CreateMessage Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

        }

        /// <summary>
        /// UI자동화 스크립트 파일을 읽어서 문자열로 반환
        /// </summary>
        /// <param name="id"></param>
        /// <param name="testCase"></param>
        /// <returns></returns>
        public string ConvertFileToStringList(string id, string testCase)
        {
            // Returns the text of the .py script that SaveFileToProjectAsync stores at
            // <root>/<project>/200_설계/230_시나리오설계/UI자동화/<id>_<testCase>.py. A missing file gives an
            // empty string instead of an exception, and the content comes back whole, not split
            // into lines.
            _logger.LogInformation("ExecuteSelenium : Started");
            string fileContent = string.Empty;
            try
            {
                var RootFolderPath = _systemService.GetProjectFolderPath();
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"]!.ToString();
                var filePath = Path.Combine(RootFolderPath!, projectName!, "200_설계", "230_시나리오설계", "UI자동화", id + "_" + testCase + ".py");

                FileInfo fileInfo = new FileInfo(filePath);
                if (!fileInfo.Exists)
                {
                    return fileContent;
                }

                fileContent = File.ReadAllText(filePath);
            }
            catch (Exception e)
            {
                _logger.LogError("ConvertFileToStringList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }

            return fileContent;
        }

        /// <summary>
        /// 첨부파일 갯수
        /// </summary>
        /// <param name="id"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        public async Task<int> GetAttachmentCountAsync(string id, string testType)
        {
            // Returns the repository's count for this id and test type unchanged.
            return await _fileRepository.GetAttachmentCountAsync(id, testType);
        }

        /// <summary>
        /// 첨부파일 경로 조회
        /// </summary>
        /// <param name="id"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        public async Task<List<Attachment>> GetAttachmentListAsync(string id, string testType, string fileType)
        {
            // Forwards the id, test type and file type to the repository and returns its list as
            // is.
            return await _fileRepository.GetAttachmentListAsync(id, testType, fileType);
        }

        public async Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string realfilePath, string fileName)
        {
            // The same repository call SaveFileToProjectAsync makes after writing a script, but
            // here the real path and the file name can differ.
            return await _fileRepository.SaveAttachmentAsync(id, testType, creator, realfilePath, fileName);
        }

        public async Task<bool> DeleteAttachmentAsync(string id, string testType)
        {
            // Forwards to the repository only; no files on disk are removed here.
            return await _fileRepository.DeleteAttachmentAsync(id, testType);
        }

        public async Task<string> GetBinaryFileAsync(string attachmentId)
        {
            // Returns the repository's string for the attachment id unchanged.
            return await _fileRepository.GetBinaryFileAsync(attachmentId);
        }
    }
}
