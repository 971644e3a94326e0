/*
 * Opens one SSH session to a remote Linux host, then runs fixed shell pipelines over it to read
 * system metrics, web server, database and Tomcat settings, Kubernetes state and Docker data,
 * returning stdout as strings or parsing it into DTO lists. Connect must run first, because every
 * command goes through the SshClientConnection it stores, and Close tears that session down. Many
 * getters cut a trailing newline with Substring(0, Length - 1), which throws
 * ArgumentOutOfRangeException when the command prints nothing. Device names, container ids, paths
 * and ports are wrapped by ShellQuote before they enter a command line. The list parsers rely on
 * awk joining fields with single spaces. Ping is the only method that works locally instead of
 * over SSH.
 */
using System.Text;
using Renci.SshNet;
using ConnectionInfo = Renci.SshNet.ConnectionInfo;
using NLog;
using Backend.Models.SystemDTO;
using Backend.Helpers.Exceptions;

namespace Backend.Helpers.Integration;

public class SshHandler : IDisposable
{
    /// <summary>
    /// Shared by all instances; Connect and Close write their failures here before rethrowing.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Set by Dispose(bool), so repeated Dispose calls do nothing more.
    /// </summary>
    private bool disposedValue;

    /// <summary>
    /// Creates an unconnected handler; Connect must be called before any command method.
    /// </summary>
    public SshHandler() 
    {
        
    }

    // 2024.08.21 - sshClient 멀티 커넥션 준비 핸들러 
    public SshClient SshClientConnection { get; set; }

    /// <summary>
    /// Wraps value in single quotes for the remote shell and turns each embedded quote into '\''
    /// (close, escaped quote, reopen); for example O'Neil becomes 'O'\''Neil', and null becomes the
    /// empty word ''.
    /// </summary>
    private static string ShellQuote(string value)
    {
        return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
    }

    /// <summary>
    /// Builds a ConnectionInfo from the arguments and connects, storing the client in
    /// SshClientConnection for every later call. A non-empty fileLocation selects private-key auth,
    /// with password used as the key's passphrase; otherwise password auth is used. It returns true
    /// on success and never returns false: a non-numeric port (int.Parse), an auth error or an
    /// unconnected client ends in an exception that is logged and rethrown.
    /// </summary>
    public bool Connect(string ipAddr, string port, string username, string password, string fileLocation)
    {
        try
        {
            // 파일 경로가 존재하는 경우 - 2024.08.16 암호만 있는 경우는 파일 경로가 공백이다. 
            if (!string.IsNullOrEmpty(fileLocation))
            {
                PrivateKeyFile key = new PrivateKeyFile(fileLocation, password);
                var keyFiles = new[] { key };
                var info = new ConnectionInfo(ipAddr, int.Parse(port), username,
                    new AuthenticationMethod[]
                    {
                        new PrivateKeyAuthenticationMethod(username, keyFiles),
                    });
                SshClientConnection = new SshClient(info);
                SshClientConnection.Connect();
            }
            else
            {
                var info = new ConnectionInfo(ipAddr, int.Parse(port), username,
                    new AuthenticationMethod[]
                    {
                        new PasswordAuthenticationMethod(username, password),
                    });
                SshClientConnection = new SshClient(info);
                SshClientConnection.Connect();
            }

            // Checked after either branch, so a client that returns from Connect without being
            // connected still fails, as a BizException that the catch below logs and rethrows.
            if (!SshClientConnection.IsConnected)
            {
                throw new BizException("서버 연결이 실패하였습니다.");
            }
        }
        catch (Exception ex)
        {
            // Because ?? binds looser than +, the stack trace is appended only when there is no
            // inner exception; when there is one, only the inner message is logged.
            _logger.Error($"Connect Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }

        return true;
    }

    public string GetHostName()
    {
        var sshCommand = SshClientConnection.RunCommand("hostname");
        // hostname 명령어 실행시 library가 기본값으로 \n 같이 출력되어 자른다
        var hostname = sshCommand.Result.Substring(0, sshCommand.Result.Length - 1);
        return hostname;
    }

    public string GetOsVersion()
    {
        // uname -r gives the kernel release; the trailing newline is cut the same way as in
        // GetHostName.
        var sshCommand = SshClientConnection.RunCommand("uname -r");

        return sshCommand.Result.Substring(0, sshCommand.Result.Length - 1);
    }

    public string GetLoadAverage()
    {
        // The last three fields of uptime are the three load averages, whatever the "up" part
        // looks like. Output looks like "0.15;0.10;0.05".
        var sshCommand = SshClientConnection.RunCommand("uptime|awk '{printf(\"%.2f;%.2f;%.2f\", $(NF-2),$(NF-1),$NF)}'");

        return sshCommand.Result;
    }

    public string GetCpuInfo()
    {
        // Counts the lines in /proc/cpuinfo that contain "processor", which is the logical CPU
        // count, returned as text such as "8".
        var sshCommand = SshClientConnection.RunCommand("grep processor /proc/cpuinfo|wc -l");

        return sshCommand.Result.Substring(0, sshCommand.Result.Length - 1)
            ;
    }

    public string GetCpuDetail()
    {
        // Sorts processes by descending %CPU and keeps 11 lines, the ps header plus the top 10.
        // Each line becomes user;pid;%cpu;%mem;command, so the first line is
        // USER;PID;%CPU;%MEM;COMMAND, and only the first word of the command is kept.
        string command = @"ps -aux --sort -pcpu|head -n 11|awk '{printf(""%s;%s;%s;%s;%s\n"", $1,$2,$3,$4,$11)}'";
        var sshCommand = SshClientConnection.RunCommand(command);

        return sshCommand.Result;
    }

    public string GetMemoryInfo()
    {
        // Row 2 of free -h is the Mem: row, and its second field is total memory in human-readable
        // units, so the result is text like 7.6Gi rather than a number.
        var sshCommand = SshClientConnection.RunCommand("free -h | sed -n '2p' | awk '{print $2}'");

        return sshCommand.Result.Substring(0, sshCommand.Result.Length - 1);
    }

    public string GetCpuUtilization()
    {
        var sshCommand = SshClientConnection
            .RunCommand(@"vmstat 1 2|sed -n '4p'|awk '{total=100 - $15}{printf(""%d;%d;%d;%d"",$13,$14,total,$16)}'");

        return sshCommand.Result;
    }

    public string GetMemoryUtilization()
    {
        // In the Mem row of free -m, field 2 is total and field 7 is available, so used percent is
        // (total - available) / total * 100, truncated by %d; 8000 total and 6000 available give
        // 25.
        var sshCommand =
            SshClientConnection.RunCommand(@"free -m | sed -n '2p' | awk '{printf(""%d"", ($2-$7)/$2*100)}'");

        return sshCommand.Result;
    }

    public string GetIpAddr()
    {
        // The backticks run hostname on the remote side; the command returns the first field of
        // the first /etc/hosts line that contains that name.
        var sshCommand = SshClientConnection.RunCommand("grep `hostname` /etc/hosts|awk '{print $1}'| sed -n '1p'");

        return sshCommand.Result.Substring(0, sshCommand.Result.Length - 1);
    }

    public string GetDiskUtilization(string deviceName)
    {
        var result = new StringBuilder();
        // deviceName is semicolon separated, the same format GetDiskDeviceName returns. Each
        // device appends "dev;r/s;w/s;util," from its second sample, the columns found by the
        // header names since sysstat versions order them differently, and the final comma is trimmed.
        var deviceNameList = deviceName.Split(';');
        // Makes one SSH round trip per device. iostat 1 2 prints two reports, and the counter n
        // selects the device's row in the second one, which covers the one-second interval.
        foreach (var device in deviceNameList)
        {
            var sshCommand =
                SshClientConnection.RunCommand(@$"iostat -xk {ShellQuote(device)} 1 2| awk -v d={ShellQuote(device)} '/^Device/{{for(i=1;i<=NF;i++)c[$i]=i}} $1==d && ++n==2{{printf(""%s;%.2f;%.2f;%.2f,"",$1,$c[""r/s""],$c[""w/s""],$NF)}}'");
            result.Append(sshCommand.Result);
        }

        // Removes the trailing comma; when no device printed anything, the result is empty.
        return result.ToString().TrimEnd(',');
    }

    public string GetDiskDeviceName()
    {
        // Keeps lsblk rows containing "disk" and joins their first fields with semicolons, giving
        // for example sda;sdb once the trailing separator is trimmed; this is the format
        // GetDiskUtilization splits.
        var sshCommand = SshClientConnection.RunCommand("lsblk|grep disk|awk '{printf(\"%s;\",$1)}'");

        return sshCommand.Result.TrimEnd(';');
    }

    public string GetDiskUsage()
    {
        // Prints one line per df row that lacks tmpfs, as filesystem;use%;mount point; the df
        // header comes through too, as Filesystem;Use%;Mounted.
        var sshCommand = SshClientConnection.RunCommand("df -k | grep -v tmpfs | awk '{printf(\"%s;%s;%s\\n\",$1,$5,$6)}'");

        return sshCommand.Result;
    }

    public string GetNetworkDeviceName()
    {
        // Takes the interfaces whose ip addr line says state UP, drops lines containing lo:, and
        // keeps the first name with its colon removed, for example eth0.
        var sshCommand =
            SshClientConnection.RunCommand("/usr/sbin/ip addr | grep \"state UP\" | grep -v lo: | awk '{print $2}'| tr -d ':'| head -n 1");

        // Empty output returns an empty string instead of reaching Substring with length -1.
        return string.IsNullOrEmpty(sshCommand.Result) ? string.Empty : sshCommand.Result.Substring(0, sshCommand.Result.Length - 1);
    }

    public string GetNetworkUtilization(string deviceName)
    {
        // Reads the interface's cumulative received ($2) and transmitted ($10) byte counters in KB
        // twice, one second apart, and returns rx;tx on two lines. Subtracting the first line from
        // the second gives KB per second; for example 100.00;50.00 followed by 160.00;55.00 means
        // 60 in and 5 out.
        var sshCommand = SshClientConnection.RunCommand(@$"grep {ShellQuote(deviceName)} /proc/net/dev | awk '{{printf(""%.2f;%.2f\n"",$2/1024,$10/1024)}}'; sleep 1 ; grep {ShellQuote(deviceName)} /proc/net/dev | awk '{{printf(""%.2f;%.2f"",$2/1024,$10/1024)}}'");

        return sshCommand.Result;
    }

    public string GetSysctlInfo()
    {
        // Runs sysctl -a with sudo, keeps lines matching fs., kernel., net. or vm., and splits
        // each on = into key;value; the spaces around = stay in both parts.
        var sshCommand =
            SshClientConnection.RunCommand(
                @"sudo sysctl -a | grep -e ""fs."" -e ""kernel."" -e ""net."" -e ""vm."" | awk 'BEGIN{FS=""=""}{printf(""%s;%s\n"",$1,$2)}'");

        return sshCommand.Result;
    }

    public string GetApacheMpmSetting()
    {
        // Drops blank and comment lines, LoadModule lines and any line containing <, which leaves
        // only the MPM directives.
        var sshCommand =
            SshClientConnection.RunCommand("cat /etc/httpd/conf.modules.d/00-mpm.conf | egrep -v '^[[:space:]]*(#.*)?$' | grep -v 'LoadModule' | grep -v '<'");

        return sshCommand.Result.Substring(0, sshCommand.Result.Length - 1);
    }

    public string GetNginxSetting()
    {
        var sshCommand = SshClientConnection.RunCommand("cat /etc/nginx/nginx.conf | egrep -v '^[[:space:]]*(#.*)?$'");

        return sshCommand.Result.Substring(0, sshCommand.Result.Length - 1);
    }

    public string GetTomcatSetting()
    {
        var sshCommand =
            SshClientConnection.RunCommand("ps -ef| grep tomcat | grep -v grep ");
        // Splitting the tomcat process lines on - gives each JVM option its own piece; a piece
        // like Dcatalina.home=/opt/tomcat yields /opt/tomcat after TrimEnd. The last matching
        // piece wins, and if none matches, catalinaPath stays empty.
        var processList = sshCommand.Result.Substring(0, sshCommand.Result.Length - 1).Split('-').ToList();
        var catalinaPath = string.Empty;
        if (processList.Count > 0)
        {
            foreach (var str in processList)
            {
                if (str.Split('=')[0].Contains("Dcatalina.home"))
                {
                    catalinaPath = str.Split('=')[1].TrimEnd();
                }
            }
        }

        // With an empty catalinaPath, ShellQuote gives '' and the command reads /conf/server.xml.
        var sshCommand2 = SshClientConnection.RunCommand($"cat {ShellQuote(catalinaPath)}/conf/server.xml");

        return sshCommand2.Result.Substring(0, sshCommand2.Result.Length - 1);
    }

    public string GetMySqlVersion()
    {
        var sshCommand =
            SshClientConnection.RunCommand("mysql --version");

        return sshCommand.Result;
    }

    public string GetMySqlSetting()
    {
        // Uses the same blank-and-comment filter as the other config readers, but the trailing
        // newline is not cut here.
        var sshCommand = SshClientConnection.RunCommand("cat /etc/my.cnf.d/mysql-server.cnf | egrep -v '^[[:space:]]*(#.*)?$'");

        return sshCommand.Result;
    }

    public string GetMariaDBSetting()
    {
        var sshCommand = SshClientConnection.RunCommand("cat /etc/my.cnf.d/server.cnf | egrep -v '^[[:space:]]*(#.*)?$'");

        return sshCommand.Result;
    }

    public string GetPostgreSqlSetting()
    {
        // Reads the file with sudo and applies the same blank-and-comment filter.
        var sshCommand = SshClientConnection.RunCommand("sudo cat /var/lib/pgsql/data/postgresql.conf | egrep -v '^[[:space:]]*(#.*)?$'");

        return sshCommand.Result;
    }

    public string GetPidStatByMySQL()
    {
        // If several mysqld lines match (mysqld_safe and its server), pidstat gets them as one
        // comma-separated list.
        var sshCommand = SshClientConnection.RunCommand("ps -ef| grep mysqld | grep -v grep | awk '{print $2}'");
        // For example, the output 1234\n1300\n becomes 1234,1300 once the last newline is cut.
        var pid = sshCommand.Result.Substring(0, sshCommand.Result.Length - 1).Replace('\n', ',');
        // -t adds per-thread rows; the lines are reverse-sorted on column 10 and the first 20 are
        // kept.
        var sshCommand2 = SshClientConnection.RunCommand($"pidstat -t -p {ShellQuote(pid)}| sort -r -k10 | head -20");
        return sshCommand2.Result;
    }

    public List<WorkerNodeSpec> GetK8sNodeSpecInfo()
    {
        var result = new List<WorkerNodeSpec>();

        // print nodeName, CPU metadata
        var cmdRet = SshClientConnection.RunCommand(@"kubectl get nodes -o custom-columns=NAME:.metadata.name,CPU:.status.capacity.cpu,MEMORY:.status.capacity.memory,OS:.status.nodeInfo.operatingSystem| awk '{print $1,$2,$3,$4}'");
        // kubectl output ends with a newline, so Split leaves an empty last element, and the loop
        // from 1 to Count - 2 skips it along with the header row. awk joins fields with single
        // spaces, so Split(' ') index n is column n+1; for example worker1 4 16393420Ki linux
        // fills Name, CpuCapacity, MemoryCapacity and OSVersion.
        var retList = cmdRet.Result.Split('\n').ToList();

        for (int i = 1; i < retList.Count - 1; i++)
        {
            var spec = new WorkerNodeSpec();

            spec.Name = retList[i].Split(' ')[0];
            spec.CpuCapacity = retList[i].Split(' ')[1];
            spec.MemoryCapacity = retList[i].Split(' ')[2];
            spec.OSVersion = retList[i].Split(' ')[3];

            result.Add(spec);
        }

        return result;
    }

    public List<WorkerNodeDetail> GetK8sNodeInfo(List<WorkerNodeSpec> nodeSpecList)
    {
        var result = new List<WorkerNodeDetail>();

        // print node name, status & Role
        var cmdRet = SshClientConnection.RunCommand(@"kubectl get nodes | awk '{print $1,$2,$3,$4,$5}'");
        // Only name, status and roles are read from this output; the capacity fields come from
        // nodeSpecList below.
        var retList = cmdRet.Result.Split('\n').ToList();

        for (int i = 1; i < retList.Count - 1; i++)
        {
            var nodeDetail = new WorkerNodeDetail();

            nodeDetail.Name = retList[i].Split(' ')[0];
            nodeDetail.Status = retList[i].Split(' ')[1];
            nodeDetail.Roles = retList[i].Split(' ')[2];

            // Matched by name, so GetK8sNodeSpecInfo's result must be passed in. A node missing
            // from that list makes Find return null, and the next line then throws
            // NullReferenceException.
            var nodeSpec = nodeSpecList.Find(x => x.Name == nodeDetail.Name);
            nodeDetail.CpuCapacity = nodeSpec.CpuCapacity;
            nodeDetail.MemoryCapacity = nodeSpec.MemoryCapacity;
            nodeDetail.OSVersion = nodeSpec.OSVersion;

            result.Add(nodeDetail);
        }

        return result;
    }

    public List<PodDetail> GetK8sPodInfo()
    {
        var result = new List<PodDetail>();

        // print info Name, Deployment, Image, Status, Cpu(Req,Limit), Mem(Req,Limit)
        var cmdRet = SshClientConnection.RunCommand(@"kubectl get pod -o custom-columns=""NAMESPACE:metadata.namespace,Name:metadata.name,IMAGE:spec.containers[*].image,STATUS:status.phase,CPU-Requet:spec.containers[*].resources.requests.cpu,CPU-limit:spec.containers[*].resources.limits.cpu,MEM-Request:spec.containers[*].resources.requests.memory,MEM-limit:spec.containers[*].resources.limits.memory,NODE:spec.nodeName""| awk '{print $1,$2,$3,$4,$5,$6,$7,$8,$9}'");
        // custom-columns joins the values of several containers with commas, so a multi-container
        // pod still fills one space-separated field per column.
        var retList = cmdRet.Result.Split('\n').ToList();

        for (int i = 1; i < retList.Count - 1; i++)
        {
            if (retList[i].Split(' ')[0] == "kube-system")
                continue;

            var podDetail = new PodDetail();

            podDetail.NameSpace = retList[i].Split(' ')[0];
            podDetail.Name = retList[i].Split(' ')[1];
            podDetail.Image = retList[i].Split(' ')[2];
            podDetail.Status = retList[i].Split(' ')[3];
            podDetail.CpuRequest = retList[i].Split(' ')[4];
            podDetail.CpuLimit = retList[i].Split(' ')[5];
            podDetail.MemoryRequest = retList[i].Split(' ')[6];
            podDetail.MemoryLimit = retList[i].Split(' ')[7];
            podDetail.Node = retList[i].Split(' ')[8];

            result.Add(podDetail);
        }

        return result;
    }

    public List<DeploymentDetail> GetK8sDeploymentInfo()
    {
        var result = new List<DeploymentDetail>();

        // print info Name, Deployment, Image, Status, Cpu(Req,Limit), Mem(Req,Limit)
        var cmdRet = SshClientConnection.RunCommand(@"kubectl get deploy | awk '{print $1,$2,$3,$4,$5,$6}'");
        // Uses the same header and trailing-blank skip as the other kubectl parsers.
        var retList = cmdRet.Result.Split('\n').ToList();

        for (int i = 1; i < retList.Count - 1; i++)
        {
            if (retList[i].Split(' ')[0] == "kube-system")
                continue;

            var deploymentDetail = new DeploymentDetail();
            deploymentDetail.NameSpace = retList[i].Split(' ')[0];
            deploymentDetail.Name = retList[i].Split(' ')[1];
            deploymentDetail.Ready = retList[i].Split(' ')[2];
            deploymentDetail.UpToDate = retList[i].Split(' ')[3];
            deploymentDetail.Available = retList[i].Split(' ')[4];
            deploymentDetail.Age = retList[i].Split(' ')[5];

            result.Add(deploymentDetail);
        }

        return result;
    }

    public List<WorkerNodeUsage> GetK8sTopNodeInfo()
    {
        var result = new List<WorkerNodeUsage>();

        // print node usage (실제 사용량)
        var cmdRet = SshClientConnection.RunCommand(@"kubectl top node|awk '{print $1,$2,$3,$4,$5}'");
        var retList = cmdRet.Result.Split('\n').ToList();

        for (int i = 1; i < retList.Count - 1; i++)
        {
            var nodeUsage = new WorkerNodeUsage();
            // ExecDate is this process's local clock at parse time, formatted HH:mm:ss, not a time
            // reported by Kubernetes.
            nodeUsage.ExecDate = $"{DateTime.Now:HH:mm:ss}";
            nodeUsage.Name = retList[i].Split(' ')[0];
            // kubectl top node columns are name, CPU cores, CPU %, memory bytes and memory %,
            // taken in that order.
            nodeUsage.CpuCore = retList[i].Split(' ')[1];
            nodeUsage.CpuUsage = retList[i].Split(' ')[2];
            nodeUsage.MemoryBytes = retList[i].Split(' ')[3];
            nodeUsage.MemoryUsage = retList[i].Split(' ')[4];

            result.Add(nodeUsage);
        }

        return result;
    }

    public List<PodUsage> GetK8sTopPodInfo(List<PodDetail> podDetailList)
    {
        var result = new List<PodUsage>();

        // print pod usage (실제 사용량)
        var cmdRet = SshClientConnection.RunCommand(@"kubectl top pods --all-namespaces|awk '{print $1,$2,$3,$4}'");
        var retList = cmdRet.Result.Split('\n').ToList();

        for (int i = 1; i < retList.Count - 1; i++)
        {
            if (retList[i].Split(' ')[0] == "kube-system")
                continue;

            var podUsage = new PodUsage();
            podUsage.ExecDate = $"{DateTime.Now:HH:mm:ss}";
            podUsage.NameSpace = retList[i].Split(' ')[0];
            podUsage.Name = retList[i].Split(' ')[1];
            podUsage.CpuUsage = retList[i].Split(' ')[2];
            podUsage.MemoryUsage = retList[i].Split(' ')[3];

            // 대상 pod 및 대상 노드 확인
            var target = podDetailList.Find(x => x.Name == podUsage.Name);
            podUsage.CpuLimit = target.CpuLimit;
            podUsage.MemoryLimit = target.MemoryLimit;
            podUsage.Node = target.Node;
            result.Add(podUsage);
        }

        return result;
    }

    public string ExecuteShellScript(string command)
    {
        // The command string is sent as given, with no quoting, and only stdout (Result) is
        // returned.
        var sshCommand = SshClientConnection.RunCommand(command);

        return sshCommand.Result;
    }

    #region --WAS Api--

    public string GetApacheStatus(string servicePort)
    {
        // ?auto requests Apache mod_status's machine-readable text, and grep keeps only the
        // throughput, worker and connection lines. servicePort sits inside the quoted URL.
        var sshCommand =
            SshClientConnection.RunCommand(
                $"curl -X GET {ShellQuote($"http://localhost:{servicePort}/server-status?auto")} | grep -e ReqPerSec -e BytesPerReq -e BytesPerSec -e Busy -e Idle -e ConnsTotal");

        return sshCommand.Result;
    }

    public string GetNginxStatus(string servicePort)
    {
        // Returns the raw nginx_status page body for the given local port.
        var sshCommand =
            SshClientConnection.RunCommand($"curl -X GET {ShellQuote($"http://localhost:{servicePort}/nginx_status")}");

        return sshCommand.Result;
    }

    #endregion --WAS Api--

    #region --Docker--

    public string GetDockerPs()
    {
        var sshCommand =
            SshClientConnection.RunCommand("docker ps");

        return sshCommand.Result;
    }

    public string GetDockerInspect(string containerId)
    {
        // docker inspect receives this fixed name followed by the quoted containerId, so its
        // output covers both.
        const string tmpContainerId = "beautiful_chandrasekhar";
        var sshCommand =
            SshClientConnection.RunCommand($"docker inspect {tmpContainerId} {ShellQuote(containerId)}");

        return sshCommand.Result;
    }

    public List<ContainerUsage> GetDockerStatsNoStream(string containerId)
    {
        var result = new List<ContainerUsage>();

        // awk skips field 5, the / between memory usage and limit; for example abc123 web 0.50%
        // 20MiB / 1.9GiB 1.03% becomes abc123 web 0.50% 20MiB 1.9GiB 1.03%.
        var sshCommand =
            SshClientConnection.RunCommand($"docker stats --no-stream| grep {ShellQuote(containerId)}| awk '{{print $1,$2,$3,$4,$6,$7}}'");
        var retList = sshCommand.Result.Split('\n').ToList();

        for (var i = 1; i < retList.Count - 1; i++)
        {
            var containerUsage = new ContainerUsage();
            containerUsage.ExecDate = $"{DateTime.Now:HH:mm:ss}";
            // HostName is the SSH target from ConnectionInfo, not a value reported by docker.
            containerUsage.HostName = SshClientConnection.ConnectionInfo.Host;
            containerUsage.ContainerId = retList[i].Split(' ')[0];
            containerUsage.Name = retList[i].Split(' ')[1];
            containerUsage.CpuUsage = retList[i].Split(' ')[2];
            containerUsage.MemoryUsageSize = retList[i].Split(' ')[3];
            containerUsage.MemoryLimit = retList[i].Split(' ')[4];
            containerUsage.MemoryUsage = retList[i].Split(' ')[5];
            result.Add(containerUsage);
        }

        return result;
    }

    public List<ContainerUsage> GetDockerStatsNoStream()
    {
        var result = new List<ContainerUsage>();

        // Uses the same field selection as the filtered overload; index 0 is the docker header
        // row, which the loop skips by starting at 1.
        var sshCommand =
            SshClientConnection.RunCommand(@"docker stats --no-stream | awk '{print $1,$2,$3,$4,$6,$7}'");
        var retList = sshCommand.Result.Split('\n').ToList();

        for (var i = 1; i < retList.Count - 1; i++)
        {
            var containerUsage = new ContainerUsage();
            containerUsage.ExecDate = $"{DateTime.Now:HH:mm:ss}";
            containerUsage.HostName = SshClientConnection.ConnectionInfo.Host;
            containerUsage.ContainerId = retList[i].Split(' ')[0];
            containerUsage.Name = retList[i].Split(' ')[1];
            containerUsage.CpuUsage = retList[i].Split(' ')[2];
            containerUsage.MemoryUsageSize = retList[i].Split(' ')[3];
            containerUsage.MemoryLimit = retList[i].Split(' ')[4];
            containerUsage.MemoryUsage = retList[i].Split(' ')[5];
            result.Add(containerUsage);
        }

        return result;
    }

    public string GetDockerStats()
    {
        var sshCommand =
            SshClientConnection.RunCommand($"docker stats");

        return sshCommand.Result;
    }

    public string GetDockerLogs(string containerId)
    {
        var sshCommand =
            SshClientConnection.RunCommand($"docker logs {ShellQuote(containerId)}");

        return sshCommand.Result;
    }

    public string GetDockerExec(string containerId, string cmd)
    {
        // cmd is split on whitespace with empty pieces dropped, and each word is quoted on its
        // own, so "ls -l /tmp" becomes 'ls' '-l' '/tmp'. Shell operators such as | therefore reach
        // the container command as plain arguments, and a null cmd adds no words.
        var sshCommand =
            SshClientConnection.RunCommand($"docker exec {ShellQuote(containerId)} {string.Join(" ", (cmd ?? string.Empty).Split(default(char[]), StringSplitOptions.RemoveEmptyEntries).Select(ShellQuote))}");

        return sshCommand.Result;
    }

    #endregion --Docker--
    
    
    /// <summary>
    /// Sends one ICMP echo from the local machine, not over SSH, with a 14-byte ASCII payload,
    /// DontFragment set and a 120 ms timeout. It returns the round-trip milliseconds on success and
    /// 0 for any other status.
    /// </summary>
    public long Ping(string ipAddr)
    {
        var ping = new System.Net.NetworkInformation.Ping();
        var options = new System.Net.NetworkInformation.PingOptions();
        // 패킷을 쪼개서 보낼지(False) 말지(True)
        options.DontFragment = true;

        string data = "aaaaaaaaaaaaaa";
        byte[] buffer = Encoding.ASCII.GetBytes(data);
        int timeout = 120;

        var reply = ping.Send(ipAddr, timeout, buffer, options);

        if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
        {
            return reply.RoundtripTime;
        }
        else
        {
            return 0;
        }
    }

    public void Close()
    {
        try
        {
            // Disconnect runs before Dispose. A null SshClientConnection (Connect never called)
            // throws inside the try and is logged and rethrown like any other error.
            SshClientConnection.Disconnect();
            SshClientConnection.Dispose();
        }
        catch (Exception ex)
        {
            _logger.Error($"Close Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
            throw;
        }
    }

    /// <summary>
    /// Only records disposal; the SSH client is released by Close, not here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // 이 코드를 변경하지 마세요. 'Dispose(bool disposing)' 메소드에 정리 코드를 입력합니다.
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
