/*
 * Creates, copies, renames and deletes files and folders, and rewrites text files either one line
 * at a time or by replacing text across the whole file. CreateProjectFolder builds a fixed folder
 * tree under folderPath/projectName. CopyScript, CopyScenario, UpdateScript and UpdateScenario
 * then copy templates from rootPath into that tree and patch them through UpdateFile, UpdateFile1,
 * UpdateFileNextLine, UpdateFileAll and UpdateFilePart. The testTool string "LR" or "JM" selects
 * the encoding, the template and which tree is used: the English one for LR and the Korean one for
 * JM. Most methods log failures through the shared logger and rethrow, and the small helpers
 * return int codes where 0 means done, 1 means a key line was not found and 2 means the target
 * already exists or the source is missing. The last group reads CSV files into a DataTable, a JSON
 * array string or a list of split rows.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using static Backend.Helpers.Util;

namespace Backend.Helpers
{
    /// <summary>
    /// Holds no state besides the logger, so callers pass every root path, project name and value
    /// on each call; nothing is cached between calls.
    /// </summary>
    public static class FileMgmt
    {
        /// <summary>
        /// Shared by every method here. Each catch block logs the inner exception's message when
        /// one exists, otherwise the outer message plus its stack trace.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards every name that later becomes a single path segment, so that combining it with a
        /// parent folder cannot climb out of that folder or reach into another one. Callers run it
        /// on projectName, testName and testType before they build paths.
        /// </summary>
        private static void EnsureChildName(string name)
        {
            // Path.GetFileName returns only the part after the last directory separator, so any
            // name that contains a separator fails the equality test. For example, "a/b" yields
            // "b", which differs from the input, and ArgumentException is thrown, while "Proj01"
            // comes back unchanged and passes. Both '/' and '\' count as separators on Windows,
            // and only '/' counts on Linux.
            if (string.IsNullOrEmpty(name) || name == "." || name == ".." || Path.GetFileName(name) != name)
            {
                throw new ArgumentException("Invalid path name: " + name);
            }
        }

        /// <summary>
        /// 디렉토리존재유무 확인함수
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static int DirectoryExists(string Path)
        {
            // Returns 1 or 0 instead of a bool, and CreateProjectFolder compares the result with
            // 0. DirectoryInfo.Exists is false for a path that names a file or that cannot be
            // accessed, so such paths read as missing.
            var directory = new DirectoryInfo(Path);
            if (directory.Exists)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// 폴더 생성 함수
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static int FolderCreate(string path)
        {
            // Returns 0 when the folder was created and 2 when it already existed.
            // DirectoryInfo.Create also creates any missing parent folders. CreateProjectFolder
            // depends on this when it creates a third-level path whose parent has not been made
            // yet.
            try
            {
                var directory = new DirectoryInfo(path);
                if (!directory.Exists)
                {
                    directory.Create();
                    return 0;
                }

                return 2;
            }
            catch (Exception ex)
            {
                // When the exception wraps another one, only the inner message is logged and the
                // stack trace is left out. The bare throw then passes the original exception on
                // with its stack trace intact. Every catch in this class follows the same pattern.
                _logger.Error("FolderCreate Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

        }

        /// <summary>
        /// 폴더 시스템 물리적인 삭제
        /// </summary>
        /// <param name="path"></param>
        /// <param name="confirm"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool FolderDelete(string path, bool confirm)
        {
            // Deleting with recursive true removes the folder together with every file and
            // subfolder inside it. A folder that does not exist is not an error and still produces
            // true. Any failure, such as a file held open, is logged and rethrown, so the method
            // never returns false.
            try
            {
                var directory = new DirectoryInfo(path);
                if (confirm)
                {
                    if (directory.Exists)
                    {
                        directory.Delete(true);
                    }
                }
                else
                {
                    if (directory.Exists)
                    {
                        directory.Delete(true);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("FolderDelete Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일 삭제 함수
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool FileDelete(string path)
        {
            try
            {
                // A missing file is not treated as an error, so the method returns true whether or
                // not anything was deleted. Failures from File.Delete are logged and rethrown.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("FileDelete Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일복사을 진행하는 함수
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool MoveWorkPathFiles(string source, string target)
        {
            // Copies rather than moves, so the source tree stays where it is. Files at the current
            // level are copied first, then each subfolder is created under target and the method
            // calls itself on it. target is joined to names by plain string concatenation, so it
            // must already end with a directory separator; the recursive calls append one for the
            // same reason.
            try
            {
                // CreateDirectory also creates any missing parents, so target may lie several
                // levels below a folder that already exists.
                if (!Directory.Exists(target))
                {
                    Directory.CreateDirectory(target);
                }

                // Only the entries directly inside source are listed here; deeper levels are
                // handled by the recursion further down.
                string[] folder = Directory.GetDirectories(source);
                string[] file = Directory.GetFiles(source);

                string name = string.Empty;

                foreach (var item in file)
                {
                    try
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // The file name is taken from after the last separator of the running
                            // platform. For "C:\tpl\a.usr", LastIndexOf finds the last backslash
                            // and Substring returns "a.usr", which is then copied to target +
                            // "a.usr".
                            name = item.Substring(item.LastIndexOf("\\") + 1);
                        }
                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            name = item.Substring(item.LastIndexOf("/") + 1);
                        }

                        // With overwrite set to true, a file that already exists in target is
                        // replaced. If one file fails, the error is logged here and the loop moves
                        // on, so a partly finished copy still returns true.
                        File.Copy(item, target + name, true);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("MoveWorkPathFiles Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                    }
                }

                string foldername = string.Empty;

                foreach (var item in folder)
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // Extracts the subfolder's own name the same way the file names are
                        // extracted above, so it can be appended to target.
                        foldername = item.Substring(item.LastIndexOf("\\") + 1);
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        foldername = item.Substring(item.LastIndexOf("/") + 1);
                    }


                    // Creating the child folder here guarantees that it exists even when the
                    // source subfolder is empty and the recursive call has no files to copy into
                    // it.
                    DirectoryInfo directory = new DirectoryInfo(target + foldername);
                    if (!directory.Exists)
                    {
                        Directory.CreateDirectory(target + foldername);
                    }

                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // Adds a trailing separator so that the recursive call's concatenation of
                        // target and name produces a path inside the new subfolder rather than a
                        // sibling name.
                        MoveWorkPathFiles(item, target + foldername + "\\");
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        MoveWorkPathFiles(item, target + foldername + "/");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("MoveWorkPathFiles Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 폴더명 변경함수
        /// </summary>
        /// <param name="path"></param>
        /// <param name="changepath"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static int FolderNameChange(string path, string changepath)
        {
            // Returns 2 without touching anything when changepath already exists. Otherwise it
            // moves path to changepath if path exists and returns 0, so a missing source also
            // returns 0. MoveTo can also move the folder under a different parent, not just rename
            // it.
            try
            {
                var directory = new DirectoryInfo(path);
                var directory1 = new DirectoryInfo(changepath);
                if (directory1.Exists)
                {
                    return 2;
                }

                if (directory.Exists)
                {
                    directory.MoveTo(changepath);
                    directory = new DirectoryInfo(changepath);       
                }

                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error("FolderNameChange Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일명 변경함수
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static int RenameFile(string source, string target)
        {
            // File.Move runs only when source exists and target does not. Every other case,
            // including a missing source, returns 2, so an existing target is never overwritten
            // and the caller cannot tell the two cases apart from the result.
            try
            {
                if (!File.Exists(target) && File.Exists(source))
                {
                    File.Move(source, target);
                   
                    return 0;
                }
                else
                {
                    return 2;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("RenameFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일복사 함수
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static int CopyFile(string source, string target)
        {
            // Returns 0 after copying whether or not target existed before. An existing target is
            // deleted first, because File.Copy without the overwrite flag throws if the
            // destination is present. A missing source returns 2 and leaves any existing target as
            // it was.
            try
            {
                if (!File.Exists(target) && File.Exists(source))
                {
                    File.Copy(source, target);

                    return 0;
                }
                else if(File.Exists(target) && File.Exists(source))
                {
                    // The delete and the copy are two separate steps. If the copy then fails, the
                    // old target is already gone by the time the exception is logged and rethrown.
                    File.Delete(target);
                    File.Copy(source, target);

                    return 0;
                }
                else
                {

                    return 2;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("CopyFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 인터렉션을 추출하는 함수
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="startPos"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string CopyFile(string fileFullPath, int startPos, string key)
        {
            StringBuilder text = new StringBuilder();

            try
            {
                string[] lines = File.ReadAllLines(fileFullPath, Encoding.UTF8);

                // The search starts at the top of the file, not at startPos, so a match that comes
                // earlier than startPos still marks the end of the range. A file with no matching
                // line returns an empty string instead of throwing.
                int number = Array.FindIndex(lines, row => row.Contains(key));

                if (number < 0)
                {
                    return string.Empty;
                }

                for (int i = startPos + 1; i < number; i++)
                {
                    text.AppendLine(lines[i]);
                }

                return text.ToString();
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 프로젝트 폴더 생성 로직 함수
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="projectName"></param>
        /// <param name="langType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool CreateProjectFolder(string folderPath, string projectName, string langType)
        {
            // The path is joined before validation runs. Because EnsureChildName is called inside
            // the try block, a bad projectName is logged and rethrown like any other failure.
            string stringFolderMileStone = Path.Combine(folderPath, projectName);

            _logger.Info("CreateProjectFolder : Started");

            try
            {
                EnsureChildName(projectName);

                // Three cases: if the base folder is missing, it is created and the tree is built;
                // if the project folder is missing, it is created and the tree is built; if both
                // exist, true is returned at once and no subfolder is checked. This means a
                // project folder that already exists is never filled in or repaired by this call.
                if (DirectoryExists(folderPath) == 0)
                {
                    FolderCreate(folderPath);
                }
                else if (DirectoryExists(stringFolderMileStone) == 0)
                {
                    FolderCreate(stringFolderMileStone);
                }
                else
                {
                    return true;
                }

                string stringName = string.Empty;

                // langType is compared exactly and case-sensitively with "KOR" and "ENG". Any
                // other value leaves only the folders created above and still returns true.
                if (langType == "KOR")
                {
                    // Each step checks for the folder before creating it, so a partly built tree
                    // can be completed by creating the missing entries without raising errors for
                    // the ones that already exist.
                    stringName = Path.Combine(stringFolderMileStone, "100_분석");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "100_분석", "110_현행시스템분석");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "100_분석", "120_테스트계획수립");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }


                    stringName = Path.Combine(stringFolderMileStone, "200_설계");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "210_워크로드설계");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "220_스크립트설계");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    // The DataFile folder sits under the script-design folder in both trees. Its
                    // parent is created first here, but FolderCreate would also create the parent
                    // itself.
                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "220_스크립트설계", "DataFile");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "230_시나리오설계");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    // These scenario-design subfolders use the same names as the PerfTestType
                    // members that the JM branches compare testType with. CopyScenario and
                    // UpdateScenario then use testType directly as the folder name under this
                    // folder.
                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "230_시나리오설계", "UI자동화");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "230_시나리오설계", "단위부하");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "230_시나리오설계", "목표부하");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "230_시나리오설계", "과부하");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_설계", "230_시나리오설계", "장시간부하");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }


                    // No separate step creates the 300-level folder. FolderCreate's
                    // DirectoryInfo.Create creates it together with this first child.
                    stringName = Path.Combine(stringFolderMileStone, "300_수행", "310_서비스테스트수행");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_수행", "320_시나리오테스트수행");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_수행", "330_단위부하수행");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_수행", "340_목표부하수행");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_수행", "350_과부하수행");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_수행", "360_장시간부하수행");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    // As with the 300 level, the 400-level parent is created implicitly by this
                    // first child. The result-collection subfolders below are where CopyScenario
                    // points the JM results CSV, under testType and testName.
                    stringName = Path.Combine(stringFolderMileStone, "400_평가", "410_결과수집");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_평가", "410_결과수집", "UI자동화");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_평가", "410_결과수집", "단위부하");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_평가", "410_결과수집", "목표부하");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_평가", "410_결과수집", "과부하");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_평가", "410_결과수집", "장시간부하");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_평가", "420_결과분석");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    // This is the last folder of the Korean tree. Control then skips the ENG
                    // branch and goes on to the Ended log line.
                    stringName = Path.Combine(stringFolderMileStone, "400_평가", "430_결과서작성");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                }
                else if (langType == "ENG")
                {
                    // The English tree mirrors the Korean one with English names. The LR paths in
                    // CopyScript, CopyScenario, UpdateScenario and DeleteTestScript point into
                    // this tree.
                    stringName = Path.Combine(stringFolderMileStone, "100_ANALYSIS");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "100_ANALYSIS", "110_ASIS-ANALYSIS");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "100_ANALYSIS", "120_TEST-PLAN");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }


                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "210_WORKLOAD-DESIGN");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "220_SCRIPT-DESIGN");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "220_SCRIPT-DESIGN", "DataFile");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "230_SCENARIO-DESIGN");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "230_SCENARIO-DESIGN", "UI-AUTOMATION");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    // SINGLE-SCENARIO-TEST, COMPOUND-TEST and SCALABILITY-TEST are the target
                    // folders that the LR branch of CopyScenario picks for the three test types.
                    // UpdateFilePart does not create folders, so these must exist before a
                    // scenario is copied.
                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "230_SCENARIO-DESIGN", "SINGLE-SCENARIO-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "230_SCENARIO-DESIGN", "COMPOUND-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "230_SCENARIO-DESIGN", "SCALABILITY-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "200_DESIGN", "230_SCENARIO-DESIGN", "ENDURANCE-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }


                    // As in the Korean tree, the 300_EXECUTE parent is created by the first child
                    // under it.
                    stringName = Path.Combine(stringFolderMileStone, "300_EXECUTE", "310_SERVICE-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_EXECUTE", "320_SCENARIO-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_EXECUTE", "330_SINGLE-SCENARIO-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_EXECUTE", "340_COMPOUND-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_EXECUTE", "350_SCALABILITY-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "300_EXECUTE", "360_ENDURANCE-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }


                    // The 400_DELIVERY parent is likewise created through its first child.
                    stringName = Path.Combine(stringFolderMileStone, "400_DELIVERY", "410_COLLECT-RESULT");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_DELIVERY", "410_COLLECT-RESULT", "UI-AUTOMATION");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_DELIVERY", "410_COLLECT-RESULT", "SINGLE-SCENARIO-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_DELIVERY", "410_COLLECT-RESULT", "COMPOUND-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_DELIVERY", "410_COLLECT-RESULT", "SCALABILITY-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_DELIVERY", "410_COLLECT-RESULT", "ENDURANCE-TEST");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_DELIVERY", "420_RESULT-ANALYSIS");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }

                    stringName = Path.Combine(stringFolderMileStone, "400_DELIVERY", "430_TEST-RESULT");
                    if (DirectoryExists(stringName) == 0)
                    {
                        FileMgmt.FolderCreate(stringName);
                    }
                }
                // Ended is logged only when the tree was built. The early return for an existing
                // project skips this line.
                _logger.Info("CreateProjectFolder : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("CreateProjectFolder Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return true;
        }

        /// <summary>
        /// 파일 업데이트 함수
        /// </summary>
        /// <param name="testTool"></param>
        /// <param name="fileFullPath"></param>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int UpdateFile(string testTool, string fileFullPath, string key, string data)
        {
            // Replaces the whole first line that contains key with data and writes the file back
            // in the same encoding. LR files use a fixed code page obtained through
            // Encoding.GetEncoding, and JM files use UTF-8. Returns 1 when no line contains key
            // and leaves the file untouched. Otherwise it returns 0, including when testTool
            // matches neither value and nothing is read.
            try
            {
                if (testTool == "LR")
                {
                    int codepage = 51949;
                    // On .NET Core and later, a numeric code page beyond the built-in ones is
                    // available only after CodePagesEncodingProvider has been registered;
                    // otherwise GetEncoding throws, and the error is logged and rethrown.
                    Encoding encoding = Encoding.GetEncoding(codepage);

                    string[] lines = File.ReadAllLines(fileFullPath, encoding);

                    // Contains is an ordinal, case-sensitive substring test. Only the first match
                    // is replaced, so later lines containing the same key are left as they are.
                    // Callers such as CopyScenario depend on the key being specific enough to hit
                    // the intended line first.
                    int number = Array.FindIndex(lines, row => row.Contains(key));

                    if (number < 0)
                    {
                        return 1;
                    }

                    // data replaces the entire line, not just the key, so callers include the
                    // leading indentation and the full element text they want in data.
                    lines[number] = data;

                    // WriteAllLines ends every line, including the last one, with the platform
                    // newline, so a file with other line endings or without a final newline comes
                    // back normalized.
                    File.WriteAllLines(fileFullPath, lines, encoding);
                }
                else if (testTool == "JM")
                {
                    string[] lines = File.ReadAllLines(fileFullPath, Encoding.UTF8);

                    int number = Array.FindIndex(lines, row => row.Contains(key));

                    if (number < 0)
                    {
                        return 1;
                    }

                    lines[number] = data;

                    // Encoding.UTF8 writes a byte order mark at the start of the file, so a JM
                    // file saved here begins with one even if it did not before.
                    File.WriteAllLines(fileFullPath, lines, Encoding.UTF8);
                }

                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일 업데이트 함수
        /// </summary>
        /// <param name="testTool"></param>
        /// <param name="fileFullPath"></param>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int UpdateFile1(string testTool, string fileFullPath, string key, string data)
        {
            // For LR it behaves like UpdateFile. For JM it replaces every line that contains key
            // rather than just the first, and never returns 1: with no match the file is rewritten
            // unchanged and 0 is returned. UpdateScenario uses it for fields such as RampUp and
            // Hold that may appear in several thread groups.
            try
            {
                
                if (testTool == "LR")
                {
                    int codepage = 51949;
                    Encoding encoding = Encoding.GetEncoding(codepage);

                    string[] lines = File.ReadAllLines(fileFullPath, encoding);

                    int number = Array.FindIndex(lines, row => row.Contains(key));

                    if (number < 0)
                    {
                        return 1;
                    }

                    lines[number] = data;

                    File.WriteAllLines(fileFullPath, lines, encoding);
                }
                else if (testTool == "JM")
                {
                    string[] lines = File.ReadAllLines(fileFullPath, Encoding.UTF8);
                    
                    // Pairs each line with its index so that matches can be written back by
                    // position. The query is lazy, so Count() and the foreach each walk the lines
                    // again. Writing into the array during the foreach is allowed because array
                    // enumeration does not detect changes. For example, a key "RampUp" that
                    // matches two lines replaces both with the same data.
                    var rst = lines.Select((value, index) => new { value, index })
                      .Where((i) =>
                      {
                          return (i.value.Contains(key));
                      });

                    if (rst.Count() > 0)
                    {
                        foreach (var item in rst)
                        {
                            lines[item.index] = data;
                        }
                       
                    }

                    // The file is written even when nothing matched, so the line-ending and
                    // byte-order-mark changes of WriteAllLines apply in every case.
                    File.WriteAllLines(fileFullPath, lines, Encoding.UTF8);
                }

                
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return 0;
        }


        /// <summary>
        /// 파일 정보를 추출 함수
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string GetTextInFile(string fileFullPath, string key)
        {
            // Returns the first whole line that contains key, or an empty string when there is
            // none. It reads with Encoding.Default, which is UTF-8 on .NET Core and later and the
            // system ANSI code page on .NET Framework.
            try
            {
                string[] lines = File.ReadAllLines(fileFullPath, Encoding.Default);

                int number = Array.FindIndex(lines, row => row.Contains(key));

                if (number < 0)
                {
                    return string.Empty;
                }

                return lines[number];
            }
            catch (Exception ex)
            {
                _logger.Error("RetrieveTextInFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일 전체 수정 함수
        /// </summary>
        /// <param name="testTool"></param>
        /// <param name="fileFullPath"></param>
        /// <param name="oldText"></param>
        /// <param name="newText"></param>
        public static int UpdateFileAll(string testTool, string fileFullPath, string oldText, string newText)
        {
            // Replaces every occurrence of oldText anywhere in the file with newText, including
            // occurrences that span line breaks, and writes the file back in place. Unlike
            // UpdateFile it never returns 1: no match leaves the text unchanged and still returns
            // 0. An empty oldText makes string.Replace throw ArgumentException, which is logged
            // and rethrown.
            try
            {
                if (testTool == "LR")
                {
                    int codepage = 51949;
                    Encoding encoding = Encoding.GetEncoding(codepage);

                    var text = File.ReadAllText(fileFullPath, encoding);

                    // The replacement is ordinal and case-sensitive. That is why CopyScenario runs
                    // separate passes for "HTTP_Template" and "http_template".
                    text = text.Replace(oldText, newText);

                    File.WriteAllText(fileFullPath, text, encoding);
                }
                else if (testTool == "JM")
                {
                    var text = File.ReadAllText(fileFullPath, Encoding.UTF8);

                    text = text.Replace(oldText, newText);

                    File.WriteAllText(fileFullPath, text, Encoding.UTF8);
                }

                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateFileAll Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일에서 메세지 추출하는 함수
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="key"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string GetMessageFromFile(string fileFullPath, string key, int offset)
        {
            // Returns the tail of the first line that contains key, starting at character offset.
            // For example, the line "ERR: disk full" with offset 5 gives "disk full". An offset
            // equal to the line length gives an empty string, and a negative offset or one past
            // the end makes Substring throw, which is logged and rethrown.
            string text = string.Empty;

            try
            {
                string[] lines = File.ReadAllLines(fileFullPath, Encoding.UTF8);

                int number = Array.FindIndex(lines, row => row.Contains(key));

                if (number < 0)
                {
                    return string.Empty;
                }

                text = lines[number].Substring(offset, lines[number].Length - offset);

                return text;
            }
            catch (Exception ex)
            {
                _logger.Error("GetMessageFromFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일에서 지정한 키를 기준으로 그이하 정보삭제
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="searchString"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static int RemoveLineFromFile(string fileFullPath, string searchString)
        {
            // Cuts the file at the first line that contains searchString: that line and every line
            // after it are removed. With no match, the file is rewritten unchanged in
            // Encoding.Default.
            try
            {
                List<string> lines = File.ReadAllLines(fileFullPath, Encoding.Default).ToList();

                // The loop walks backwards and truncates the list at each match, so the last cut
                // is made at the earliest match. For A, B(key), C, D(key): the match at D leaves
                // A, B, C; the match at B then leaves only A.
                for (var i = lines.Count - 1; i >= 0; i--)
                {
                    var line = lines[i];

                    if (line.Contains(searchString))
                    {
                        lines.RemoveRange(i, lines.Count - i);
                    }
                }

                File.WriteAllLines(fileFullPath, lines, Encoding.Default);

                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error("RemoveLineFromFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 파일 복사 함수
        /// </summary>
        /// <param name="testTool"></param>
        /// <param name="inputFileName"></param>
        /// <param name="outFileName"></param>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static int UpdateFilePart(string testTool, string inputFileName, string outFileName, string key, string data)
        {
            // Reads inputFileName, replaces every occurrence of key with data, and writes the
            // result to outFileName, creating or overwriting it; the input file is left as it was.
            // Only "LR" selects the fixed code page, and any other testTool, not only "JM", uses
            // UTF-8. WriteAllText does not create folders, so the folder of outFileName must
            // already exist.
            try
            {
                if (testTool == "LR")
                {
                    int codepage = 51949;
                    Encoding encoding = Encoding.GetEncoding(codepage);


                    var text = File.ReadAllText(inputFileName, encoding);

                    text = text.Replace(key, data);

                    File.WriteAllText(outFileName, text, encoding);
                }
                else
                {
                    var text = File.ReadAllText(inputFileName, Encoding.UTF8);

                    text = text.Replace(key, data);

                    File.WriteAllText(outFileName, text, Encoding.UTF8);
                }

                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateFilePart Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 스크립트 복사 함수
        /// </summary>
        /// <param name="testName"></param>
        /// <param name="pacing"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool CopyScript(string projectName, string rootPath, string folderPath, string testTool, string testName, string pacing)
        {
            // Only the LR branch does any work. It copies the template script folder into the
            // project's script-design folder under testName, renames the .usr file, and patches
            // four lines through UpdateFile. Any other testTool just logs Ended and returns true.
            _logger.Info("CopyScript : Started");

            try
            {
                if (testTool == "LR")
                {
                    // Validation happens only inside the LR branch, because no other branch builds
                    // a path from these names.
                    EnsureChildName(projectName);
                    EnsureChildName(testName);

                    string sourceFolder = Path.Combine(rootPath, "LRIntegrationMgmt", "Script", "HTTP_Template");
                    // Path.Combine keeps the trailing "\\" on the last segment, so targetFolder
                    // ends with a backslash. MoveWorkPathFiles and the concatenations below, such
                    // as targetFolder + testName + ".usr", depend on that ending.
                    string targetFolder = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "220_SCRIPT-DESIGN", testName + "\\" });

                    _logger.Info("CopyScript source :" + sourceFolder);
                    _logger.Info("CopyScript target :" + targetFolder);

                    // MoveWorkPathFiles creates targetFolder itself, so only the project's tree
                    // above it needs to exist. Existing files with the same names are overwritten.
                    FileMgmt.MoveWorkPathFiles(sourceFolder, targetFolder);

                    // The renamed file is the one that the first patch below opens, so the rename
                    // must happen before the patches run.
                    int ret2 = FileMgmt.RenameFile(Path.Combine(targetFolder, @"HTTP_Template.usr"), Path.Combine(targetFolder, testName + ".usr"));

                    if (ret2 == 1)
                    {
                        _logger.Info("CopyScript : Failed");
                        return false;
                    }

                    // Each call replaces one whole line: the .usr line that names the parameter
                    // file, two lines in ScriptUploadMetadata.xml, and the pacing line in
                    // default.usp. All four run before any result is checked, so one missing key
                    // still leaves the other patches applied.
                    int ret3 = FileMgmt.UpdateFile(testTool, targetFolder + testName + ".usr", @"HTTP_Template.prm", @"ParameterFile=" + testName + ".prm");
                    int ret4 = FileMgmt.UpdateFile(testTool, targetFolder + @"ScriptUploadMetadata.xml", @"HTTP_Template</ScriptName>", @"  <ScriptName>" + testName + "</ScriptName>");
                    int ret5 = FileMgmt.UpdateFile(testTool, targetFolder + @"ScriptUploadMetadata.xml", @"HTTP_Template.usr", @"    <FileEntry Name=""" + testName + @".usr"" Filter=""4"" />");
                    // The pacing value is written inside double quotes exactly as it was passed,
                    // with no parsing or unit conversion.
                    int ret6 = FileMgmt.UpdateFile(testTool, targetFolder + "default.usp", @"RunLogicPaceConstTime", @"RunLogicPaceConstTime=""" + pacing + @"""");

                    if (ret3 == 1 || ret4 == 1 || ret5 == 1 || ret6 == 1)
                    {
                        _logger.Info("CopyScript : Failed");
                        return false;
                    }

                    // The LR path returns from here without logging Ended, so the log shows only
                    // Started for a successful LR copy.
                    return true;
                }

                _logger.Info("CopyScript : Ended");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("CopyScript Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 시나리오 복사 함수
        /// </summary>
        /// <param name="testName"></param>
        /// <param name="testType"></param>
        /// <param name="rbCount"></param>
        /// <param name="vUser"></param>
        /// <param name="pacingTime"></param>
        /// <param name="rampUp"></param>
        /// <param name="stepCount"></param>
        /// <param name="duration"></param>
        /// <param name="connectionString"></param>
        /// <param name="influxDbUrl"></param>
        /// <param name="influxDbToken"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool CopyScenario(string projectName, string rootPath, string folderPath, string testTool, string testName, string testType, string rbCount, string vUser,
                               string pacingTime, string rampUp, string stepCount, string duration, string connectionString, string influxDbUrl, string influxDbToken)
        {
            // Builds a scenario file for testName from a template and then patches it. Unlike most
            // helpers here, it catches every exception, logs it and returns false instead of
            // rethrowing, so BizException, validation errors and parse errors reach the caller
            // only as false.
            _logger.Info("CopyScenario : Started");

            try
            {
                // All three names are checked before any path is built. For JM, testType becomes a
                // folder name below, so this check applies to it as well.
                EnsureChildName(projectName);
                EnsureChildName(testName);
                EnsureChildName(testType);
                if (testTool == "LR")
                {
                    string fileFullPath = string.Empty;
                    string targetFileFullPath = string.Empty;
                    string type = string.Empty;

                    // testType is compared with the enum member names. Each of the three
                    // recognized types maps to a short tag, a template and a target folder. For
                    // the 단위부하 member with vUser "5", the template is
                    // Scenario_Template_5User_SST.lrs; the other two types always use the 1User
                    // template. Any other testType leaves both paths empty, so the read below
                    // throws and the method returns false.
                    if (testType == PerfTestType.단위부하.ToString())
                    {
                        type = "SST";

                        fileFullPath = Path.Combine(rootPath, "LRIntegrationMgmt", "Scenario", "Scenario_Template_" + vUser + "User_" + type + ".lrs");
                        targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "SINGLE-SCENARIO-TEST", testName + ".lrs" });
                    }
                    else if (testType == PerfTestType.목표부하.ToString())
                    {
                        type = "CT";

                        fileFullPath = Path.Combine(rootPath, "LRIntegrationMgmt", "Scenario", "Scenario_Template_1User_" + type + ".lrs");
                        targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "COMPOUND-TEST", testName + ".lrs" });
                    }
                    else if (testType == PerfTestType.과부하.ToString())
                    {
                        type = "ST";

                        fileFullPath = Path.Combine(rootPath, "LRIntegrationMgmt", "Scenario", "Scenario_Template_1User_" + type + ".lrs");
                        targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "SCALABILITY-TEST", testName + ".lrs" });
                    }

                    string sourcePathName = fileFullPath;

                    _logger.Info("CopyScenario source : " + sourcePathName + " target : " + targetFileFullPath);

                    // Copies the template to the target while renaming every HTTP_Template to
                    // testName. The target's SCENARIO-DESIGN subfolder must already exist, for
                    // example from CreateProjectFolder with "ENG".
                    int ret1 = FileMgmt.UpdateFilePart(testTool, sourcePathName, targetFileFullPath, @"HTTP_Template", testName);

                    if (ret1 == 0)
                    {
                        // These passes run on the file just written. The project placeholder, the
                        // lower-case template name and the template's own file-name stem are
                        // swapped first, then the fixed defaults for run time, pacing and
                        // AutoSetResults are overwritten.
                        int ret2 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"myproject", projectName);
                        int ret3 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"http_template", testName);
                        int ret4 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"Scenario_Template_" + vUser + "User_" + type, testName);
                        int ret5 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"<RunFor>120</RunFor>", @"<RunFor>" + duration + "</RunFor>");
                        // pacingTime is parsed as a float using the current culture and multiplied
                        // by 1000. For example, "1.5" becomes RunLogicPaceConstTime=1500. A
                        // non-numeric value throws, and the method returns false.
                        int ret6 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"RunLogicPaceConstTime=60", @"RunLogicPaceConstTime=" + (float.Parse(pacingTime) * 1000) + "");
                        int ret7 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"AutoSetResults=1", @"AutoSetResults=0");

                        if (ret2 == 1 || ret3 == 1 || ret4 == 1 || ret5 == 1 || ret6 == 1 )
                        {
                            // This BizException is caught by this method's own catch block,
                            // logged, and turned into a false result.
                            throw new Backend.Helpers.Exceptions.BizException("테스트 시나리오 생성작업(UpdateFileAll)이 실패하였습니다.관리자에게 문의하시기 바랍니다.");
                        }
                    }
                    else
                    {
                        _logger.Info("CopyScenario : Failed");
                        return false;
                    }
                }
                else if (testTool == "JM")
                {
                    string sourcePathName = string.Empty;

                    // The template depends on both counts: rbCount above 0 selects the full
                    // template, and rbCount 0 selects the PTonly one; in both cases vUser must be
                    // above 0. Both strings go through int.Parse, so a non-numeric value throws
                    // and the method returns false.
                    if (int.Parse(vUser) > 0 && int.Parse(rbCount) > 0)
                    {
                        sourcePathName = Path.Combine(rootPath, "JMIntegrationMgmt", "Scenario", @$"HTTP_Template.jmx");
                    }
                    else if (int.Parse(vUser) > 0 && int.Parse(rbCount) == 0)
                    {
                        sourcePathName = Path.Combine(rootPath, "JMIntegrationMgmt", "Scenario", @$"HTTP_Template_PTonly.jmx");
                    }

                    // JM scenarios go into the Korean tree, in a subfolder named by testType
                    // itself. DeleteTestScenario and UpdateScenario rebuild the same path.
                    string targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_설계", "230_시나리오설계", testType, testName+".jmx" });

                    // Only 단위부하 produces a scenario here. For any other testType nothing is
                    // written and the method still returns true. Because && short-circuits, the
                    // copy runs only after the type test passes.
                    if (testType == PerfTestType.단위부하.ToString() && FileMgmt.UpdateFilePart(testTool, sourcePathName, targetFileFullPath, @"HTTP_Template", testName) == 0)
                    {
                        int ret1 = 0;
                        int ret2 = 0;
                        int ret3 = 0;
                        int ret4 = 0;
                        int ret5 = 0;
                        int ret6 = 0;
                        int ret7 = 0;
                        int ret8 = 0;
                        int ret9 = 0;
                        int ret10 = 0;
                        int ret13 = 0;
                        int ret14 = 0;
                        int ret15 = 0;

                        // The thread-group lines are rewritten only when rbCount is exactly "0".
                        // The variable names are built from the part of testName before its first
                        // underscore. For example, testName "T01_login" gives ${T01_vuser} and
                        // ${T01_pacingTime}.
                        if (rbCount == "0")
                        {
                            ret1 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroup", @"      <com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroup guiclass=""com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroupGui"" testclass=""com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroup"" testname=""" + testName + @""" enabled=""true"">");
                            ret2 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"ThreadGroup.on_sample_error", @"        <stringProp name=""ThreadGroup.on_sample_error"">continue</stringProp>");
                            ret3 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"TargetLevel", @"          <stringProp name=""TargetLevel"">${" + testName.Split('_')[0] + @"_vuser}</stringProp>");
                            ret4 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"RampUp", @"        <stringProp name=""RampUp"">" + rampUp + @"</stringProp>");
                            ret5 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"Steps", @"        <stringProp name=""Steps"">" + stepCount + @"</stringProp>");
                            ret6 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"Hold", @"        <stringProp name=""Hold"">" + duration + @"</stringProp>");
                            // The extra " \r\n" is written into the replaced line, so once
                            // WriteAllLines adds its own newline an empty line follows the pacing
                            // element.
                            ret7 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"PacingController.FixedTime", @"            <stringProp name=""PacingController.FixedTime"">${" + testName.Split('_')[0] + @"_pacingTime}</stringProp>" + " \r\n");
                            ret8 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"<stringProp name=""Argument.name"">testId_vuser</stringProp>", @"<stringProp name=""Argument.name"">" + testName.Split('_')[0] + @"_vuser</stringProp>");
                            ret9 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"<stringProp name=""Argument.name"">testId_pacingTime</stringProp>", @"<stringProp name=""Argument.name"">" + testName.Split('_')[0] + @"_pacingTime</stringProp>");
                        }

                        

                        
                        // Points the results CSV into the Korean evaluation tree at
                        // testType/testName/testName.csv. Only the path text is written here; the
                        // testName folder itself is not created.
                        ret10 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"<!--Test Result File Location-->", @"        <stringProp name=""filename"">" + Path.Combine(folderPath, projectName, "400_평가", "410_결과수집", testType, testName, testName + ".csv") + @"</stringProp>");
                        // Fills in the values of the two user variables. The line after each name
                        // line holds the value between its first '>' and the next '<', and that
                        // value is replaced with vUser or pacingTime. For "<stringProp
                        // name="Argument.value">10</stringProp>", the inner "10" becomes the new
                        // value. The loop stops after the pacingTime line, so the vuser line must
                        // come first.
                        List<string> lines = File.ReadAllLines(targetFileFullPath, Encoding.UTF8).ToList();
                        for (var i = 0; i <= lines.Count - 1; i++)
                        {
                            if (lines[i].Contains(@"<stringProp name=""Argument.name"">" + testName.Split('_')[0] + @"_vuser</stringProp>"))
                            {
                                lines[i + 1] = lines[i + 1].Replace(lines[i + 1].Split('>')[1].Split('<')[0], vUser.ToString());
                            }
                            if (lines[i].Contains(@"<stringProp name=""Argument.name"">" + testName.Split('_')[0] + @"_pacingTime</stringProp>"))
                            {
                                lines[i + 1] = lines[i + 1].Replace(lines[i + 1].Split('>')[1].Split('<')[0], pacingTime.ToString());
                                break;
                            }
                        }
                        // File.WriteAllLines without an encoding argument writes UTF-8 without a
                        // byte order mark. The UpdateFile calls that follow write UTF-8 with one.
                        File.WriteAllLines(targetFileFullPath, lines);

                        

                        // Replaces the placeholder lines for the metrics URL, the token and the
                        // run id. The run id becomes projectName-testName, which UpdateScenario
                        // later searches for when it sets a new runId.
                        ret13 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"http://localhost:8086", @"              <stringProp name=""Argument.value"">" + influxDbUrl + @"/</stringProp>");
                        ret14 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"put token here", @"              <stringProp name=""Argument.value"">" + influxDbToken + @"</stringProp>");
                        ret15 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"<stringProp name=""Argument.value"">R001</stringProp>", @"              <stringProp name=""Argument.value"">" + projectName + "-" + testName + @"</stringProp>");
                        
                        if (ret1 == 1 || ret2 == 1 || ret3 == 1 || ret4 == 1 || ret5 == 1 || ret6 == 1 || ret7 == 1 || ret8 == 1 || ret9 == 1 || ret10 == 1 ||
                            ret13 == 1 || ret14 == 1 || ret15 == 1)
                        {
                            _logger.Info($"CopyScenario : Failed ret1:{ret1},ret2:{ret2},ret3:{ret3},ret4:{ret4},ret5:{ret5},ret6:{ret6},ret7:{ret7},ret8:{ret8},ret9:{ret9},ret10:{ret10}," +
                                $"ret11:{ret13},ret12:{ret14},ret13:{ret15}");
                            return false;
                        }
                    }
                    
                }

                _logger.Info("CopyScenario : Ended");

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("CopyScenario Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));

                // Returning false here rather than rethrowing is what makes every failure in this
                // method, including the BizExceptions above, look the same to the caller.
                return false;
            }
        }

        /// <summary>
        /// 스크립트 생성 함수
        /// </summary>
        /// <param name="testName"></param>
        /// <param name="pacing"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool UpdateScript(string projectName, string rootPath, string folderPath, string testTool, string testName, string pacing)
        {
            // Only LR is handled. It checks that the script folder exists and then rewrites the
            // pacing line in default.usp through UpdateFile. For any other testTool it logs Ended
            // and returns true.
            _logger.Info("UpdateScript : Started");

            try
            {
                if (testTool == "LR")
                {
                    EnsureChildName(projectName);
                    EnsureChildName(testName);

                    // The path is built with string.Format rather than Path.Combine, so folderPath
                    // must end with a backslash, and the folder names here are the Korean ones.
                    string scenarioFolder = string.Format("{0}{1}\\200_설계\\220_스크립트설계\\{2}", folderPath, projectName, testName);

                    if (!Directory.Exists(scenarioFolder))
                    {
                        // This BizException is logged and rethrown by the catch below, unlike in
                        // CopyScenario, where such errors become false.
                        throw new Backend.Helpers.Exceptions.BizException("대상 스크립트가 없습니다.");
                    }

                    // The pacing value is written inside quotes as it was passed, in the same form
                    // CopyScript uses. A missing key returns 1 and turns into false below.
                    int ret3 = FileMgmt.UpdateFile(testTool, Path.Combine(scenarioFolder, "default.usp"), @"RunLogicPaceConstTime", @"RunLogicPaceConstTime=""" + pacing + @"""");

                    if (ret3 == 1)
                    {
                        _logger.Info("UpdateScript : Failed");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateScript Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            _logger.Info("UpdateScript : Ended");

            return true;
        }

        /// <summary>
        /// 시나리오 업데이트
        /// </summary>
        /// <param name="testType"></param>
        /// <param name="vUser"></param>
        /// <param name="rampUp"></param>
        /// <param name="stepCount"></param>
        /// <param name="duration"></param>
        /// <param name="pacingTime"></param>
        /// <param name="runId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool UpdateScenario(string projectName, string rootPath, string folderPath, string testTool, string testName, string testType, string sample_error,
                                   string vUser, string rampUp, string stepCount, string duration, string pacingTime, string unit, string runId)
        {
            // Updates an existing scenario. The LR branch repeats CopyScenario's LR steps and so
            // regenerates the .lrs from its template. The JM branch first validates the existing
            // .jmx and then changes only the values that were passed non-empty. Failures are
            // logged and rethrown.
            _logger.Info("UpdateScenario : Started");

            try
            {
                EnsureChildName(projectName);
                EnsureChildName(testName);
                EnsureChildName(testType);
                if (testTool == "LR")
                {
                    string fileFullPath = string.Empty;
                    string targetFileFullPath = string.Empty;
                    string type = string.Empty;

                    // The same mapping from test type to tag, template and target as in
                    // CopyScenario. An unrecognized testType leaves the paths empty, and the read
                    // throws.
                    if (testType == PerfTestType.단위부하.ToString())
                    {
                        type = "SST";
                        fileFullPath = Path.Combine(rootPath, "LRIntegrationMgmt", "Scenario", "Scenario_Template_" + vUser + "User_" + type + ".lrs");
                        targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "SINGLE-SCENARIO-TEST", testName + ".lrs" });
                    }
                    else if (testType == PerfTestType.목표부하.ToString())
                    {
                        type = "CT";
                        fileFullPath = Path.Combine(rootPath, "LRIntegrationMgmt", "Scenario", "Scenario_Template_1User_" + type + ".lrs");
                        targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "COMPOUND-TEST", testName + ".lrs" });
                    }
                    else if (testType == PerfTestType.과부하.ToString())
                    {
                        type = "ST";
                        fileFullPath = Path.Combine(rootPath, "LRIntegrationMgmt", "Scenario", "Scenario_Template_1User_" + type + ".lrs");
                        targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "SCALABILITY-TEST", testName + ".lrs" });
                    }

                    string sourcePathName = fileFullPath;

                    _logger.Info("UpdateScenario source : " + sourcePathName + " target : " + targetFileFullPath);

                    int ret1 = FileMgmt.UpdateFilePart(testTool, sourcePathName, targetFileFullPath, @"HTTP_Template", testName);

                    if (ret1 == 0)
                    {
                        int ret2 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"myproject", projectName);
                        int ret3 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"http_template", testName);
                        int ret4 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"Scenario_Template_" + vUser + "User_" + type, testName);
                        int ret5 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"<RunFor>120</RunFor>", @"<RunFor>" + duration + "</RunFor>");
                        // As in CopyScenario, pacingTime is parsed in the current culture and
                        // scaled by 1000 before being written.
                        int ret6 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"RunLogicPaceConstTime=60", @"RunLogicPaceConstTime=" + (float.Parse(pacingTime) * 1000) + "");
                        int ret7 = FileMgmt.UpdateFileAll(testTool, targetFileFullPath, @"AutoSetResults=1", @"AutoSetResults=0");

                        if (ret2 == 1 || ret3 == 1 || ret4 == 1 || ret5 == 1 || ret6 == 1 )
                        {
                            throw new Backend.Helpers.Exceptions.BizException("테스트 시나리오 생성작업(UpdateFileAll)이 실패하였습니다.관리자에게 문의하시기 바랍니다.");
                        }
                    }
                    else
                    {
                        _logger.Info("UpdateScenario : Failed");
                        return false;
                    }
                }
                else if (testTool == "JM")
                {
                    string targetFileFullPath = string.Empty;

                    if (testType == PerfTestType.단위부하.ToString())
                    {
                        // 단위부하 scenarios are named after testName, while the other types share one
                        // file named projectName_testType.jmx within their testType folder.
                        targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_설계", "230_시나리오설계", testType, testName+".jmx" });
                    } else
                    {
                        targetFileFullPath = Path.Combine(new string[] { folderPath, projectName, "200_설계", "230_시나리오설계", testType, projectName + "_"+testType+".jmx" });
                    }
                    
                    // lines is read once and is used only by the checks and lookups below. Each
                    // update that follows reads and writes the file again, so lines does not
                    // reflect those changes.
                    List<string> lines = File.ReadAllLines(targetFileFullPath, Encoding.UTF8).ToList();

                    // tgl and pgl also decide further down which duration field is written, and
                    // whether RampUp and Steps are written at all.
                    List<string> tgl = lines.Where(x => x.Contains("ConcurrencyThreadGroup")).ToList();
                    List<string> pgl = lines.Where(x => x.Contains("SteppingThreadGroup")).ToList();

                    if (tgl.Count == 0 && pgl.Count == 0)
                    {
                        // 1. Validation Check
                        throw new Backend.Helpers.Exceptions.BizException("ConcurrencyThreadGroup 또는 SteppingThreadGroup가 정의되어 있지 않습니다.");
                    }

                    var tgl2 = lines.Where(x => x.Contains("TransactionControllerGui")).ToList();

                    if (tgl2.Count == 0)
                    {
                        // 2.2 Validation Check
                        throw new Backend.Helpers.Exceptions.BizException("트랜잭션 컨트롤러가 정의되어 있지 않습니다.");
                    }

                    // Every transaction controller line must contain testName; the first one that
                    // does not aborts the update with a BizException before anything is written.
                    foreach (var item in tgl2)
                    {
                        if (!item.Contains(testName))
                        {
                            // 3.2.2.1.1 Validation Check
                            throw new Backend.Helpers.Exceptions.BizException("트랜잭션명은 반드시 Id_Testcase명을 포함해야 합니다.");
                        }
                    }

                    // The same prefix rule as in CopyScenario: for "T01_login", the file must
                    // contain a line ending in T01_vuser</stringProp>.
                    tgl2 = lines.Where(x => x.Contains(testName.Split('_')[0] + "_vuser</stringProp>")).ToList();

                    if (tgl2.Count == 0)
                    {
                        // 2.4 Validation Check
                        throw new Backend.Helpers.Exceptions.BizException("사용자정의변수에 vuser 변수가 정의되어 있지 않습니다.");
                    }

                    tgl2 = lines.Where(x => x.Contains(testName.Split('_')[0] + "_pacingTime</stringProp>")).ToList();

                    if (tgl2.Count == 0)
                    {
                        // 2.5 Validation Check
                        throw new Backend.Helpers.Exceptions.BizException("사용자정의변수에 pacinfgTime 변수가 정의되어 있지 않습니다.");
                    }

                    int ret1 = 0;
                    int ret2 = 0;
                    int ret3 = 0;
                    int ret4 = 0;
                    int ret5 = 0;
                    int ret6 = 0;
                    int ret7 = 0;
                    int ret8 = 0;
                    int ret9 = 0;
                    int ret10 = 0;

                    // A null or empty argument means the field is left as it is. Each non-empty
                    // argument triggers its own full read and write of the file.
                    if (!String.IsNullOrEmpty(vUser))
                    {
                        // UpdateFileNextLine replaces the line after the name line, which is the
                        // value line in this layout.
                        ret1 = FileMgmt.UpdateFileNextLine(testTool, targetFileFullPath, $@"<stringProp name=""Argument.name"">{testName.Split('_')[0]}_vuser</stringProp>", @"              <stringProp name=""Argument.value"">" + vUser + @"</stringProp>");
                    }
                    if (!String.IsNullOrEmpty(pacingTime))
                    {
                        ret2 = FileMgmt.UpdateFileNextLine(testTool, targetFileFullPath, $@"<stringProp name=""Argument.name"">{testName.Split('_')[0]}_pacingTime</stringProp>", @"              <stringProp name=""Argument.value"">" + pacingTime + @"</stringProp>");
                    }
                    if (!String.IsNullOrEmpty(sample_error))
                    {
                        // UpdateFile1 replaces every line that contains the key, so all thread
                        // groups in a shared file receive the same error action.
                        ret3 = FileMgmt.UpdateFile1(testTool, targetFileFullPath, @"ThreadGroup.on_sample_error", @"        <stringProp name=""ThreadGroup.on_sample_error"">" + sample_error + @"</stringProp>");
                    }
                    // RampUp and Steps are written only when a ConcurrencyThreadGroup is present.
                    // Files that contain only SteppingThreadGroup keep their values.
                    if (tgl.Count > 0)
                    {
                        if (!String.IsNullOrEmpty(rampUp))
                        {
                            ret4 = FileMgmt.UpdateFile1(testTool, targetFileFullPath, @"RampUp", @"        <stringProp name=""RampUp"">" + rampUp + @"</stringProp>");
                        }
                        if (!String.IsNullOrEmpty(stepCount))
                        {
                            ret5 = FileMgmt.UpdateFile1(testTool, targetFileFullPath, @"Steps", @"        <stringProp name=""Steps"">" + stepCount + @"</stringProp>");
                        }
                    }
                    // duration goes to Hold in concurrency groups and to flighttime in stepping
                    // groups; when both group kinds exist, only Hold is written.
                    if (tgl.Count > 0 && !String.IsNullOrEmpty(duration))
                    {
                        ret6 = FileMgmt.UpdateFile1(testTool, targetFileFullPath, @"Hold", @"        <stringProp name=""Hold"">" + duration + @"</stringProp>");
                    }
                    else if (pgl.Count > 0 && !String.IsNullOrEmpty(duration))
                    {
                        ret6 = FileMgmt.UpdateFile1(testTool, targetFileFullPath, @"flighttime", @"        <stringProp name=""flighttime"">" + duration + @"</stringProp>");
                    }
                    

                    // These checks use the snapshot taken before the edits above. Once a marker
                    // has been replaced by a runId, later calls no longer find it, and the
                    // existing runId stays in place.
                    tgl2 = lines.Where(x => x.Contains(@"<stringProp name=""Argument.value"">R001</stringProp>")).ToList();
                    if (tgl2.Count > 0)
                    {
                        if (!String.IsNullOrEmpty(runId))
                        {
                            ret8 = FileMgmt.UpdateFile(testTool, targetFileFullPath, @"R001", @"              <stringProp name=""Argument.value"">" + runId + @"</stringProp>");
                        }
                    }

                    // This matches the run id that CopyScenario wrote as projectName-testName.
                    // Only 단위부하 files are changed here.
                    tgl2 = lines.Where(x => x.Contains(projectName + "-" + testName)).ToList();
                    if (tgl2.Count > 0)
                    {
                        if (!String.IsNullOrEmpty(runId))
                        {
                            if (testType == PerfTestType.단위부하.ToString())
                            {
                                ret9 = FileMgmt.UpdateFile(testTool, targetFileFullPath, projectName + "-" + testName, @"              <stringProp name=""Argument.value"">" + runId + @"</stringProp>");
                            }
                        }
                    }

                    // This form of run id belongs to the shared projectName_testType files, so
                    // only 목표부하 and 과부하 are changed here.
                    tgl2 = lines.Where(x => x.Contains(projectName + "-" + projectName + "_" + testType)).ToList();
                    if (tgl2.Count > 0)
                    {
                        if (!String.IsNullOrEmpty(runId))
                        {
                            if (testType == PerfTestType.목표부하.ToString() || testType == PerfTestType.과부하.ToString())
                            {
                                ret10 = FileMgmt.UpdateFile(testTool, targetFileFullPath, projectName + "-" + projectName + "_" + testType, @"              <stringProp name=""Argument.value"">" + runId + @"</stringProp>");
                            }
                        }
                    }

                    // Any value of 1 means a key line was missing. The earlier updates stay
                    // written, and the method returns false after logging every code.
                    if (ret1 == 1 || ret2 == 1 || ret3 == 1 || ret4 == 1 || ret5 == 1 || ret6 == 1 || ret7 == 1 || ret8 == 1 || ret9 == 1 || ret10 == 1)
                    {
                        _logger.Info($"UpdateScenario : Failed ret1:{ret1},ret2:{ret2},ret3:{ret3},ret4:{ret4},ret5:{ret5},ret6:{ret6},ret7:{ret7},ret8:{ret8},ret9:{ret9},ret10:{ret10}");
                        return false;
                    }

                }

                _logger.Info("UpdateScenario : Ended");

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateScenario Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 다음라인 업데이트함수
        /// </summary>
        /// <param name="testTool"></param>
        /// <param name="fileFullPath"></param>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static int UpdateFileNextLine(string testTool, string fileFullPath, string key, string data)
        {
            // For JM, finds the first line that contains key and replaces the line after it with
            // data. If the match is the last line, the index is out of range and the error is
            // logged and rethrown. For LR, it replaces the matched line itself and uses
            // Encoding.Default instead of the fixed code page. Returns 1 when nothing matches.
            try
            {
                if (testTool == "LR")
                {
                    string[] lines = File.ReadAllLines(fileFullPath, Encoding.Default);

                    int number = Array.FindIndex(lines, row => row.Contains(key));

                    if (number < 0)
                    {
                        return 1;
                    }

                    lines[number] = data;

                    File.WriteAllLines(fileFullPath, lines, Encoding.Default);
                }
                else if (testTool == "JM")
                {
                    string[] lines = File.ReadAllLines(fileFullPath, Encoding.UTF8);

                    int number = Array.FindIndex(lines, row => row.Contains(key));

                    if (number < 0)
                    {
                        return 1;
                    }

                    lines[number + 1] = data;

                    File.WriteAllLines(fileFullPath, lines, Encoding.UTF8);
                }

                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateFile Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 지정된 스크립트 삭제
        /// </summary>
        /// <param name="testName"></param>
        /// <exception cref="Exception"></exception>
        public static void DeleteTestScript(string projectName, string folderPath, string testTool, string testName, bool confirm)
        {
            // Only LR is handled: it recursively removes the testName script folder in the English
            // tree. Other tool values log Started and Ended and do nothing else.
            try
            {
                _logger.Info("DeleteTestScript : Started");

                EnsureChildName(projectName);
                EnsureChildName(testName);

                if (testTool == "LR")
                {
                    string path = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "220_SCRIPT-DESIGN", testName });

                    // FolderDelete treats a missing folder as success, so deleting a script that
                    // does not exist does not fail.
                    FolderDelete(path, confirm);
                }

                _logger.Info("DeleteTestScript : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("DeleteTestScript Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 지정된 시나리오 삭제 함수
        /// </summary>
        /// <exception cref="Exception"></exception>
        public static void DeleteTestScenario(string projectName, string testTool, string folderPath, string testName, string testType)
        {
            // Deletes a single scenario file: the .lrs for LR or the .jmx for JM. The JM path is
            // the same one CopyScenario writes to. A missing file is not an error, because
            // FileDelete checks for it first.
            try
            {
                _logger.Info("DeleteTestScenario : Started");

                EnsureChildName(projectName);
                EnsureChildName(testType);
                EnsureChildName(testName);

                if (testTool == "LR")
                {
                    string path = Path.Combine(new string[] { folderPath, projectName, "200_DESIGN", "220_SCRIPT-DESIGN", testType, testName +".lrs" });

                    FileDelete(path);
                }
                else if (testTool == "JM")
                {
                    string path = Path.Combine(new string[] { folderPath, projectName, "200_설계", "230_시나리오설계", testType, testName + ".jmx" });

                    FileDelete(path);
                }

                _logger.Info("DeleteTestScenario : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("DeleteTestScenario Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 프로젝트 삭제 함수
        /// </summary>
        /// <param name="FolderPath"></param>
        /// <param name="ProjectName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool DeleteProject(string FolderPath, string ProjectName)
        {
            // Removes the whole project tree under FolderPath. EnsureChildName is what stops a
            // name such as ".." or one containing a separator from pointing the recursive delete
            // at FolderPath itself or beyond it.
            try
            {
                _logger.Info("DeleteProject : Started");

                EnsureChildName(ProjectName);

                string path = Path.Combine(FolderPath, ProjectName);

                // FolderDelete either returns true or throws, so failures reach the catch block
                // below rather than this branch.
                if (!FolderDelete(path, true))
                {
                    return false;
                }

                _logger.Info("DeleteProject : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("DeleteProject Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return true;
        }

        /// <summary>
        /// 쿼리 실행함수
        /// Linq 기반
        /// </summary>
        /// <param name="source"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static IEnumerable<string> RunQuery(IEnumerable<string> source, int num)
        {
            // Sorts lines in descending order by the space-separated field at index num. The query
            // is deferred, so splitting and sorting happen when the caller enumerates it, and a
            // line with fewer than num+1 fields throws at that point rather than here. The
            // comparison is on strings, so "9" sorts above "10".
            var query =
         from line in source
         let fields = line.Split(' ')
         orderby fields[num] descending
         select line;
            return query;
        }

        /// <summary>
        /// X축 눈금리 월정보를 숫자로 변환함
        /// </summary>
        /// <param name="mon">월</param>
        /// <returns>月 정수형</returns>
        public static string GetMonth(string mon)
        {
            // Maps three-letter English month abbreviations to two-digit strings,
            // case-sensitively. Anything else, including "jan" or "January", returns "00".
            switch (mon)
            {
                case "Jan":
                    return "01";
                case "Feb":
                    return "02";
                case "Mar":
                    return "03";
                case "Apr":
                    return "04";
                case "May":
                    return "05";
                case "Jun":
                    return "06";
                case "Jul":
                    return "07";
                case "Aug":
                    return "08";
                case "Sep":
                    return "09";
                case "Oct":
                    return "10";
                case "Nov":
                    return "11";
                case "Dec":
                    return "12";
                default:
                    return "00";
            }
        }

        /// <summary>
        /// CSV 파일 데이터테이블로 가져오기
        /// 쉼표개수 기준 
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <returns></returns>
        public static DataTable GetCSVtoDataTable(string fileFullPath)
        {
            // The first line decides the layout. If it contains a comma, it supplies the column
            // names. Otherwise the whole line becomes the single column name and only the first
            // field of each later row is kept. An empty file makes ReadLine return null and
            // Contains throw, which is logged and rethrown.
            DataTable dt = new DataTable();

            using (var sr = new StreamReader(fileFullPath, Encoding.Default))
            {
                try
                {
                    string line = sr.ReadLine();

                    if (line.Contains(','))
                    {
                        // Headers are split on every comma, with no handling of quotes, while data
                        // rows use the quote-aware split below. A quoted header that contains a
                        // comma therefore adds extra columns.
                        string[] headers = line.Split(',');

                        foreach (string header in headers)
                        {
                            dt.Columns.Add(header);
                        }

                        while (!sr.EndOfStream)
                        {
                            // Splits at commas that are followed by an even number of quote
                            // characters up to the end of the line, which means commas outside
                            // quoted fields. For a,"b,c",d the result is a, "b,c" and d; the
                            // quotes are kept in the value.
                            string[] rows = Regex.Split(sr.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                            DataRow dr = dt.NewRow();

                            // Exactly as many values as there are headers are copied. A row with
                            // fewer fields throws IndexOutOfRangeException, and extra fields are
                            // dropped.
                            for (int i = 0; i < headers.Length; i++)
                            {
                                dr[i] = rows[i];
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                    else
                    {
                        dt.Columns.Add(line);

                        while (!sr.EndOfStream)
                        {
                            string[] rows = Regex.Split(sr.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                            DataRow dr = dt.NewRow();

                            // Only the first field is kept, because the table has a single column.
                            dr[0] = rows[0];

                            dt.Rows.Add(dr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("RetrieveCSVtoDataTable Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                    throw;
                }
            }

            return dt;
        }

        /// <summary>
        /// CSV 파일 JSon Array 문자열로 반환함
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string ConvertCsvFileToJsonObject(string path)
        {
            // Turns a CSV file into a JSON array of objects whose keys come from the header row
            // and whose values are all strings. For example, the header "id,count" with the row
            // "x,3" gives [{"id":"x","count":"3"}]. Splitting is on plain commas, so quoted commas
            // are not respected.
            try
            {
                var csv = new List<string[]>();

                var lines = System.IO.File.ReadAllLines(path);

                foreach (string line in lines)
                    csv.Add(line.Split(','));

                // An empty file makes lines[0] throw. Duplicate header names make Dictionary.Add
                // throw, and a row with fewer fields than the header throws on csv[i][j]; all of
                // these are logged and rethrown.
                var properties = lines[0].Split(',');

                var listObjResult = new List<Dictionary<string, string>>();

                for (int i = 1; i < lines.Length; i++)
                {
                    var objResult = new Dictionary<string, string>();
                    for (int j = 0; j < properties.Length; j++)
                        objResult.Add(properties[j], csv[i][j]);

                    listObjResult.Add(objResult);
                }
                // The dictionaries are serialized in insertion order, so each object's keys follow
                // the column order of the header.
                return Newtonsoft.Json.JsonConvert.SerializeObject(listObjResult);
            }
            catch (Exception ex)
            {
                _logger.Error("ConvertCsvFileToJsonObject Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// CSV 파일 리스트 형태로 반환
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<string[]> ConvertCsvFileToListObject(string path)
        {
            // Returns every line split on plain commas, with the header row as element 0. Quotes
            // get no special handling, and rows may have different lengths.
            try
            {
                var csv = new List<string[]>();

                var lines = System.IO.File.ReadAllLines(path);

                foreach (string line in lines)
                    csv.Add(line.Split(','));

                return csv;
            }
            catch (Exception ex)
            {
                _logger.Error("ConvertCsvFileToListObject Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// 제메터 설정
        /// </summary>
        /// <param name="toolPath"></param>
        /// <exception cref="Exception"></exception>
        public static void CheckJmeter(string toolPath)
        {
            // Does nothing when the toolPath folder exists. Otherwise it passes the archive
            // bundled under wwwroot to Util.UnzipDirectory with a fixed drive root as the target.
            // The extraction target does not depend on toolPath.
            if (!Directory.Exists(toolPath))
            {
                try
                {
                    string zipFilePath = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory, "wwwroot", "JMIntegrationMgmt", "Lib", "apache-jmeter-5.6.3.zip" });
                    string zipFileExtractPath = @"C:\";

                    Backend.Helpers.Util.UnzipDirectory(zipFilePath, zipFileExtractPath);
                }
                catch (Exception ex)
                {
                    _logger.Error("SetJMeterPath Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                    throw;
                }
            }
        }

        /// <summary>
        /// Selenium template 복사하는
        /// </summary>
        /// <param name="testName"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool CopySeleniumTemplate(string projectName, string folderPath, string testName)
        {
            // Copies the template script from the application base folder into the Korean tree's
            // UI automation folder, named testName.py. File.Copy without overwrite throws if that
            // file already exists, and it also throws if the target folder is missing; both cases
            // are logged and rethrown.
            try
            {
                EnsureChildName(projectName);
                EnsureChildName(testName);

                string sourcePathName = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory, "SeleniumMgmt", "Script", "test_template.py" });
                string targetPathName = Path.Combine(new string[] { folderPath, projectName, "200_설계", "230_시나리오설계", "UI자동화", testName+".py" });

                _logger.Info("CopySeleniumTemplate source : " + sourcePathName + " target : " + targetPathName);

                File.Copy(sourcePathName, targetPathName);
            }
            catch (Exception ex)
            {
                _logger.Error("CopySeleniumTemplate Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Works like the comma version, but the header line is split on csvDelimiter, while data
        /// rows are still split on commas by the regex. A header line that does not contain the
        /// delimiter produces a single column.
        /// </summary>
        public static DataTable GetCSVtoDataTable(string fileFullPath, char csvDelimiter)
        {
            DataTable dt = new DataTable();

            using (var sr = new StreamReader(fileFullPath, Encoding.Default))
            {
                try
                {
                    string line = sr.ReadLine();

                    if (line.Contains(csvDelimiter))
                    {
                        string[] headers = line.Split(csvDelimiter);

                        foreach (string header in headers)
                        {
                            dt.Columns.Add(header);
                        }

                        while (!sr.EndOfStream)
                        {
                            string[] rows = Regex.Split(sr.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                            DataRow dr = dt.NewRow();

                            for (int i = 0; i < headers.Length; i++)
                            {
                                dr[i] = rows[i];
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                    else
                    {
                        dt.Columns.Add(line);

                        while (!sr.EndOfStream)
                        {
                            // When the single column is named "JsonData", each following line is
                            // kept whole as one value, so commas inside the JSON are not split.
                            // Any other single-column name keeps only the text before the first
                            // unquoted comma.
                            if (line != "JsonData")
                            {
                                string[] rows = Regex.Split(sr.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                                DataRow dr = dt.NewRow();

                                dr[0] = rows[0];

                                dt.Rows.Add(dr);
                            }
                            else
                            {
                                DataRow dr = dt.NewRow();

                                dr[0] = sr.ReadLine();

                                dt.Rows.Add(dr);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Unlike the other catch blocks, this one always logs the outer message and
                    // stack trace, even when there is an inner exception.
                    _logger.Error("GetCSVtoDataTable Error : " + ex.Message + "\r\n " + ex.StackTrace);
                    throw;
                }
            }

            return dt;
        }
    }
}
