using System.Formats.Tar;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Backend.Helpers
{
    /// <summary>
    /// Shared enums, table/column names and small file, network and encoding helpers.
    /// </summary>
    public static class Util
    {
        public enum TestStatus { 미수행, 성공, 실패, 제외, 대기중, 예약중 }

        public enum PerfTestType { 단위부하, 목표부하, 과부하, 장시간부하, Baseline, Baseline2 }

        public enum DefectStatus { 등록됨, 조치자지정, 가이드작성중, 조치중, 조치완료, 확인완료, 조건부확인완료, 재결함 }

        public enum TuningStatus { 등록됨, 재결함, 조치자지정, 조치중, 조치완료, 확인완료, 조건부확인완료 }

        public enum AlertLevel { Normal, Warn, Critical }

        public enum AutoType { Y }

        // Table and column names interpolated into the service / scenario dashboard SQL.
        public const string API_TABLE_NAME_SERVICE = "APIRUN_SERVICE";
        public const string API_TABLE_NAME_SERVICE_TEST = "APIRUN_SERVICE_TEST";
        public const string API_TABLE_NAME_SCENARIO_TEST = "APIRUN_SCENARIO_TEST";
        public const string ITEM_DB_TYPE = "type";
        public const string ITEM_DB_BIZTYPE = "biztype";
        public const string ITEM_DB_PRIORITY = "priority";
        public const string ITEM_DB_TEAM = "team";
        public const string ITEM_DB_BUILDNO = "buildno";
        public const string ITEM_DB_JOBID = "jobid";

        /// <summary>
        /// Extracts a .zip (or a .tgz / .tar.gz) archive into targetDir, overwriting existing files.
        /// </summary>
        public static void UnzipDirectory(string zipPath, string targetDir)
        {
            Directory.CreateDirectory(targetDir);
            if (zipPath.EndsWith(".tgz", StringComparison.OrdinalIgnoreCase) || zipPath.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase))
            {
                using FileStream fs = File.OpenRead(zipPath);
                using GZipStream gz = new GZipStream(fs, CompressionMode.Decompress);
                TarFile.ExtractToDirectory(gz, targetDir, true);
            }
            else
            {
                ZipFile.ExtractToDirectory(zipPath, targetDir, true);
            }
        }

        /// <summary>
        /// Zips the contents of sourceDir into zipPath.
        /// </summary>
        public static void ZipDirectory(string sourceDir, string zipPath)
        {
            ZipFile.CreateFromDirectory(sourceDir, zipPath);
        }

        /// <summary>
        /// True when no local TCP listener uses the port.
        /// </summary>
        public static bool IsTcpPortAvailable(decimal port)
        {
            IPEndPoint[] listeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            return !listeners.Any(x => x.Port == port);
        }

        /// <summary>
        /// This host's IPv4 address from its host name entry (a non-loopback one first), or
        /// 127.0.0.1 when it has none.
        /// </summary>
        public static string GetIP()
        {
            IPAddress[] addresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToArray();
            IPAddress? address = addresses.FirstOrDefault(x => !IPAddress.IsLoopback(x)) ?? addresses.FirstOrDefault();
            return address?.ToString() ?? IPAddress.Loopback.ToString();
        }

        /// <summary>
        /// True when a TCP connection to host:port succeeds within timeoutMs.
        /// </summary>
        public static async Task<bool> GetConnectionStatusAsync(string host, int port, int timeoutMs)
        {
            using TcpClient client = new TcpClient();
            using CancellationTokenSource cts = new CancellationTokenSource(timeoutMs);
            try
            {
                await client.ConnectAsync(host, port, cts.Token);
                return client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Splits the lines of source into chunkCount files in targetDir. Chunk i (1-based) is
        /// named after dataFile with i inserted before its extension, e.g. users.csv_.csv gives
        /// users.csv_1.csv, users.csv_2.csv, ...
        /// </summary>
        public static void ChunkFile(string source, string? targetDir, string dataFile, int chunkCount)
        {
            string[] lines = File.ReadAllLines(source, Encoding.UTF8);
            int chunkSize = chunkCount > 0 ? (lines.Length + chunkCount - 1) / chunkCount : 0;
            string name = Path.GetFileNameWithoutExtension(dataFile);
            string extension = Path.GetExtension(dataFile);

            for (int i = 0; i < chunkCount; i++)
            {
                string chunkPath = Path.Combine(targetDir ?? string.Empty, name + (i + 1) + extension);
                File.WriteAllLines(chunkPath, lines.Skip(i * chunkSize).Take(chunkSize), Encoding.UTF8);
            }
        }

        /// <summary>
        /// One multipart/form-data part for the file: a leading CRLF and boundary line, the part
        /// headers, a blank line and the file bytes. The caller appends the closing boundary.
        /// </summary>
        public static byte[] ReadFileToBoundary(string filePath, string boundary)
        {
            string header = "\r\n--" + boundary + "\r\n" +
                            "Content-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(filePath) + "\"\r\n" +
                            "Content-Type: application/octet-stream\r\n\r\n";
            byte[] headerBytes = Encoding.UTF8.GetBytes(header);
            byte[] fileBytes = File.ReadAllBytes(filePath);
            byte[] result = new byte[headerBytes.Length + fileBytes.Length];
            Buffer.BlockCopy(headerBytes, 0, result, 0, headerBytes.Length);
            Buffer.BlockCopy(fileBytes, 0, result, headerBytes.Length, fileBytes.Length);
            return result;
        }

        /// <summary>
        /// Sub-test table of a performance test type (empty for other types).
        /// </summary>
        public static string GetSubTestTableName(string testType)
        {
            return testType switch
            {
                nameof(PerfTestType.단위부하) => "APIRUN_SINGLE_SCENARIO_TEST",
                nameof(PerfTestType.목표부하) => "APIRUN_COMPOUND_TEST",
                nameof(PerfTestType.과부하) => "APIRUN_SCALABILITY_TEST",
                nameof(PerfTestType.장시간부하) => "APIRUN_ENDURANCE_TEST",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Primary-key column of the sub-test table (also its column in APIRUN_ATTACHMENT).
        /// </summary>
        public static string GetSubTestPrimaryKey(string testType)
        {
            return testType switch
            {
                nameof(PerfTestType.단위부하) => "SINGLE_SCENARIO_TEST_ID",
                nameof(PerfTestType.목표부하) => "COMPOUND_TEST_ID",
                nameof(PerfTestType.과부하) => "SCALABILITY_TEST_ID",
                nameof(PerfTestType.장시간부하) => "ENDURANCE_TEST_ID",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Column prefix of the test type's targets in APIRUN_TEST (e.g. sstvuser, ctvuser).
        /// </summary>
        public static string GetSubTestColumnName(string testType)
        {
            return testType switch
            {
                nameof(PerfTestType.단위부하) => "sst",
                nameof(PerfTestType.목표부하) => "ct",
                nameof(PerfTestType.과부하) => "st",
                nameof(PerfTestType.장시간부하) => "et",
                _ => string.Empty
            };
        }

        public static string EncodeMessageToBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static string DecodeMessageFromBase64(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? string.Empty));
        }

        /// <summary>
        /// Unix seconds of a local date-time string such as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static long ConvertToUnixTimestamp(string dateTime)
        {
            return new DateTimeOffset(DateTime.Parse(dateTime)).ToUnixTimeSeconds();
        }

        /// <summary>
        /// HTTP GET of the uri; returns the response body.
        /// </summary>
        public static async Task<string> GetURI(Uri uri)
        {
            using HttpClient client = new HttpClient();
            return await client.GetStringAsync(uri);
        }
    }
}
