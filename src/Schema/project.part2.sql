-- Project schema, part 2 (MariaDB). Run inside the project database, after the tables that
-- MySqldbConnect.CreateTable builds. Columns and types follow the SQL in Repositories/, Services/
-- and Helpers/ and the way the C# reads the results (all values are read through ToString()).
-- Dates that the code writes from model strings (which may be '') are VARCHAR; dates the code
-- writes only as 'yyyy-MM-dd HH:mm:ss' or NULL are DATETIME; EXEC_DATE of the summaries is
-- compared with DATE(NOW()) and is DATE.
--
-- APIRUN_CONSUMER, APIRUN_CONSUMER_HISTORY, APIRUN_DATASET and APIRUN_DATASET_PROPERTY are built
-- by MySqldbConnect.CreateTable and no other SQL in the code names them: nothing to add here.
-- (On MariaDB/MySQL that method stops at its APIRUN_DATASET_PROPERTY statement: the
-- AUTO_INCREMENT column has no key there, error 1075, so the tables after it are not built.)

CREATE TABLE IF NOT EXISTS APIRUN_SERVICE (
    SERVICE_ID INT NOT NULL AUTO_INCREMENT,
    type VARCHAR(100) NULL,
    biztype VARCHAR(255) NULL,
    bizdetail VARCHAR(255) NULL,
    scnid VARCHAR(255) NULL,
    scnname VARCHAR(255) NULL,
    priority VARCHAR(50) NULL,
    automation VARCHAR(10) NULL,
    team VARCHAR(255) NULL,
    developer VARCHAR(255) NULL,
    svcid VARCHAR(768) NULL,
    svcname VARCHAR(1000) NULL,
    cycle INT NULL,                          -- only TuniningRepository's A.cycle filter names it
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL,
    PRIMARY KEY (SERVICE_ID),
    INDEX IDX_SERVICE_SVCID (svcid)
);

CREATE TABLE IF NOT EXISTS APIRUN_SERVICE_TEST (
    SERVICE_TEST_ID INT NOT NULL AUTO_INCREMENT,
    SERVICE_ID INT NULL,
    REST_BUILDER_ID INT NULL,
    cycle INT NULL,
    execdate VARCHAR(30) NULL,
    planneddate VARCHAR(30) NULL,
    status VARCHAR(50) NULL,
    tester VARCHAR(255) NULL,
    testresult LONGTEXT NULL,
    comment TEXT NULL,
    history TEXT NULL,
    jobid VARCHAR(255) NULL,
    buildno VARCHAR(255) NULL,
    init_yn VARCHAR(10) NULL,
    iteration INT NULL,
    thinktime INT NULL,
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL,
    PRIMARY KEY (SERVICE_TEST_ID),
    INDEX IDX_SERVICE_TEST_SERVICE_ID (SERVICE_ID)
);

CREATE TABLE IF NOT EXISTS APIRUN_SERVICE_TEST_SUMMARY (
    EXEC_DATE DATE NOT NULL,
    TYPE VARCHAR(100) NULL,
    TEST_TYPE VARCHAR(100) NULL,
    CYCLE INT NULL,
    TOTAL INT NULL,
    NORUN INT NULL,
    EXCLUDE INT NULL,
    PASS INT NULL,
    FAIL INT NULL,
    EXECUTED INT NULL,
    EXECUTED_RATE INT NULL,
    PASS_RATE INT NULL,
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL
);

CREATE TABLE IF NOT EXISTS APIRUN_SCENARIO_TEST (
    SCENARIO_TEST_ID INT NOT NULL AUTO_INCREMENT,
    type VARCHAR(100) NULL,
    biztype VARCHAR(255) NULL,
    bizdetail VARCHAR(255) NULL,
    testscenario VARCHAR(255) NULL,
    ts_description TEXT NULL,
    ts_status VARCHAR(50) NULL,
    scnid VARCHAR(255) NULL,
    scnname VARCHAR(255) NULL,
    priority VARCHAR(50) NULL,
    interfacetype VARCHAR(100) NULL,
    devicename VARCHAR(255) NULL,
    testtype VARCHAR(100) NULL,
    testtool VARCHAR(100) NULL,
    automation VARCHAR(10) NULL,
    testcase VARCHAR(768) NULL,
    description TEXT NULL,
    planneddate VARCHAR(30) NULL,
    tester VARCHAR(255) NULL,
    teststep TEXT NULL,
    testdata TEXT NULL,
    expectedresult TEXT NULL,
    cycle INT NULL,
    status VARCHAR(50) NULL,
    execdate VARCHAR(30) NULL,
    testresult LONGTEXT NULL,
    history TEXT NULL,
    comment TEXT NULL,
    jobid VARCHAR(255) NULL,
    buildno VARCHAR(255) NULL,
    init_yn VARCHAR(10) NULL,
    iteration INT NULL,
    thinktime INT NULL,
    CYCLE_NUMBER INT NULL,                   -- only ScenarioTestRepository.5 DeleteScenarioTestByCycleAsync names it
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL,
    PRIMARY KEY (SCENARIO_TEST_ID),
    INDEX IDX_SCENARIO_TEST_TESTCASE (testcase)
);

CREATE TABLE IF NOT EXISTS APIRUN_SCENARIO_TEST_SUMMARY (
    EXEC_DATE DATE NOT NULL,
    TYPE VARCHAR(100) NULL,
    TEST_TYPE VARCHAR(100) NULL,
    CYCLE INT NULL,
    TOTAL INT NULL,
    NORUN INT NULL,
    EXCLUDE INT NULL,
    PASS INT NULL,
    FAIL INT NULL,
    EXECUTED INT NULL,
    EXECUTED_RATE INT NULL,
    PASS_RATE INT NULL,
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL
);

CREATE TABLE IF NOT EXISTS APIRUN_OPERATIONAL_READINESS_TEST (
    OPERATIONAL_READINESS_TEST_ID INT NOT NULL AUTO_INCREMENT,
    type VARCHAR(100) NULL,
    hostname VARCHAR(255) NULL,
    hosttype VARCHAR(100) NULL,
    biztype VARCHAR(255) NULL,               -- named by DefectRepository/DashboardRepository.10 only; nothing writes it
    testscenario VARCHAR(255) NULL,
    ts_description TEXT NULL,
    ts_status VARCHAR(50) NULL,
    testtype VARCHAR(100) NULL,
    testcase VARCHAR(768) NULL,
    description TEXT NULL,
    planneddate VARCHAR(30) NULL,
    tester VARCHAR(255) NULL,
    teststep TEXT NULL,
    expectedresult TEXT NULL,
    cycle INT NULL,
    status VARCHAR(50) NULL,
    execdate VARCHAR(30) NULL,
    testresult LONGTEXT NULL,
    history TEXT NULL,
    comment TEXT NULL,
    automation VARCHAR(10) NULL,
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL,
    PRIMARY KEY (OPERATIONAL_READINESS_TEST_ID)
);

CREATE TABLE IF NOT EXISTS APIRUN_OPERATIONAL_READINESS_TEST_SUMMARY (
    EXEC_DATE DATE NOT NULL,
    TYPE VARCHAR(100) NULL,
    TEST_TYPE VARCHAR(100) NULL,
    CYCLE INT NULL,
    TOTAL INT NULL,
    NORUN INT NULL,
    EXCLUDE INT NULL,
    PASS INT NULL,
    FAIL INT NULL,
    EXECUTED INT NULL,
    EXECUTED_RATE INT NULL,
    PASS_RATE INT NULL,
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL
);

CREATE TABLE IF NOT EXISTS APIRUN_TUNING (
    TUNING_ID INT NOT NULL AUTO_INCREMENT,
    SERVICE_TEST_ID INT NULL,
    SCENARIO_TEST_ID INT NULL,
    OPERATIONAL_READINESS_TEST_ID INT NULL,  -- only OperationalReadinessTestRepository's related-tuning list names it
    SERVICE_ID INT NULL,                     -- only the tuning-list reports (QuartzService.2, ReportService) join on it
    TUNING_NO VARCHAR(50) NULL,
    tuntype VARCHAR(10) NULL,
    deftype VARCHAR(100) NULL,
    testtype VARCHAR(100) NULL,
    severity VARCHAR(50) NULL,
    reviewer VARCHAR(255) NULL,
    reviewdate DATETIME NULL,
    description TEXT NULL,
    team VARCHAR(255) NULL,
    updatetype VARCHAR(100) NULL,
    plannedstartdate DATETIME NULL,
    plannedenddate DATETIME NULL,
    updatedate DATETIME NULL,
    responsible VARCHAR(255) NULL,
    closetype VARCHAR(100) NULL,
    closedate DATETIME NULL,
    status VARCHAR(50) NULL,
    detailtype VARCHAR(100) NULL,
    comment TEXT NULL,
    history TEXT NULL,
    DEFECT_ANALYSIS TEXT NULL,
    JIRA_KEY VARCHAR(100) NULL,
    CYCLE_NUMBER INT NULL,                   -- only ScenarioTestRepository.5 DeleteScenarioTestByCycleAsync names it
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL,
    PRIMARY KEY (TUNING_ID),
    INDEX IDX_TUNING_SERVICE_TEST_ID (SERVICE_TEST_ID),
    INDEX IDX_TUNING_SCENARIO_TEST_ID (SCENARIO_TEST_ID)
);

CREATE TABLE IF NOT EXISTS APIRUN_TUNING_SUMMARY (
    EXEC_DATE DATE NOT NULL,
    TYPE VARCHAR(100) NULL,
    TEST_TYPE VARCHAR(100) NULL,
    CYCLE INT NULL,
    TOTAL INT NULL,
    NEW INT NULL,
    REOPEN INT NULL,
    OPEN INT NULL,
    IN_PROGRESS INT NULL,
    FIXED INT NULL,
    CLOSED INT NULL,
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL
);

CREATE TABLE IF NOT EXISTS APIRUN_REST_BUILDER (
    REST_BUILDER_ID INT NOT NULL AUTO_INCREMENT,
    TEST_ID INT NULL,
    SERVICE_ID INT NULL,
    SCENARIO_TEST_ID INT NULL,
    stepno INT NULL,
    step TEXT NULL,
    apitype VARCHAR(100) NULL,
    url TEXT NULL,
    baseuri VARCHAR(1000) NULL,
    jsonstring LONGTEXT NULL,
    binaryfile TEXT NULL,
    paramdata LONGTEXT NULL,
    variable LONGTEXT NULL,
    verification LONGTEXT NULL,
    status VARCHAR(50) NULL,
    VERSION VARCHAR(50) NULL,
    QUERY_STRING_PARAMETERE LONGTEXT NULL,
    HEADER LONGTEXT NULL,
    RAW_BEAUTY LONGTEXT NULL,
    FORM_DATA_KEY LONGTEXT NULL,
    FORM_DATA_TYPE LONGTEXT NULL,
    FORM_DATA_VALUE LONGTEXT NULL,
    VARIABLES LONGTEXT NULL,
    TESTTYPE VARCHAR(100) NULL,              -- only ScenarioTestRepository.5 DeleteScenarioTestByCycleAsync names it
    CYCLE_NUMBER INT NULL,                   -- idem
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL,
    PRIMARY KEY (REST_BUILDER_ID)
);

CREATE TABLE IF NOT EXISTS APIRUN_MESSAGE_REPLAY (
    MESSAGE_REPLAY_ID INT NOT NULL AUTO_INCREMENT,
    RUN_ID VARCHAR(100) NULL,
    IP_ADDR VARCHAR(100) NULL,
    TESTER VARCHAR(255) NULL,
    EXEC_DATE VARCHAR(30) NULL,
    stepno INT NULL,
    step TEXT NULL,
    url TEXT NULL,
    baseuri VARCHAR(1000) NULL,
    apitype VARCHAR(100) NULL,
    requestheader LONGTEXT NULL,
    queryparam LONGTEXT NULL,
    postdata LONGTEXT NULL,
    binaryfile TEXT NULL,
    method VARCHAR(20) NULL,
    paramdata LONGTEXT NULL,
    variable LONGTEXT NULL,
    verification LONGTEXT NULL,
    status VARCHAR(50) NULL,
    response LONGTEXT NULL,
    jsonstring LONGTEXT NULL,
    testresult LONGTEXT NULL,
    avgtime DOUBLE NULL,
    TEST_ID INT NULL,
    SERVICE_ID INT NULL,
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL,
    PRIMARY KEY (MESSAGE_REPLAY_ID)
);

CREATE TABLE IF NOT EXISTS APIRUN_PERF_DATA (
    sourcetype VARCHAR(20) NULL,
    ipaddr VARCHAR(100) NULL,
    svcid VARCHAR(768) NULL,
    execdate VARCHAR(30) NULL,
    cnt INT NULL,
    avgtime DOUBLE NULL,
    maxtime DOUBLE NULL,
    responsecode VARCHAR(20) NULL,
    comment LONGTEXT NULL,
    sqlnum DOUBLE NULL,
    sqltime DOUBLE NULL,
    fetchtime DOUBLE NULL,
    exttime DOUBLE NULL,
    cputime DOUBLE NULL,
    systemName VARCHAR(255) NULL,
    status VARCHAR(50) NULL,
    FAVORITE_ID BIGINT NULL,
    OPERATIONAL_READINESS_TEST_ID INT NULL,  -- only OperationalReadinessTestRepository's history count names it
    CREATED_DATE DATETIME DEFAULT CURRENT_TIMESTAMP,
    UPDATED_DATE DATETIME NULL,
    INDEX IDX_PERF_DATA_SVCID (svcid),
    INDEX IDX_PERF_DATA_EXECDATE (execdate)
);
