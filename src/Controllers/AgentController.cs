/*
 * Exposes a versioned HTTP API that reports host and Kubernetes metrics by running shell commands
 * and parsing their text output. Each action checks RuntimeInformation for Windows and otherwise
 * takes a bash branch. The Windows branch runs wmic or kubectl through cmd.exe /c, and the other
 * runs a pipeline through /usr/bin/bash -c. Either way, standard output is read to the end and
 * values are picked out by line index and field position. Results come back as ';'- or
 * ','-separated strings or, for the Kubernetes actions, lists of model objects. Two of those
 * actions take a list in the request and join it by name with a fresh kubectl listing. No state is
 * kept between calls, and any exception, including a parse or index failure on unexpected output,
 * becomes a 500 whose body carries the exception message.
 */
using Asp.Versioning;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Backend.Models.SystemDTO;

namespace Backend.Controllers;

/// <summary>
/// Actions are reached under api/v{version}/agent for API version 1.0. The controller declares no
/// fields, so every request starts its own child process and parses that process's output alone.
/// </summary>
[ApiController, ApiVersion("1.0")]
[Route("api/v{version:apiVersion}/agent")]
public class AgentController : ControllerBase
{
    /// <summary>
    /// Returns the machine name as a plain string, read from wmic on Windows or from the hostname
    /// command elsewhere.
    /// </summary>
    [HttpGet("hostname")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentHostName()
    {
        try
        {
            // Any platform that is not Windows falls through to the bash branch, so every
            // non-Windows host runs the same commands with the same field positions.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // wmic prints a header line and then the value line, so the name is expected at
                // index 1 once the output is split on '\n'.
                psi.Arguments = "/c \"wmic computersystem get Name\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    // ReadToEnd returns only when the child closes its output, so the HTTP reply
                    // waits for the command to finish.
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                // Splitting on '\n' leaves any carriage return at the end of each piece, which is
                // why the value is trimmed of '\r' as well as of spaces.
                string[] myStringWinArray = winResult.Split('\n');
                string winDto = myStringWinArray[1].Trim().Trim('\r');
                return Ok(winDto);

            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("hostname");
                psi.FileName = "/usr/bin/bash";
                // bash -c runs the quoted text as one command line.
                psi.Arguments = "-c \"hostname\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringMacArray = linuxResult.Split('\n');
                // hostname prints one line ending in '\n', so index 0 holds the name without the
                // newline and index 1 is the empty remainder.
                string linuxDto = myStringMacArray[0];
                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Builds an OS description. On Windows it joins the wmic OS name and version with a space;
    /// elsewhere it returns only the kernel release from uname -r.
    /// </summary>
    [HttpGet("os-version")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentOsVersion()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // The Name property of the wmic os class holds several '|'-separated parts, and
                // only the first one is kept below.
                psi.Arguments = "/c \"wmic os get name\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                // Index 1 is the value line; Split('|')[0] takes the text before the first bar,
                // and Trim('\r') drops a trailing carriage return if no bar was present.
                var osName = myStringWinArray[1].Split('|')[0].Trim('\r');
                // The same ProcessStartInfo is reused for the second query, so only the arguments
                // change and the output is read afresh into winResult.
                psi.FileName = "cmd.exe";
                psi.Arguments = "/c \"wmic os get version\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                myStringWinArray = winResult.Split('\n');
                var osVersion = myStringWinArray[1].Trim().Trim('\r');

                // The reply is the name followed by one space and the version string taken from
                // the second query's value line.
                return Ok(osName + " " + osVersion);

            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuUsage");
                psi.FileName = "/usr/bin/bash";
                // uname -r prints only the kernel release on one line, and index 0 keeps it
                // without the trailing newline.
                psi.Arguments = "-c \"uname -r\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringMacArray = linuxResult.Split('\n');
                var linuxDto = myStringMacArray[0];

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Reports CPU load. Windows returns a four-field string with the wmic LoadPercentage in the
    /// third field; the bash branch returns a number computed from vmstat idle time.
    /// </summary>
    [HttpGet("cpu-usage")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentCpuUsage()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // wmic cpu get loadpercentage prints a header and then a value line; only index 1
                // is read, so on a machine with several processor rows just the first is used.
                psi.Arguments = "/c \"wmic cpu get loadpercentage \"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringArray = winResult.Split('\n');
                var dto = myStringArray[1].Trim().TrimEnd('\r');
                // An empty value line, which wmic can produce when no load figure is available, is
                // reported as "0" rather than an empty field.
                dto = string.IsNullOrEmpty(dto) ? "0" : dto;
                // Wraps the load in zeros, so a load of 37 is returned as "0;0;37;0".
                dto = "0;0;" + dto + ";0";

                return Ok(dto);

            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuUsage");
                psi.FileName = "/usr/bin/bash";
                // vmstat 1 2 prints two header lines and then two samples one second apart. Index
                // 3 is the second sample, which covers that one-second interval.
                psi.Arguments = "-c \"vmstat 1 2\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                string[] linuxResults = linuxResult.Split('\n');
                // After splitting on spaces with empty entries removed, index 14 is the id (idle)
                // column in vmstat's standard r b swpd free buff cache si so bi bo in cs us sy id
                // wa st layout. An idle value of 87 gives 100 - 87 = 13.
                var linuxDto = 100 - float.Parse(linuxResults[3].Split(" ", StringSplitOptions.RemoveEmptyEntries)[14]);

                // The result is a float passed to Ok, not a string, so the body is a number,
                // unlike the four-field string of the Windows branch.
                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Returns a processor count as a string: the NumberOfCores of the first wmic cpu row on
    /// Windows, or the number of lines containing "processor" in /proc/cpuinfo elsewhere.
    /// </summary>
    [HttpGet("cpu-info")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentCpuInfo()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // Only the value line at index 1 is used, so a host with more than one processor
                // row reports the first row's core count.
                psi.Arguments = "/c \"wmic cpu get NumberOfCores \"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringArray = winResult.Split('\n');
                var dto = myStringArray[1].Trim().TrimEnd('\r');
                return Ok(dto);
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuInfo");
                psi.FileName = "/usr/bin/bash";
                // grep keeps every /proc/cpuinfo line containing "processor" and wc -l counts
                // them, so the output is one number followed by a newline.
                psi.Arguments = "-c \"grep processor /proc/cpuinfo|wc -l\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringMacArray = linuxResult.Split('\n');
                var linuxDto = myStringMacArray[0].Trim().Trim('\r');
                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Returns a three-field ';'-separated string: the three load averages from uptime on bash
    /// hosts, or the processor queue length followed by ";0;0" on Windows.
    /// </summary>
    [HttpGet("load-average")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentLoadAverage()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // ProcessorQueueLength is read from the formatted System performance class, and
                // its single value sits on the line at index 1.
                psi.Arguments = "/c \"wmic path Win32_PerfFormattedData_PerfOS_System get ProcessorQueueLength \"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                var dto = myStringWinArray[1].Trim().TrimEnd('\r');
                // Two zero fields are appended so the reply has the same three ';'-separated
                // fields as the bash branch, e.g. a queue of 3 becomes "3;0;0".
                return Ok(dto + ";0;0");

            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("loadAverage");
                psi.FileName = "/usr/bin/bash";
                // awk fields 10 to 12 hold the averages for a line such as " 10:01:02 up 3 days,
                // 4:05, 2 users, load average: 0.10, 0.20, 0.30". %.2f reads the numeric prefix of
                // "0.10,", so the output is "0.10;0.20;0.30". A line with a different word count
                // shifts these positions.
                psi.Arguments = "-c \"uptime|awk '{printf(\\\"%.2f;%.2f;%.2f\\\", $10,$11,$12)}'\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringMacArray = linuxResult.Split('\n');
                var linuxDto = myStringMacArray[0].Trim('\r');
                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Lists per-process CPU detail as lines of ';'-separated fields. Windows reports processes
    /// whose processor time is above zero; the bash branch reports the ten highest CPU users from
    /// ps.
    /// </summary>
    [HttpGet("cpu-detail")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentCpuDetail()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // /Value makes wmic print one "Key=Value" line per property, with instances
                // separated by blank lines, instead of a column table.
                psi.Arguments = "/c \"wmic path Win32_PerfFormattedData_PerfProc_Process where \"PercentProcessorTime > 0\" get HandleCount, Name, PercentProcessorTime, ThreadCount, WorkingSetPrivate /Value\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                var handleCount = new List<string>();
                var processName = new List<string>();
                var percentProcessorTime = new List<string>();
                var threadCount = new List<string>();
                var workingSetPrivate = new List<string>();
                var sb = new StringBuilder();
                // The header line separates its column names with spaces, while each data line
                // below uses ';'.
                sb.AppendLine("HandleCount Name PercentProcessorTime ThreadCount WorkingSetPrivate");
                // Starting at 1 and stopping before the last element skips the first and final
                // pieces of the split output. Lines matching none of the keys, such as blank
                // separators, are ignored.
                for (int i = 1; i < myStringWinArray.Length - 1; i++)
                {
                    // Each key fills its own list, so the five lists stay parallel only while
                    // every instance prints all five keys. Index i in each list then refers to the
                    // same process. Split('=')[1] keeps the text between the first and second '='.
                    if (myStringWinArray[i].Contains("HandleCount"))
                        handleCount.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("Name"))
                        processName.Add(myStringWinArray[i].Split('=')[1].Trim('\r'));
                    else if (myStringWinArray[i].Contains("PercentProcessorTime"))
                        percentProcessorTime.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("ThreadCount"))
                        threadCount.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("WorkingSetPrivate"))
                        workingSetPrivate.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));

                }

                //processor count
                int logCoreCount=Environment.ProcessorCount;
                // The loop runs over the HandleCount list and indexes the other four lists with
                // the same i, so they must be at least as long.
                if (handleCount.Count > 0)
                {
                    for (int i = 0; i < handleCount.Count; i++)
                    {
                        // PercentProcessorTime is divided by the logical processor count and
                        // WorkingSetPrivate is converted from bytes to MB. For example, 200 on 8
                        // processors becomes "25", and 52428800 bytes becomes "50".
                        sb.AppendLine($"{handleCount[i]};{processName[i]};{(float.Parse(percentProcessorTime[i])/logCoreCount).ToString("F0")};{threadCount[i]};{(float.Parse(workingSetPrivate[i]) / 1024 / 1024).ToString("F0")}");
                    }
                }
                return Ok(sb.ToString());

            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuDetail");
                psi.FileName = "/usr/bin/bash";
                // ps sorted by descending %CPU is cut to 11 lines, the header plus ten processes.
                // awk prints USER;PID;%CPU;%MEM and field 11, so the header becomes
                // "USER;PID;%CPU;%MEM;COMMAND" and a command containing spaces keeps only its
                // first word.
                psi.Arguments = "-c \"ps -aux --sort -pcpu|head -n 11|awk '{printf(\\\"%s;%s;%s;%s;%s\\n\\\", $1,$2,$3,$4,$11)}'\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                // The raw awk output is returned unchanged, one '\n'-terminated line per process
                // including the header line.
                return Ok(linuxResult);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Reports total physical memory: whole gigabytes computed from the wmic byte count on Windows,
    /// or the human-readable total from free -h elsewhere.
    /// </summary>
    [HttpGet("memory-info")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentMemoryInfo()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                psi.Arguments = "/c \"wmic computersystem get TotalPhysicalMemory\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                var myDto = myStringWinArray[1].Trim().TrimEnd('\r');
                // TotalPhysicalMemory is in bytes and is divided three times by 1024, so
                // 17179869184 becomes "16".
                var winDto = (float.Parse(myDto) / 1024 / 1024 / 1024).ToString("F0");
                return Ok(winDto);

            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("memoryInfo");
                psi.FileName = "/usr/bin/bash";
                psi.Arguments = "-c \"free -h | sed -n '2p' | awk '{print $2}'\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringMacArray = linuxResult.Split('\n');
                var linuxDto = myStringMacArray[0].Trim('\r');
                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Returns the used share of physical memory as a whole-number percentage string.
    /// </summary>
    [HttpGet("memory-usage")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentMemoryUsage()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // The '&' runs both wmic commands in one cmd.exe call, so their outputs arrive one
                // after the other in a single stream.
                psi.Arguments = "/c \"wmic computersystem get TotalPhysicalMemory &wmic OS get FreePhysicalMemory\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                // The total is read from the value line at index 1 and the free figure from index
                // 4 of the combined output. The two are scaled with the constants shown below
                // before the percentage is taken.
                string[] myStringWinArray = winResult.Split('\n');
                float memoryTotal = (float.Parse(myStringWinArray[1].Trim().Trim('\r')) + 50) / 1073 / 1024;
                float memoryFree = float.Parse(myStringWinArray[4].Trim().Trim('\r')) / 1024;
                // The used share is (total - free) / total * 100, formatted with F0 to a whole
                // number without a percent sign.
                var dto = ((memoryTotal - memoryFree) / memoryTotal * 100).ToString("F0");
                return Ok(dto);


            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("memoryUsage");
                psi.FileName = "/usr/bin/bash";
                // From the Mem: row of free -m, $2 is the total and $7 the available memory. awk
                // prints (total - available) / total * 100 truncated by %d, so 8000 total and 6000
                // available give 25.
                psi.Arguments = "-c \"free -m | sed -n '2p' | awk '{printf(\\\"%d\\\", ($2-$7)/$2*100)}'\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                return Ok(linuxResult);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Returns the disk names joined by ';', e.g. "C:;D:" on Windows or "sda;sdb" from lsblk
    /// elsewhere.
    /// </summary>
    [HttpGet("disk-devicename")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentDiskDeviceName()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // The logical-disk performance class is queried for instance names only, one name
                // per line after the header.
                psi.Arguments = "/c \"wmic path Win32_PerfFormattedData_PerfDisk_LogicalDisk get Name\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                var sb = new StringBuilder();
                if (myStringWinArray.Length != 0)
                {
                    // The loop skips the header at index 0 and the last two pieces of the split
                    // output.
                    for (int i = 1; i < myStringWinArray.Length - 2; i++)
                    {
                        // Instances whose name contains HarddiskVolume or _Total are left out, so
                        // only the remaining names, such as drive letters, are listed.
                        if (!myStringWinArray[i].Contains("HarddiskVolume") && !myStringWinArray[i].Contains("_Total"))
                        {
                            sb.Append(myStringWinArray[i].Trim().Trim('\r'));
                            sb.Append(";");
                        }
                    }
                }
                // Each name is followed by ';', and the final separator is trimmed off before
                // returning.
                return Ok(sb.ToString().TrimEnd(';'));

            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("diskDeviceName");
                psi.FileName = "/usr/bin/bash";
                // grep keeps lsblk rows containing "disk", and awk prints each row's first column
                // followed by ';' with no newline, so the output is one line like "sda;sdb;".
                psi.Arguments = "-c \"lsblk|grep disk|awk '{printf(\\\"%s;\\\",$1)}'\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringMacArray = linuxResult.Split('\n');
                // Index 0 is the whole printf output, and TrimEnd drops the trailing ';'.
                var linuxDto = myStringMacArray[0].TrimEnd(';').Trim('\r');

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Reports per-disk read, write and queue figures. Windows lists every logical disk except
    /// HarddiskVolume and _Total entries. The bash branch runs iostat for each ';'-separated name
    /// in deviceName.
    /// </summary>
    [HttpGet("disk-utilization")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentDiskUtilization(string deviceName = null)
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // /Value output gives "Key=Value" lines for Name and the three counters of each
                // logical-disk instance.
                psi.Arguments = "/c \"wmic path Win32_PerfFormattedData_PerfDisk_LogicalDisk get Name, DiskReadBytesPersec, DiskWriteBytesPersec, CurrentDiskQueueLength /Value\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                var name = new List<string>();
                var diskReadBytesPersec = new List<string>();
                var diskWriteBytesPersec = new List<string>();
                var currentDiskQueueLength = new List<string>();
                var sb = new StringBuilder();
                // As in cpu-detail, each key fills its own list, and index i across the four lists
                // is taken to be the same disk.
                for (int i = 1; i < myStringWinArray.Length - 1; i++)
                {
                    if (myStringWinArray[i].Contains("Name"))
                        name.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("DiskReadBytesPersec"))
                        diskReadBytesPersec.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("DiskWriteBytesPersec"))
                        diskWriteBytesPersec.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("CurrentDiskQueueLength"))
                        currentDiskQueueLength.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));

                }

                // The name list drives the loop, so the counter lists must be at least as long as
                // it.
                if (name.Count > 0)
                {
                    for (int i = 0; i < name.Count; i++)
                    {
                        // The same HarddiskVolume and _Total filter as disk-devicename is applied,
                        // so the disks listed here match that endpoint's names.
                        if (!name[i].Contains("HarddiskVolume") && !name[i].Contains("_Total"))
                        {
                            // Each disk becomes "name;read;write;queue" followed by ',', and the
                            // final ',' is trimmed on return, e.g. "C:;1024;0;0,D:;0;2048;1".
                            sb.Append($"{name[i]};{diskReadBytesPersec[i]};{diskWriteBytesPersec[i]};{currentDiskQueueLength[i]}");
                            sb.Append(',');
                        }
                    }
                }
                return Ok(sb.ToString().TrimEnd(','));

            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("diskUtilization");
                psi.FileName = "/usr/bin/bash";
                var sb = new StringBuilder();
                // deviceName is required on this branch, since a null value makes Split throw and
                // the request ends in the 500 handler. Empty pieces, such as one after a trailing
                // ';', skip the pattern check.
                foreach (var item in deviceName.Split(';'))
                {
                    // Each name must consist only of letters, digits, '.', '_' and '-', because it
                    // is spliced into the bash command text twice.
                    if (!string.IsNullOrEmpty(item) && !Regex.IsMatch(item, @"^[A-Za-z0-9._-]+$"))
                        return BadRequest("Invalid device name");
                    // iostat -xk prints two reports for the device, the grep keeps its two rows,
                    // and sed takes the second. awk then prints fields 1, 4, 5 and 16 as
                    // "name;a;b;c,". In the verbatim string "" yields \", which reaches awk as a
                    // plain quote.
                    sb.Append($"iostat -xk {item} 1 2|grep {item} " + @" |sed -n '2p'| awk '{printf(\""%s;%.2f;%.2f;%.2f,\"",$1,$4,$5,$16)}'");
                    sb.Append(';');
                }
                
                // The per-device commands are separated by ';' so bash runs them in sequence.
                // Their outputs join into one line like "sda;1.00;2.00;3.00,sdb;...,", with a ','
                // after every entry.
                psi.Arguments = "-c \"" + sb.ToString().TrimEnd(',') + "\"";

                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                // The bash output is returned as it is, including the ',' after the last entry.
                var linuxDto = linuxResult;
                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Reports free space, size and used share per logical disk on Windows, or the use percentage
    /// and mount point per filesystem from df on bash hosts.
    /// </summary>
    [HttpGet("disk-usage")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentDiskUsage()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // /Value output gives DeviceID, FreeSpace and Size lines per disk, with FreeSpace
                // and Size in bytes.
                psi.Arguments = "/c \"wmic logicaldisk get deviceid, freespace, size /Value\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                var deviceID = new List<string>();
                var freeSpace = new List<string>();
                var size = new List<string>();
                var sb = new StringBuilder();
                sb.AppendLine("DeviceID FreeSpace(GB) Size(GB) Usage(%)");
                // The lists stay parallel only while each disk prints all three keys. An empty
                // FreeSpace or Size value makes float.Parse throw below, and the whole request
                // then returns 500.
                for (int i = 1; i < myStringWinArray.Length - 1; i++)
                {
                    if (myStringWinArray[i].Contains("DeviceID"))
                        deviceID.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("FreeSpace"))
                        freeSpace.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("Size"))
                        size.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));

                }
                if (deviceID.Count > 0)
                {
                    for (int i = 0; i < deviceID.Count; i++)
                    {
                        // Bytes are shown as GB with one decimal and the used share as a whole
                        // percent. A disk with 53687091200 free of 107374182400 gives
                        // "C:;50.0;100.0;50%".
                        sb.AppendLine($"{deviceID[i]};{(float.Parse(freeSpace[i]) / 1024 / 1024 / 1024).ToString("F1")};{(float.Parse(size[i]) / 1024 / 1024 / 1024).ToString("F1")};{((float.Parse(size[i]) - float.Parse(freeSpace[i]))/float.Parse(size[i]) * 100).ToString("F0")}%");
                    }
                }
                return Ok(sb.ToString());
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("diskUtilization");
                psi.FileName = "/usr/bin/bash";
                // grep -v drops rows containing tmpfs, and awk prints fields 1, 5 and 6. The df
                // header becomes "Filesystem;Use%;Mounted" and a data row looks like
                // "/dev/sda1;42%;/".
                psi.Arguments = "-c \"df -k | grep -v tmpfs | awk '{printf(\\\"%s;%s;%s\\n\\\",$1,$5,$6)}'\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                var linuxDto = linuxResult;
                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Returns a single network interface name: the first instance from the TCP/IP network
    /// interface class on Windows, or the first interface that ip addr reports as up elsewhere.
    /// </summary>
    [HttpGet("network-devicename")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentNetworkDeviceName()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // Only the value line at index 1 is read, so the result is whichever interface
                // wmic lists first.
                psi.Arguments = "/c \"wmic path Win32_PerfRawData_Tcpip_NetworkInterface Get Name\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                // TrimEnd with no arguments removes all trailing whitespace, including any
                // carriage return.
                var winDto = myStringWinArray[1].TrimEnd().Trim('\r');
                return Ok(winDto);
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("diskDeviceName");
                psi.FileName = "/usr/bin/bash";
                // grep keeps ip addr header lines containing "state UP" and drops any containing
                // "lo:". awk then takes the "eth0:"-style second field, tr deletes the colon, and
                // head keeps the first name.
                psi.Arguments = "-c \"/usr/sbin/ip addr | grep \\\"state UP\\\" | grep -v lo: | awk '{print $2}'| tr -d ':'| head -n 1\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringMacArray = linuxResult.Split('\n');
                var linuxDto = myStringMacArray[0].Trim('\r');

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Returns received and sent throughput in KB/s as "rx;tx". Windows uses the first interface
    /// from the formatted counters; the bash branch samples /proc/net/dev for deviceName twice, one
    /// second apart.
    /// </summary>
    [HttpGet("network-usage")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetAgentNetworkUsage(string deviceName = null)
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // /Value output lists Name, BytesReceivedPersec and BytesSentPersec for each
                // interface instance.
                psi.Arguments = "/c \"wmic path Win32_PerfFormattedData_Tcpip_NetworkInterface Get Name, BytesReceivedPersec,BytesSentPersec /Value";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                string[] myStringWinArray = winResult.Split('\n');
                var name = new List<string>();
                var bytesReceivedPersec = new List<string>();
                var BytesSentPersec = new List<string>();

                // The three lists are filled in instance order, but only their first entries are
                // used below.
                for (int i = 1; i < myStringWinArray.Length - 1; i++)
                {
                    if (myStringWinArray[i].Contains("Name"))
                        name.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("BytesReceivedPersec"))
                        bytesReceivedPersec.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));
                    else if (myStringWinArray[i].Contains("BytesSentPersec"))
                        BytesSentPersec.Add(myStringWinArray[i].Split('=')[1].Trim().TrimEnd('\r'));

                }
                // Bytes per second are divided by 1024 and rounded, so 204800 received and 51200
                // sent give "200;50". If no interface is listed, index 0 throws and the request
                // returns 500.
                string winDto = (float.Parse(bytesReceivedPersec[0]) / 1024).ToString("F0") + ";" + (float.Parse(BytesSentPersec[0]) / 1024).ToString("F0");
                return Ok(winDto);

            }
            else
            {
                // deviceName may contain only letters, digits, '.', '_' and '-' before it is
                // placed in the grep commands.
                if (!string.IsNullOrEmpty(deviceName) && !Regex.IsMatch(deviceName, @"^[A-Za-z0-9._-]+$"))
                    return BadRequest("Invalid device name");
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuUsage");
                psi.FileName = "/usr/bin/bash";
                // In each /proc/net/dev line, $1 is the "name:" field, $2 is received bytes and
                // $10 is transmitted bytes. Both are printed in KB, once before and once after
                // sleep 1; only the first printf ends with a newline.
                string cmd = $@"grep {deviceName} /proc/net/dev" + " | awk '{printf(\\\"%.2f;%.2f\\n\\\",$2/1024,$10/1024)}'; sleep 1 ; grep " + $@"{deviceName} /proc/net/dev" + " | awk '{printf(\\\"%.2f;%.2f\\\",$2/1024,$10/1024)}'";

                // The Arguments string is split into argv by .NET's quoting rules, so the outer
                // quotes make the whole pipeline bash's single -c argument and each \" reaches awk
                // as a plain quote.
                psi.Arguments = $@"-c ""{cmd}""";

                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                var linuxResults = linuxResult.Split('\n').ToList();
                var linuxResults1 = linuxResults[0].Split(';');
                var xrx  =  linuxResults1[0];
                var xtx  =  linuxResults1[1];
                var linuxResults2 = linuxResults[1].Split(';');
                var yrx  =  linuxResults2[0];
                var ytx  =  linuxResults2[1];

                // The difference over the one-second sleep is KB/s. First "1000.00;500.00" and
                // then "1250.40;520.00" give "250;20".
                var xrx1 = float.Parse(yrx) - float.Parse(xrx);
                var xtx1 = float.Parse(ytx) - float.Parse(xtx);
                var linuxDto = (xrx1).ToString("F0") + ";" + (xtx1).ToString("F0");

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Lists each cluster node's name, CPU capacity, memory capacity and operating system as
    /// WorkerNodeSpec objects built from kubectl custom-columns output.
    /// </summary>
    [HttpGet("k8snode-spec-info")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetK8sNodeSpecInfo()
    {
        try
        {
            var nodeSpecList = new List<WorkerNodeSpec>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // The custom columns are NAME, CPU, MEMORY and OS, so fields 0 to 3 of each data
                // line map to the model properties in that order.
                psi.Arguments = "/c \"kubectl get nodes -o custom-columns=NAME:.metadata.name,CPU:.status.capacity.cpu,MEMORY:.status.capacity.memory,OS:.status.nodeInfo.operatingSystem\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                var winResults = winResult.Split('\n').ToList();
                // Index 0 is the column header and the last element is the empty piece after the
                // final newline, so both are skipped.
                for (int i = 1; i < winResults.Count - 1; i++)
                {
                    var model = new WorkerNodeSpec();
                    model.Name = winResults[i].Split(' ')[0];
                    model.CpuCapacity = winResults[i].Split(' ')[1];
                    model.MemoryCapacity = winResults[i].Split(' ')[2];
                    model.OSVersion = winResults[i].Split(' ')[3];
                    nodeSpecList.Add(model);
                }
                return Ok(nodeSpecList);
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuUsage");
                psi.FileName = "/usr/bin/bash";
                // Passing the table through awk '{print $1,$2,$3,$4}' collapses the padding
                // between columns to single spaces, so Split(' ') lines the fields up at indexes 0
                // to 3.
                var linuxCmd = $"kubectl get nodes -o custom-columns=NAME:.metadata.name,CPU:.status.capacity.cpu,MEMORY:.status.capacity.memory,OS:.status.nodeInfo.operatingSystem| awk " + "'{print $1,$2,$3,$4}'";
                psi.Arguments = "-c \"" + linuxCmd + "\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                var linuxResults = linuxResult.Split('\n').ToList();
                // Each data line becomes one WorkerNodeSpec in output order.
                for (int i = 1; i < linuxResults.Count - 1; i++)
                {
                    var model = new WorkerNodeSpec();
                    model.Name = linuxResults[i].Split(' ')[0];
                    model.CpuCapacity = linuxResults[i].Split(' ')[1];
                    model.MemoryCapacity = linuxResults[i].Split(' ')[2];
                    model.OSVersion = linuxResults[i].Split(' ')[3];
                    nodeSpecList.Add(model);
                }

                var linuxDto = nodeSpecList;

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Joins the kubectl node list with capacity data supplied by the caller. Under [ApiController]
    /// this complex-typed list parameter is bound from the request body, with items shaped like the
    /// k8snode-spec-info reply.
    /// </summary>
    [HttpGet("k8snode-detail")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetK8sNodeInfo(List<WorkerNodeSpec> nodeSpecList)
    {
        try
        {
            var nodeDetailList = new List<WorkerNodeDetail>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // kubectl get nodes prints NAME, STATUS, ROLES, AGE and VERSION, and only the
                // first three columns are read.
                psi.Arguments = "/c \"kubectl get nodes\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                var winResults = winResult.Split('\n').ToList();
                for (int i = 1; i < winResults.Count - 1; i++)
                {
                    var nodeDetail = new WorkerNodeDetail();
                    nodeDetail.Name = winResults[i].Split(' ')[0];
                    nodeDetail.Status = winResults[i].Split(' ')[1];
                    nodeDetail.Roles = winResults[i].Split(' ')[2];
                    // The spec is matched on node name. Every listed node must have an entry in
                    // nodeSpecList, because a missing one leaves nodeSpec null and the request
                    // returns 500.
                    var nodeSpec=nodeSpecList.Find(x => x.Name == nodeDetail.Name);
                    nodeDetail.CpuCapacity = nodeSpec.CpuCapacity;
                    nodeDetail.MemoryCapacity = nodeSpec.MemoryCapacity;
                    nodeDetail.OSVersion = nodeSpec.OSVersion;
                    nodeDetailList.Add(nodeDetail);
                }

                return Ok(nodeDetailList);
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "/usr/bin/bash";
                // awk reprints the first five columns separated by single spaces, so Split(' ')
                // yields name, status and roles at indexes 0 to 2.
                var linuxCmd = $"kubectl get nodes | awk " + "'{print $1,$2,$3,$4,$5}'";
                psi.Arguments = "-c \"" + linuxCmd + "\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                var linuxResults = linuxResult.Split('\n').ToList();
                for (int i = 1; i < linuxResults.Count - 1; i++)
                {
                    var nodeDetail = new WorkerNodeDetail();
                    nodeDetail.Name = linuxResults[i].Split(' ')[0];
                    nodeDetail.Status = linuxResults[i].Split(' ')[1];
                    nodeDetail.Roles = linuxResults[i].Split(' ')[2];
                    var nodeSpec = nodeSpecList.Find(x => x.Name == nodeDetail.Name);
                    nodeDetail.CpuCapacity = nodeSpec.CpuCapacity;
                    nodeDetail.MemoryCapacity = nodeSpec.MemoryCapacity;
                    nodeDetail.OSVersion = nodeSpec.OSVersion;
                    nodeDetailList.Add(nodeDetail);
                }
                var linuxDto = nodeDetailList;

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Lists pods with image, phase, CPU and memory requests and limits, and node, built from a
    /// kubectl custom-columns query. Rows in kube-system are left out.
    /// </summary>
    [HttpGet("k8spod-info")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetK8sPodInfo()
    {
        try
        {
            var podDetailList = new List<PodDetail>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // The nine custom columns come out in the order the PodDetail properties are
                // assigned below. A containers[*] column prints comma-joined values for a pod with
                // several containers, so it still fills one field.
                psi.Arguments = "/c \"kubectl get pod -o custom-columns=\"NAMESPACE:metadata.namespace,Name:metadata.name,IMAGE:spec.containers[*].image,STATUS:status.phase,CPU-Requet:spec.containers[*].resources.requests.cpu,CPU-limit:spec.containers[*].resources.limits.cpu,MEM-Request:spec.containers[*].resources.requests.memory,MEM-limit:spec.containers[*].resources.limits.memory,NODE:spec.nodeName\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                var winResults = winResult.Split('\n').ToList();
                for (int i = 1; i < winResults.Count - 1; i++)
                {
                    // A row whose first field is kube-system is skipped before any model is built.
                    if (winResults[i].Split(' ')[0] == "kube-system")
                        continue;
                    var model = new PodDetail();
                    model.NameSpace = winResults[i].Split(' ')[0];
                    model.Name = winResults[i].Split(' ')[1];
                    model.Image = winResults[i].Split(' ')[2];
                    model.Status = winResults[i].Split(' ')[3];
                    model.CpuRequest = winResults[i].Split(' ')[4];
                    model.CpuLimit = winResults[i].Split(' ')[5];
                    model.MemoryRequest = winResults[i].Split(' ')[6];
                    model.MemoryLimit = winResults[i].Split(' ')[7];
                    model.Node = winResults[i].Split(' ')[8];
                    podDetailList.Add(model);
                }
                return Ok(podDetailList);
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuUsage");
                psi.FileName = "/usr/bin/bash";
                // awk reprints the nine columns with single spaces between them, so fields 0 to 8
                // map to NameSpace through Node.
                var linuxCmd = "kubectl get pod -o custom-columns=\"NAMESPACE:metadata.namespace,Name:metadata.name,IMAGE:spec.containers[*].image,STATUS:status.phase,CPU-Requet:spec.containers[*].resources.requests.cpu,CPU-limit:spec.containers[*].resources.limits.cpu,MEM-Request:spec.containers[*].resources.requests.memory,MEM-limit:spec.containers[*].resources.limits.memory,NODE:spec.nodeName\"| awk '{print $1,$2,$3,$4,$5,$6,$7,$8,$9}'";
                psi.Arguments = "-c \"" + linuxCmd + "\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                var linuxResults = linuxResult.Split('\n').ToList();
                for (int i = 1; i < linuxResults.Count - 1; i++)
                {
                    if (linuxResults[i].Split(' ')[0] == "kube-system")
                        continue;
                    var model = new PodDetail();
                    model.NameSpace = linuxResults[i].Split(' ')[0];
                    model.Name = linuxResults[i].Split(' ')[1];
                    model.Image = linuxResults[i].Split(' ')[2];
                    model.Status = linuxResults[i].Split(' ')[3];
                    model.CpuRequest = linuxResults[i].Split(' ')[4];
                    model.CpuLimit = linuxResults[i].Split(' ')[5];
                    model.MemoryRequest = linuxResults[i].Split(' ')[6];
                    model.MemoryLimit = linuxResults[i].Split(' ')[7];
                    model.Node = linuxResults[i].Split(' ')[8];
                    podDetailList.Add(model);
                }
                var linuxDto = podDetailList;

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Lists deployments across all namespaces with their ready, up-to-date, available and age
    /// columns. Rows in kube-system are left out.
    /// </summary>
    [HttpGet("k8sdeployment-info")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetK8sDeploymentInfo()
    {
        try
        {
            var deploymentDetailList = new List<DeploymentDetail>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // -A lists every namespace, and the columns are NAMESPACE, NAME, READY,
                // UP-TO-DATE, AVAILABLE and AGE in that order.
                psi.Arguments = "/c \"kubectl get deploy -A\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                var winResults = winResult.Split('\n').ToList();
                for (int i = 1; i < winResults.Count - 1; i++)
                {
                    // The namespace is field 0, so rows in kube-system are skipped before a model
                    // is created.
                    if (winResults[i].Split(' ')[0] == "kube-system")
                        continue;
                    var model = new DeploymentDetail();
                    model.NameSpace = winResults[i].Split(' ')[0];
                    model.Name = winResults[i].Split(' ')[1];
                    model.Ready = winResults[i].Split(' ')[2];
                    model.UpToDate = winResults[i].Split(' ')[3];
                    model.Available = winResults[i].Split(' ')[4];
                    model.Age = winResults[i].Split(' ')[5];
                    deploymentDetailList.Add(model);
                }
                return Ok(deploymentDetailList);
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuUsage");
                psi.FileName = "/usr/bin/bash";
                // The doubled braces in this interpolated string become single braces, so awk
                // receives '{print $1,$2,$3,$4,$5,$6}'.
                var linuxCmd = $"kubectl get deploy -A | awk '{{print $1,$2,$3,$4,$5,$6}}'";
                psi.Arguments = "-c \"" + linuxCmd + "\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                var linuxResults = linuxResult.Split('\n').ToList();
                for (int i = 1; i < linuxResults.Count - 1; i++)
                {
                    if (linuxResults[i].Split(' ')[0] == "kube-system")
                        continue;
                    var model = new DeploymentDetail();
                    model.NameSpace = linuxResults[i].Split(' ')[0];
                    model.Name = linuxResults[i].Split(' ')[1];
                    model.Ready = linuxResults[i].Split(' ')[2];
                    model.UpToDate = linuxResults[i].Split(' ')[3];
                    model.Available = linuxResults[i].Split(' ')[4];
                    model.Age = linuxResults[i].Split(' ')[5];
                    deploymentDetailList.Add(model);
                }
                var linuxDto = deploymentDetailList;

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Returns current node usage from kubectl top node as WorkerNodeUsage objects, each stamped
    /// with the local time at which it was parsed.
    /// </summary>
    [HttpGet("k8stopnode-info")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetK8sTopNodeInfo()
    {
        try
        {
            var nodeSpecList = new List<WorkerNodeUsage>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // kubectl top node prints NAME, CPU(cores), CPU%, MEMORY(bytes) and MEMORY%,
                // mapped to fields 0 to 4 below.
                psi.Arguments = "/c \"kubectl top node\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                var winResults = winResult.Split('\n').ToList();
                for (int i = 1; i < winResults.Count - 1; i++)
                {
                    var model = new WorkerNodeUsage();
                    // ExecDate keeps only hours, minutes and seconds of the server's local clock,
                    // so rows from calls on different days carry no day.
                    model.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                    model.Name = winResults[i].Split(' ')[0];
                    model.CpuCore = winResults[i].Split(' ')[1];
                    model.CpuUsage = winResults[i].Split(' ')[2];
                    model.MemoryBytes = winResults[i].Split(' ')[3];
                    model.MemoryUsage = winResults[i].Split(' ')[4];
                    nodeSpecList.Add(model);
                }
                return Ok(nodeSpecList);
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuUsage");
                psi.FileName = "/usr/bin/bash";
                // awk normalises the spacing of the five top columns so each Split(' ') index
                // picks the intended value.
                var linuxCmd = $"kubectl top node|awk " + "'{print $1,$2,$3,$4,$5}'";
                psi.Arguments = "-c \"" + linuxCmd + "\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                var linuxResults = linuxResult.Split('\n').ToList();
                for (int i = 1; i < linuxResults.Count - 1; i++)
                {
                    var model = new WorkerNodeUsage();
                    model.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                    model.Name = linuxResults[i].Split(' ')[0];
                    model.CpuCore = linuxResults[i].Split(' ')[1];
                    model.CpuUsage = linuxResults[i].Split(' ')[2];
                    model.MemoryBytes = linuxResults[i].Split(' ')[3];
                    model.MemoryUsage = linuxResults[i].Split(' ')[4];
                    nodeSpecList.Add(model);
                }

                var linuxDto = nodeSpecList;

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }

    /// <summary>
    /// Joins kubectl top pods usage with limits and node taken from a request-body list shaped like
    /// the k8spod-info reply. Rows in kube-system are left out.
    /// </summary>
    [HttpGet("k8stoppod-info")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(string), 500)]
    public IActionResult GetK8sTopPodInfo(List<PodDetail> podDetailList)
    {
        try
        {
            var modelList = new List<PodUsage>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string winResult = "";
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // --all-namespaces gives the columns NAMESPACE, NAME, CPU(cores) and
                // MEMORY(bytes), read as fields 0 to 3.
                psi.Arguments = "/c \"kubectl top pods --all-namespaces\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    winResult = proc.StandardOutput.ReadToEnd();
                }
                var winResults = winResult.Split('\n').ToList();
                for (int i = 1; i < winResults.Count - 1; i++)
                {
                    if (winResults[i].Split(' ')[0] == "kube-system")
                        continue;
                    var model = new PodUsage();
                    model.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                    model.NameSpace = winResults[i].Split(' ')[0];
                    model.Name = winResults[i].Split(' ')[1];
                    model.CpuUsage = winResults[i].Split(' ')[2];
                    model.MemoryUsage = winResults[i].Split(' ')[3];
                    // Pods are matched on name only, and the first entry with that name wins. A
                    // pod absent from podDetailList leaves podDetail null, and the request returns
                    // 500.
                    var podDetail = podDetailList.Find(x => x.Name == model.Name);
                    model.CpuLimit = podDetail.CpuLimit;
                    model.MemoryLimit = podDetail.MemoryLimit;
                    model.Node = podDetail.Node;
                    modelList.Add(model);
                }
                return Ok(modelList);
            }
            else
            {
                string linuxResult = "";
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo("cpuUsage");
                psi.FileName = "/usr/bin/bash";
                // awk reprints the four columns with single spaces, so namespace, name, CPU and
                // memory fall at Split indexes 0 to 3.
                var linuxCmd = $"kubectl top pods --all-namespaces|awk " + "'{print $1,$2,$3,$4}'";
                psi.Arguments = "-c \"" + linuxCmd + "\"";
                psi.RedirectStandardOutput = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    linuxResult = proc.StandardOutput.ReadToEnd();
                }
                var linuxResults = linuxResult.Split('\n').ToList();
                for (int i = 1; i < linuxResults.Count - 1; i++)
                {
                    if (linuxResults[i].Split(' ')[0] == "kube-system")
                        continue;
                    var model = new PodUsage();
                    model.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                    model.NameSpace = linuxResults[i].Split(' ')[0];
                    model.Name = linuxResults[i].Split(' ')[1];
                    model.CpuUsage = linuxResults[i].Split(' ')[2];
                    model.MemoryUsage = linuxResults[i].Split(' ')[3];
                    var podDetail = podDetailList.Find(x => x.Name == model.Name);
                    model.CpuLimit = podDetail.CpuLimit;
                    model.MemoryLimit = podDetail.MemoryLimit;
                    model.Node = podDetail.Node;
                    modelList.Add(model);
                }

                var linuxDto = modelList;

                return Ok(linuxDto);
            }

        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

    }
}
