/*
 * Saves admin settings and reads project, agent and host records. AddOrUpdateAppSetting stores two
 * settings, the admin password and the DBMS type, by rewriting appSettings.json beside the
 * executable. The password path also updates the in-memory options that AdminLogin reads. The
 * other methods build SQL text, escape string values by doubling backslashes and single quotes,
 * and run it through the shared _dbContext. They map DataTable rows to LoadGenerator and Host
 * models with each column turned into a string. Most methods log failures and rethrow, so callers
 * see the original exception.
 */
using System.Configuration;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Models.SubTestDTO;
using Backend.Models.SystemDTO;
using Host = Backend.Models.SystemDTO.Host;
using Backend.Models.UserDTO;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Backend.Repositories
{
    public partial class SystemRepository : ISystemRepository
    {
        /// <summary>
        /// Sets one value in appSettings.json under AppContext.BaseDirectory and rewrites the whole
        /// file. It returns true on every path that completes, so a failure shows up only as an
        /// exception, never as false.
        /// </summary>
        private bool AddOrUpdateAppSetting<T>(string key, T value)
        {
            _logger.LogInformation("AddOrUpdateAppSetting : Started");
            try
            {
                string filePath = Path.Combine(AppContext.BaseDirectory, "appSettings.json");
                string json = File.ReadAllText(filePath);
                // The dynamic result is indexed by property name below, so only the addressed
                // property changes and every other property is serialized back unchanged.
                dynamic jsonObj = JsonConvert.DeserializeObject(json);

                // Only the first two ':'-separated parts are used: "AppSettings:dbmsType" sets
                // jsonObj["AppSettings"]["dbmsType"], and "A:B:C" sets property B in section A,
                // ignoring C.
                var sectionPath = key.Split(":")[0];

                if (!string.IsNullOrEmpty(sectionPath))
                {
                    var keyPath = key.Split(":")[1];
                    jsonObj[sectionPath][keyPath] = value;
                }
                else
                {
                    jsonObj[sectionPath] = value;
                }

                // Formatting.Indented writes the document back with indentation, so the file's
                // previous layout is replaced even where no value changed.
                string output = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
                File.WriteAllText(filePath, output);
            }
            catch (ConfigurationErrorsException ex)
            {
                // Because + binds tighter than ??, the log holds only the inner exception's
                // message when there is one, and the outer message plus stack trace otherwise. The
                // same pattern recurs in every catch below. Only ConfigurationErrorsException is
                // caught here; an IOException from the file calls passes up without this log.
                _logger.LogError("AddOrUpdateAppSetting Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            _logger.LogInformation("AddOrUpdateAppSetting : Ended");
            return true;
        }

        /// <summary>
        /// Decodes the stored AdminPasswd from base64 as UTF-8 and returns true only when it equals
        /// the supplied password exactly.
        /// </summary>
        bool ISystemRepository.AdminLogin(AuthenticateRequest model)
        {
            // Null or empty input is rejected with a BizException before any decoding, so it never
            // reaches the comparison as a plain false.
            if (string.IsNullOrEmpty(model.Password))
            {
                throw new BizException("관리자 패스워드 입력후 다시 수행하시기 바랍니다.");
            }

            _logger.LogInformation("AdminLogin : Started");
            var adminPassword = _userOption.AdminPasswd;
            // Convert.FromBase64String throws FormatException if the stored option is not valid
            // base64, and nothing here catches it.
            byte[] decodedText = Convert.FromBase64String(adminPassword);
            string originText = System.Text.Encoding.UTF8.GetString(decodedText);

            // String == is an ordinal comparison, so case and any surrounding spaces must match
            // character for character.
            if (model.Password == originText)
            {
                _logger.LogInformation("AdminLogin : Ended");
                return true;
            }
            else
            {
                _logger.LogInformation("AdminLogin : Ended");
                return false;
            }
        }

        /// <summary>
        /// Writes the file first and then updates _userOption. If the file step throws, the running
        /// options keep the old password.
        /// </summary>
        bool ISystemRepository.UpdatePassword(string password)
        {
            // Stored base64-encoded, the form AdminLogin decodes, and handed to the running options.
            var encoded = Util.EncodeMessageToBase64(password);
            var bRtn = AddOrUpdateAppSetting<string>("AppSettings:admin", encoded);
            // Updating the in-memory option makes the next AdminLogin in this process check
            // against the new encoded value.
            _userOption.AdminPasswd = encoded;
            return bRtn;
        }

        /// <summary>
        /// Maps true to "SQLite" and false to "MySQL" in AppSettings:dbmsType. Unlike
        /// UpdatePassword, no in-memory option is changed here, so the new value lives only in
        /// appSettings.json.
        /// </summary>
        bool ISystemRepository.UpdateDBMSSetting(bool bSQLiteEnabled)
        {
            string value = bSQLiteEnabled ? "SQLite" : "MySQL";
            var bRtn = AddOrUpdateAppSetting<string>("AppSettings:dbmsType", value);
            return bRtn;
        }

        /// <summary>
        /// Creates a schema and then its tables through the shared _dbContext, setting its
        /// ProjectName before each call: "systemdb" for CreateSchema, then projectName for
        /// CreateTable. ProjectName stays changed afterwards. On success it is left at projectName;
        /// if CreateSchema throws, it is left at "systemdb".
        /// </summary>
        async Task<bool> ISystemRepository.AddProjectAsync(string projectName)
        {
            _logger.LogInformation("프로젝트 생성 : Started");

            try
            {
                _dbContext.ProjectName = "systemdb";
                await _dbContext.CreateSchema(projectName);

                _dbContext.ProjectName = projectName;
                await _dbContext.CreateTable(projectName);
            }
            catch (Exception ex)
            {
                _logger.LogError("프로젝트 생성 오류 : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            _logger.LogInformation("프로젝트 생성 : Ended");

            // True is returned whenever both calls finish; failure is reported only through the
            // rethrown exception.
            return true;
        }

        /// <summary>
        /// Stores the path in TEST_TOOL_PATH of the APIRUN_PROJECT row with PROJECT_ID 1. True
        /// means exactly one row changed.
        /// </summary>
        public async Task<bool> UpdateJMeterPathAsync(string path)
        {
            _logger.LogInformation("UpdateJMeterPathAsync : Started");
            // Escapes the value for the quoted SQL literal by doubling backslashes and single
            // quotes, so C:\jm\o'k becomes C:\\jm\\o''k. This runs before the try, so a null path
            // throws without the error log.
            path = path.Replace(@"\", @"\\").Replace("'", "''");

            try
            {
                var statement = @"UPDATE APIRUN_PROJECT SET TEST_TOOL_PATH = '" + path + "' WHERE PROJECT_ID = 1";
                _logger.LogInformation($"UpdateJMeterPathAsync statement : " + statement);
                var ret = await _dbContext.NonQueryAsync(statement);

                // Any other count, such as 0 when no row has PROJECT_ID 1, returns false and skips
                // the Ended log.
                if (ret != 1)
                {
                    return false;
                }

                _logger.LogInformation("UpdateJMeterPathAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateJMeterPathAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return true;
        }

        /// <summary>
        /// Does the same update as UpdateJMeterPathAsync but on FOLDER_PATH. A null or empty path
        /// skips the database and still returns true, so true does not prove a write happened.
        /// </summary>
        public async Task<bool> UpdateProjectFolderPathAsync(string path)
        {
            _logger.LogInformation("UpdateProjectFolderPathAsync : Started");

            if (!string.IsNullOrEmpty(path))
            {
                path = path.Replace(@"\", @"\\").Replace("'", "''");
                try
                {
                    var statement = @"UPDATE APIRUN_PROJECT SET FOLDER_PATH = '" + path + "' WHERE PROJECT_ID = 1";
                    _logger.LogInformation($"UpdateProjectFolderPathAsync statement : " + statement);
                    var ret = await _dbContext.NonQueryAsync(statement);

                    if (ret != 1)
                    {
                        return false;
                    }

                    _logger.LogInformation("UpdateProjectFolderPathAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateProjectFolderPathAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns FOLDER_PATH of project 1, or an empty string when no row matches. A NULL column
        /// also becomes an empty string, because DBNull.ToString returns String.Empty.
        /// </summary>
        public async Task<string> GetProjectFolderPathAsync()
        {
            _logger.LogInformation("GetProjectFolderPathAsync : Started");
            var folderPath = string.Empty;
            try
            {
                var statement = @"SELECT FOLDER_PATH FROM APIRUN_PROJECT  WHERE PROJECT_ID = 1";

                _logger.LogInformation($"GetProjectFolderPathAsync statement : " + statement);
                // The using block disposes the DataTable returned by Dt once the values have been
                // copied out.
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Each row overwrites folderPath, so if several rows came back the last
                        // one's value is returned.
                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            folderPath = dr["FOLDER_PATH"].ToString();
                            _logger.LogInformation("FOLDER_PATH :" + folderPath);
                        }
                    }
                }

                _logger.LogInformation("GetProjectFolderPathAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetProjectFolderPathAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return folderPath;
        }

        /// <summary>
        /// Reads every APIRUN_AGENT row into its own LoadGenerator, converting each column with
        /// ToString so NULLs arrive as empty strings. An empty table gives an empty list, not null.
        /// </summary>
        public async Task<List<LoadGenerator>> GetAgentListAsync()
        {
            _logger.LogInformation("GetAgentListAsync : Started");

            List<LoadGenerator> modelList = new List<LoadGenerator>();
            try
            {
                var statement = @"SELECT `HOSTNAME`,`IP_ADDR`,`OS`,`CPU_NUM`,`MEMORY_SIZE`,`STATUS`,`CPU_USAGE`,`MEMORY_USAGE`,`CREATED_DATE`,`UPDATED_DATE`,`PROJECT_NAME`,`TESTER`,`START_TIME`,`END_TIME` FROM APIRUN_AGENT";


                _logger.LogInformation($"GetAgentListAsync statement : " + statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            LoadGenerator model = new LoadGenerator();
                            model.HostName = dr["HOSTNAME"].ToString();
                            model.IpAddr = dr["IP_ADDR"].ToString();
                            model.OS = dr["OS"].ToString();
                            model.CpuNum = dr["CPU_NUM"].ToString();
                            model.MemorySize = dr["MEMORY_SIZE"].ToString();
                            model.Status = dr["STATUS"].ToString();
                            model.MemoryUsage = dr["MEMORY_USAGE"].ToString();
                            model.ProjectName= dr["PROJECT_NAME"].ToString();
                            model.Tester = dr["TESTER"].ToString();
                            model.StartTime = dr["START_TIME"].ToString();
                            model.EndTime = dr["END_TIME"].ToString();      

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetAgentListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAgentListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetAgentListAsync : Failed");

                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Fills a single LoadGenerator for the given IP address, reusing the same instance for
        /// each row. With several matches the last row wins; with none, the caller gets a model
        /// whose properties were never set, not null.
        /// </summary>
        public async Task<LoadGenerator> GetAgentListByIpAddrAsync(string ipAddr)
        {
            _logger.LogInformation("GetAgentListByIpAddrAsync : Started");

            LoadGenerator model = new LoadGenerator();
            try
            {
                // For a null ipAddr, ?. makes the whole escape chain null, and concatenating null
                // adds nothing, so the query becomes WHERE IP_ADDR = ''.
                var statement = @"SELECT 
    HOSTNAME,
    IP_ADDR,
    OS,
    CPU_NUM,
    MEMORY_SIZE,
    STATUS,
    CPU_USAGE,
    MEMORY_USAGE
FROM APIRUN_AGENT WHERE IP_ADDR = '" + ipAddr?.Replace(@"\", @"\\").Replace("'", "''") + "'";

                _logger.LogInformation($"GetAgentListByIpAddrAsync statement : " + statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            model.HostName = dr["HOSTNAME"].ToString();
                            model.IpAddr = dr["IP_ADDR"].ToString();
                            model.OS = dr["OS"].ToString();
                            model.CpuNum = dr["CPU_NUM"].ToString();
                            model.MemorySize = dr["MEMORY_SIZE"].ToString();
                            model.Status = dr["STATUS"].ToString();
                            model.CpuUsage = dr["CPU_USAGE"].ToString();
                            model.MemoryUsage = dr["MEMORY_USAGE"].ToString();
                        }
                    }
                }

                _logger.LogInformation("GetAgentListByIpAddrAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAgentListByIpAddrAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetAgentListByIpAddrAsync : Failed");

                throw;
            }
            return model;
        }


        /// <summary>
        /// Passing true for allEnabled appends WHERE ACTIVE='Y', so only rows marked 'Y' come back.
        /// False returns every APIRUN_HOST row, and each row gets its own Host model.
        /// </summary>
        public async Task<List<Host>> GetHostListAsync(bool allEnabled)
        {
            _logger.LogInformation("GetHostListAsync : Started");

            List<Host> modelList = new List<Host>();
            try
            {
                var statement = @"SELECT TYPE, HOSTNAME, IP_ADDR, ALIAS, PORT, USERNAME, PASSWORD, DB_USERNAME, DB_PASSWORD, DB_NAME, OS_VERSION, CPU_NUM, MEMORY_SIZE, DISK_INFO, NETWORK_INFO, SERVICE_PORT, SERVICE_LIST, ACTIVE, KEYFILE FROM APIRUN_HOST";

                if (allEnabled)
                {
                    statement = statement + " WHERE ACTIVE='Y'";
                }

                _logger.LogInformation($"GetHostListAsync statement : " + statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            Host model = new Host();
                            model.Type = dr["TYPE"].ToString();
                            model.HostName = dr["HOSTNAME"].ToString();
                            model.IpAddr = dr["IP_ADDR"].ToString();
                            model.Alias = dr["ALIAS"].ToString();
                            model.Port = dr["PORT"].ToString();
                            model.UserName = dr["USERNAME"].ToString();
                            model.Password = dr["PASSWORD"].ToString();
                            model.DbUserName = dr["DB_USERNAME"].ToString();
                            model.DbPassword = dr["DB_PASSWORD"].ToString();
                            model.DbName = dr["DB_NAME"].ToString();
                            model.OSVersion = dr["OS_VERSION"].ToString();
                            model.CpuNum = dr["CPU_NUM"].ToString();
                            model.MemorySize = dr["MEMORY_SIZE"].ToString();
                            model.DiskInfo = dr["DISK_INFO"].ToString();
                            model.NetworkInfo = dr["NETWORK_INFO"].ToString();
                            model.ServicePort = dr["SERVICE_PORT"].ToString();
                            // SERVICE_LIST is read with ';' separators and handed out with ',', so
                            // "22;80;443" becomes "22,80,443".
                            model.ServiceList = dr["SERVICE_LIST"].ToString().Replace(";", ",");
                            model.Active = dr["ACTIVE"].ToString();
                            model.KeyFile = dr["KEYFILE"].ToString();
                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetHostListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetHostListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetHostListAsync : Failed");

                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Looks up a single host by IP address, with the same escaping, null handling and
        /// last-row-wins filling as GetAgentListByIpAddrAsync. No match returns an empty Host
        /// rather than null.
        /// </summary>
        public async Task<Host> GetHostListByIpAddrAsync(string ipAddr)
        {
            _logger.LogInformation("GetHostListByIpAddrAsync : Started");

            Host model = new Host();
            try
            {
                var statement = @"SELECT TYPE, HOSTNAME, IP_ADDR, ALIAS, PORT, USERNAME, PASSWORD, DB_USERNAME, DB_PASSWORD, DB_NAME, OS_VERSION, CPU_NUM, MEMORY_SIZE, DISK_INFO, NETWORK_INFO, SERVICE_PORT, SERVICE_LIST, ACTIVE FROM APIRUN_HOST WHERE IP_ADDR = '" + ipAddr?.Replace(@"\", @"\\").Replace("'", "''") + "'";

                _logger.LogInformation($"GetHostListByIpAddrAsync statement : " + statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            model.Type = dr["TYPE"].ToString();
                            model.HostName = dr["HOSTNAME"].ToString();
                            model.IpAddr = dr["IP_ADDR"].ToString();
                            model.Alias = dr["ALIAS"].ToString();
                            model.Port = dr["PORT"].ToString();
                            model.UserName = dr["USERNAME"].ToString();
                            model.Password = dr["PASSWORD"].ToString();
                            model.DbUserName = dr["DB_USERNAME"].ToString();
                            model.DbPassword = dr["DB_PASSWORD"].ToString();
                            model.DbName = dr["DB_NAME"].ToString();
                            model.OSVersion = dr["OS_VERSION"].ToString();
                            model.CpuNum = dr["CPU_NUM"].ToString();
                            model.MemorySize = dr["MEMORY_SIZE"].ToString();
                            model.DiskInfo = dr["DISK_INFO"].ToString();
                            model.NetworkInfo = dr["NETWORK_INFO"].ToString();
                            model.ServicePort = dr["SERVICE_PORT"].ToString();
                            model.ServiceList = dr["SERVICE_LIST"].ToString().Replace(";", ",");
                            model.Active = dr["ACTIVE"].ToString();
                        }
                    }
                }

                _logger.LogInformation("GetHostListByIpAddrAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetHostListByIpAddrAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetHostListByIpAddrAsync : Failed");

                throw;
            }
            return model;
        }
    }
}
