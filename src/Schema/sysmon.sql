-- sysmon tables that nothing in src creates. Run inside database sysmon, after
-- MySqlDbConnectForQuartz.CreateTable("sysmon") (APIRUN_NOTICE, APIRUN_PROJECT,
-- APIRUN_SYSTEM_MONITOR and QRTZ_* already carry every column the code uses).

-- Per-host CPU samples, read by QuartzRepository (SaveCpuUsage):
-- SELECT IFNULL(AVG(TOTAL),0) FROM sysmon.MON_CPU WHERE HOST = @host AND TIME BETWEEN @startTime AND @endTime
CREATE TABLE IF NOT EXISTS MON_CPU (
    HOST VARCHAR(255) NOT NULL,
    TIME DATETIME NOT NULL,
    TOTAL DOUBLE NULL,
    KEY IDX_MON_CPU (HOST, TIME)
);
