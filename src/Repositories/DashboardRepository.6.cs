/*
 * Builds the tuning defect status dashboard for one test cycle: one aggregate row per group, plus
 * subtotal and grand-total rows, counting tuning records by status and by defect type. The SQL is
 * picked by testType (service tests versus every other test type, which join different tables) and
 * by type (the second grouping level), and optional filters are appended before the closing GROUP
 * BY. On a cache miss the SQL runs through _dbContext.Dt, each row is mapped to a TuningDashboard,
 * and the list is stored in _memoryCache under the same key it was looked up with. Errors are
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Backend.Models.DashboardDTO;
using TuningStatus = Backend.Helpers.Util.TuningStatus;

/// <summary>
/// 대시보드 Repository
/// </summary>
namespace Backend.Repositories{

    /// <summary>
    /// 대시보드 Repository
    /// </summary>
    public partial class DashboardRepository : IDashboardRepository
    {
         /// <summary>
        /// 튜닝 결함 현황
        /// </summary>
        /// <param name="testType">테스트 유형</param>
        /// <param name="cycle">사이클</param>
        /// <param name="type">업무유형 구분값</param>
        /// <param name="bizType">업무유형</param>
        /// <param name="team">담당팀</param>
        /// <param name="responsible">조치담당자</param>
        /// <returns>'튜닝 결함 현황</returns>
        async Task<List<TuningDashboard>> IDashboardRepository.GetTuningDashBoardAsync(string testType, string cycle, string type, string bizType, string team, string responsible){
            // Stays empty when type matches none of the four grouping values, and is passed to
            // _dbContext.Dt unchanged in that case.
            string statement = string.Empty; 

            // Doubles backslashes and single quotes so a value can sit inside a single-quoted SQL
            // literal, e.g. O'Brien becomes O''Brien. A null input returns null, and concatenating
            // null adds nothing, so a null cycle produces B.cycle = ''. Percent signs and
            // underscores are left as they are.
            static string EscapeSqlValue(string value) => value?.Replace("\\", "\\\\").Replace("'", "''");

            // Everything from the cache lookup to the return is inside this block, so any failure
            // in building, running or mapping the query reaches the logging catch below.
            try{   
                // Left unassigned here on purpose; TryGetValue sets it to the cached list on a hit
                // and to null on a miss, and the miss branch then replaces it with a new list.
                List<TuningDashboard> modelList;

                // 캐시에 데이터가 있는지 확인합니다.
                bool isExist = _memoryCache.TryGetValue(CacheKey("GetTuningDashBoardAsync", testType, cycle, type, bizType, team, responsible), out modelList);

                // On a hit the whole query block is skipped and the cached list is returned as is.
                // The key is built from the method name and all six arguments, so arguments a mode
                // ignores (for example team under 업무기준) still produce separate cache entries.
                if(!isExist){// 캐시에 데이터가 없는 경우
                    
                    // Starts empty so a query with no rows still yields, and caches, an empty list
                    // rather than null.
                    modelList = new List<TuningDashboard>();
                    
                    // Exact string comparison. This branch reaches tuning records through
                    // APIRUN_SERVICE and APIRUN_SERVICE_TEST and has no testtype condition. Every
                    // other testType value takes the scenario branch, which joins
                    // APIRUN_SCENARIO_TEST and keeps only tuning rows whose testtype equals
                    // testType.
                    if(testType == "서비스테스트"){            
                        
                        // The four type values choose the second grouping column. In every mode
                        // that column is returned under the alias BizType, so one row mapping
                        // further down serves all of them.
                        if(type == "업무기준"){ 
               
                           // Groups by A.type then A.biztype WITH ROLLUP (MySQL syntax). Rollup
                           // rows carry NULL in rolled-up columns; COALESCE labels them ' 소계' for
                           // each type's subtotal and ' 합계'/' 소계' for the grand total, and a real
                           // NULL biztype gets the same label. Statuses are compared with
                           // TuningStatus member names through ToString. FixedRate counts 조치완료,
                           // 확인완료 and 조건부확인완료 together, so with 8 rows holding 3, 2 and 1 of them
                           // it is ROUND(6/8*100,0) = 75 while Fixed is 3. GREATEST keeps the
                           // divisor at least 1.
                           statement =  " SELECT COALESCE(A.type,' 합계') AS 'Type', "
                                      +" COALESCE(A.biztype,' 소계') AS 'BizType', "
                                      +" COUNT(A.svcid) AS 'Cnt', "
                                      +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', "
                                      +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', "
                                      +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', "
                                      +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', "
                                      +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', "
                                      +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('" + TuningStatus.조치완료.ToString() + "', '" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate', "
                                      +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.확인완료.ToString() + "' OR C.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', "
                                      +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'ClosedRate', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', " 
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '화면구성' THEN 1 ELSE 0 END),0) AS '화면구성', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype like '%개선%' THEN 1 ELSE 0 END),0) AS '개선', "
                                      +" IFNULL(SUM(CASE WHEN C.deftype = '기타' THEN 1 ELSE 0 END),0) AS '기타' "
                                      +" FROM APIRUN_SERVICE A "
                                      +" INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID "
                                      +" INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID "
                                      +" WHERE C.tuntype = 'Y' "
                                      +" AND B.cycle = '" + EscapeSqlValue(cycle) + "'";

                                // Optional substring filter on business type; null or empty skips
                                // it. A % or _ inside bizType still acts as a LIKE wildcard,
                                // because EscapeSqlValue only handles backslashes and quotes.
                                if(!string.IsNullOrEmpty(bizType)){                                   
                                    statement += "    AND A.biztype like '%" + EscapeSqlValue(bizType) + "%'";
                                }
                            
                            // Appended last because every WHERE condition must come before GROUP
                            // BY; a filter appended after this line would produce invalid SQL.
                            statement += "    GROUP BY A.type, A.biztype WITH ROLLUP"; 

                        }else if(type == "심각도기준"){
                            
                            // Same columns as the business mode, but the second level is
                            // C.severity. This mode has no filter beyond cycle, so bizType, team
                            // and responsible do not change its result. Cnt is COUNT(A.svcid),
                            // which skips NULL ids, while both rates divide by COUNT(0), which
                            // counts every joined row, so Cnt and the rate base can differ.
                            statement =  " SELECT COALESCE(A.type,' 합계') AS 'Type', "
                                        +" COALESCE(C.severity,' 소계') AS 'BizType', "
                                        +" COUNT(A.svcid) AS 'Cnt', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('" + TuningStatus.조치완료.ToString() + "', '" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.확인완료.ToString() + "' OR C.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'ClosedRate', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', " 
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '화면구성' THEN 1 ELSE 0 END),0) AS '화면구성', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype like '%개선%' THEN 1 ELSE 0 END),0) AS '개선', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '기타' THEN 1 ELSE 0 END),0) AS '기타' "
                                        +" FROM APIRUN_SERVICE A "
                                        +" INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID "
                                        +" INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID "
                                        +" WHERE C.tuntype = 'Y' "
                                        +" AND B.cycle = '" + EscapeSqlValue(cycle) + "'"
                                        +" GROUP BY A.type, C.severity WITH ROLLUP"; 

                        }else if(type == "조치팀기준"){    
                            
                                // Second grouping level is the acting team, C.team, still aliased
                                // as BizType.
                                statement =  " SELECT COALESCE(A.type,' 합계') AS 'Type', "
                                        +" COALESCE(C.team,' 소계') AS 'BizType', "
                                        +" COUNT(A.svcid) AS 'Cnt', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('" + TuningStatus.조치완료.ToString() + "', '" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.확인완료.ToString() + "' OR C.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'ClosedRate', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', " 
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '화면구성' THEN 1 ELSE 0 END),0) AS '화면구성', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype like '%개선%' THEN 1 ELSE 0 END),0) AS '개선', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '기타' THEN 1 ELSE 0 END),0) AS '기타' "
                                        +" FROM APIRUN_SERVICE A "
                                        +" INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID "
                                        +" INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID "
                                        +" WHERE C.tuntype = 'Y' "
                                        +" AND B.cycle = '" + EscapeSqlValue(cycle) + "'";
                                        
                                        // The team filter applies only when team is non-empty and
                                        // not 전체; 전체 keeps every team. The match is exact, unlike
                                        // the substring match used for bizType.
                                        if(!String.IsNullOrEmpty(team)){
                                            // Null, empty and 전체 all leave the statement without a
                                            // team condition.
                                            if(team != "전체")
                                                statement += "    AND C.team = '" + EscapeSqlValue(team) + "'";
                                        }

                                        // When a team is given, each type shows a single team row,
                                        // and its subtotal and the grand total cover only that
                                        // team.
                                        statement += "    GROUP BY A.type, C.team WITH ROLLUP"; 

                        }else if(type == "조치자기준"){

                                // Second grouping level is C.responsible; with a responsible
                                // filter each type yields one detail row plus its subtotal,
                                // followed by the grand total.
                                statement =  " SELECT COALESCE(A.type,' 합계') AS 'Type', "
                                        +" COALESCE(C.responsible,' 소계') AS 'BizType', "
                                        +" COUNT(A.svcid) AS 'Cnt', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('" + TuningStatus.조치완료.ToString() + "', '" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate', "
                                        +" IFNULL(SUM(CASE WHEN C.status = '" + TuningStatus.확인완료.ToString() + "' OR C.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'ClosedRate', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', " 
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '화면구성' THEN 1 ELSE 0 END),0) AS '화면구성', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype like '%개선%' THEN 1 ELSE 0 END),0) AS '개선', "
                                        +" IFNULL(SUM(CASE WHEN C.deftype = '기타' THEN 1 ELSE 0 END),0) AS '기타' "
                                        +" FROM APIRUN_SERVICE A "
                                        +" INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID "
                                        +" INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID "
                                        +" WHERE C.tuntype = 'Y' "
                                        +" AND B.cycle = '" + EscapeSqlValue(cycle) + "'";

                                        // Same rule as the team filter: null, empty or 전체 leaves
                                        // every responsible person in the result.
                                        if(!String.IsNullOrEmpty(responsible)){
                                            // The comparison is exact and case follows the
                                            // database collation, since it is a plain equality in
                                            // SQL.
                                            if(responsible != "전체")
                                                statement += "    AND C.responsible = '" + EscapeSqlValue(responsible) + "'";
                                        }

                                        // Closes the statement after the optional responsible
                                        // filter, keeping WHERE before GROUP BY.
                                        statement += "    GROUP BY A.type, C.responsible WITH ROLLUP"; 
                        }

                    }else{                        
                    
                        // Scenario-based tests: APIRUN_SCENARIO_TEST is joined directly to
                        // APIRUN_TUNING, so the aliases shift (A is the scenario test, B the
                        // tuning record) and every status, deftype, team, severity and responsible
                        // reference uses B instead of C.
                        if(type == "업무기준"){ 
                            
                            // Cnt counts non-NULL A.testcase here. Besides cycle, rows are limited
                            // to B.testtype equal to testType, so each non-service test type gets
                            // its own figures and its own cache entry. DefectSum counts every
                            // non-NULL deftype, so a deftype outside the listed categories raises
                            // DefectSum without raising any category column; 개선 uses LIKE and
                            // catches any deftype containing that word. ClosedRate example: 3
                            // closed of 8 rows gives 3/8*100 = 37.5, rounded to 38.
                            statement =  " SELECT COALESCE(A.type,' 합계') AS 'Type', "
                                        +" COALESCE(A.biztype,' 소계') AS 'BizType', "
                                        +" COUNT(A.testcase) AS 'Cnt', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TuningStatus.조치완료.ToString() + "', '" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.확인완료.ToString() + "' OR B.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'ClosedRate', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', " 
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '화면구성' THEN 1 ELSE 0 END),0) AS '화면구성', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype like '%개선%' THEN 1 ELSE 0 END),0) AS '개선', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '기타' THEN 1 ELSE 0 END),0) AS '기타' "
                                        +" FROM APIRUN_SCENARIO_TEST A "
                                        +" INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID "
                                        +" WHERE B.tuntype = 'Y' "
                                        +" AND A.cycle = '" + EscapeSqlValue(cycle) + "'"
                                        +" AND B.testtype = '" + EscapeSqlValue(testType) + "'";

                                // Same substring filter as the service branch, applied to the
                                // scenario test's biztype column.
                                if(!string.IsNullOrEmpty(bizType)){                                   
                                    statement += "    AND A.biztype like '%" + EscapeSqlValue(bizType) + "%'";
                                }

                            // Rollup over type and business type; its subtotal rows reflect the
                            // bizType filter when one was applied.
                            statement += "    GROUP BY A.type, A.biztype WITH ROLLUP"; 

                        }else if(type == "심각도기준"){
                            
                            // Severity mode on the scenario side; as on the service side, only
                            // cycle and testType restrict it.
                            statement =  " SELECT COALESCE(A.type,' 합계') AS 'Type', "
                                        +" COALESCE(B.severity,' 소계') AS 'BizType', "
                                        +" COUNT(A.testcase) AS 'Cnt', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TuningStatus.조치완료.ToString() + "', '" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.확인완료.ToString() + "' OR B.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'ClosedRate', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', " 
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '화면구성' THEN 1 ELSE 0 END),0) AS '화면구성', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype like '%개선%' THEN 1 ELSE 0 END),0) AS '개선', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '기타' THEN 1 ELSE 0 END),0) AS '기타' "
                                        +" FROM APIRUN_SCENARIO_TEST A "
                                        +" INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID "
                                        +" WHERE B.tuntype = 'Y' "
                                        +" AND A.cycle = '" + EscapeSqlValue(cycle) + "'"
                                        +" AND B.testtype = '" + EscapeSqlValue(testType) + "'"
                                        +" GROUP BY A.type, B.severity WITH ROLLUP"; 

                        }else if(type == "조치팀기준"){    

                            // Team mode on the scenario side, grouping by the tuning record's
                            // B.team.
                            statement =  " SELECT COALESCE(A.type,' 합계') AS 'Type', "
                                        +" COALESCE(B.team,' 소계') AS 'BizType', "
                                        +" COUNT(A.testcase) AS 'Cnt', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TuningStatus.조치완료.ToString() + "', '" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.확인완료.ToString() + "' OR B.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'ClosedRate', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', " 
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '화면구성' THEN 1 ELSE 0 END),0) AS '화면구성', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype like '%개선%' THEN 1 ELSE 0 END),0) AS '개선', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '기타' THEN 1 ELSE 0 END),0) AS '기타' "
                                        +" FROM APIRUN_SCENARIO_TEST A "
                                        +" INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID "
                                        +" WHERE B.tuntype = 'Y' "
                                        +" AND A.cycle = '" + EscapeSqlValue(cycle) + "'"
                                        +" AND B.testtype = '" + EscapeSqlValue(testType) + "'";
                                        
                                        // Same skip rule as the service branch: null, empty or 전체
                                        // keeps every team.
                                        if(!String.IsNullOrEmpty(team)){
                                            if(team != "전체")
                                                statement += "    AND B.team = '" + EscapeSqlValue(team) + "'";
                                        }

                                        // GROUP BY is appended only after the optional team
                                        // condition.
                                        statement += "    GROUP BY A.type, B.team WITH ROLLUP"; 

                        }else if(type == "조치자기준"){

                            // Responsible mode on the scenario side, grouping by B.responsible.
                            statement =  " SELECT COALESCE(A.type,' 합계') AS 'Type', "
                                        +" COALESCE(B.responsible,' 소계') AS 'BizType', "
                                        +" COUNT(A.testcase) AS 'Cnt', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TuningStatus.조치완료.ToString() + "', '" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate', "
                                        +" IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.확인완료.ToString() + "' OR B.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', "
                                        +" IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status IN ('" + TuningStatus.확인완료.ToString() + "', '" + TuningStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'ClosedRate', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', " 
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '화면구성' THEN 1 ELSE 0 END),0) AS '화면구성', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype like '%개선%' THEN 1 ELSE 0 END),0) AS '개선', "
                                        +" IFNULL(SUM(CASE WHEN B.deftype = '기타' THEN 1 ELSE 0 END),0) AS '기타' "
                                        +" FROM APIRUN_SCENARIO_TEST A "
                                        +" INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID "
                                        +" WHERE B.tuntype = 'Y' "
                                        +" AND A.cycle = '" + EscapeSqlValue(cycle) + "'"
                                        +" AND B.testtype = '" + EscapeSqlValue(testType) + "'";

                                        // Null, empty or 전체 adds no responsible condition;
                                        // anything else must match exactly.
                                        if(!String.IsNullOrEmpty(responsible)){
                                            if(responsible != "전체")
                                                statement += "    AND B.responsible = '" + EscapeSqlValue(responsible) + "'";
                                        }

                                        // Closes the last statement variant; all four scenario
                                        // modes end with a ROLLUP on A.type and their second
                                        // column.
                                        statement += "    GROUP BY A.type, B.responsible WITH ROLLUP"; 
                        }
                    }
                    // Logs the full SQL text, including the escaped filter values, before it is
                    // executed.
                    _logger.LogInformation("GetTuningDashBoardAsync statement :" + statement);

                    // The using block disposes the DataTable once every row has been copied into
                    // TuningDashboard objects, so nothing in the returned list refers to it.
                    using (DataTable dt = await _dbContext.Dt(statement))
                    {
                        // A result with no rows skips the loop; the empty list is still cached
                        // below.
                        if(dt.Rows.Count > 0){

                            // Rows are added in the order the database returns them, subtotal and
                            // total rows included, with no sorting on this side.
                            foreach(DataRow row in dt.Rows){

                                // Every field is stored as a string. The query wraps each column
                                // in COALESCE, COUNT or IFNULL, so none of them comes back NULL.
                                TuningDashboard model = new TuningDashboard();

                                // Subtotal and total rows come through with the leading space of '
                                // 합계' and ' 소계' intact.
                                model.Type = row["Type"].ToString();
                                // Holds whichever second-level value the mode grouped by (business
                                // type, severity, team or responsible), or ' 소계' on rollup rows.
                                model.BizType = row["BizType"].ToString();
                                // Count is filled from the Cnt alias; it is the non-NULL id count,
                                // not the rate denominator.
                                model.Count = row["Cnt"].ToString();
                                model.New = row["new"].ToString();
                                model.ReOpen = row["ReOpen"].ToString();
                                model.Open = row["Open"].ToString();                                
                                model.InProgress = row["In_Progress"].ToString();
                                model.Fixed = row["Fixed"].ToString();
                                // The rate arrives as a whole-number percentage. float.Parse and
                                // ToString("F2") use the current culture, so 75 becomes "75.00".
                                model.FixedRate = float.Parse(row["FixedRate"].ToString()).ToString("F2");
                                model.Closed = row["Closed"].ToString();
                                // Same conversion as FixedRate; the 38 from the example above
                                // becomes "38.00".
                                model.ClosedRate = float.Parse(row["ClosedRate"].ToString()).ToString("F2");
                                model.DefectSum = row["DefectSum"].ToString();
                                // DefType1 to DefType10 follow the order of the category columns
                                // in the SELECT. Adding, renaming or reordering a category means
                                // changing all eight SQL variants and this mapping together.
                                model.DefType1 = row["기능"].ToString();
                                model.DefType2 = row["화면표준"].ToString();
                                model.DefType3 = row["화면구성"].ToString();
                                model.DefType4 = row["메시지"].ToString();
                                model.DefType5 = row["데이터"].ToString();
                                model.DefType6 = row["출력"].ToString();
                                model.DefType7 = row["성능"].ToString();
                                model.DefType8 = row["환경"].ToString();
                                // DefType9 comes from the LIKE-based 개선 column, so it can include
                                // deftypes that also contain other text.
                                model.DefType9 = row["개선"].ToString();
                                model.DefType10 = row["기타"].ToString();
                        
                                // Each model is added to the same list that is cached and returned
                                // below.
                                modelList.Add(model);                                     
                        
                            }

                        }
                    }

                    // Size 1024 counts against the cache's SizeLimit when one is set. The sliding
                    // 3 seconds drops the entry if nobody reads it for 3 seconds, and the absolute
                    // 30 seconds removes it at most 30 seconds after insertion even when it is
                    // read constantly.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                    .SetSize(1024)
                    .SetSlidingExpiration(TimeSpan.FromSeconds(3))
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    // Stored under the same key the lookup used. This line runs only after the
                    // query and mapping succeed, so a failure leaves nothing cached.
                    _memoryCache.Set(CacheKey("GetTuningDashBoardAsync", testType, cycle, type, bizType, team, responsible), modelList, cacheEntryOptions);

                }//if(!isExist)-캐시에 데이터가 없는 경우

                // Logged for cache hits and misses alike.
                _logger.LogInformation("GetTuningDashBoardAsync : Ended");

                // MemoryCache keeps a reference to this list, so a later hit returns the same
                // instance; a caller that modifies it changes what other callers see until the
                // entry expires.
                return modelList;

            }catch (System.Exception ex){
                
                // When an inner exception exists, only its message is logged, without a stack
                // trace; otherwise the outer message and its stack trace are logged.
                _logger.LogError("GetTuningDashBoardAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                
                // Rethrows the original exception with its stack trace intact; the caller receives
                // it after logging.
                throw;
            }
        }

    }
}
