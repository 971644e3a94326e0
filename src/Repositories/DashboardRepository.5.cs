/*
 * Reads defect records, mostly joined to their tests, and turns them into dashboard DTOs. It
 * builds a rolled-up summary table of status and defect-type counts, a per-person to-do list, and
 * two count-per-group chart series. Each method builds one SQL string and runs it through
 * _dbContext.Dt. It maps every returned DataRow into a model by column alias, then logs any
 * exception and rethrows it. The methods share only the injected logger and db context, need no
 * call order, and every query keeps only defects with tuntype = 'Y'.
 */
using Backend.Helpers;
using Backend.Models.DashboardDTO;
using System.Data;

namespace Backend.Repositories
{
    public partial class DashboardRepository : IDashboardRepository
    {
        /// <summary>
        /// The type argument picks the second grouping column: 업무기준 groups by A.biztype, 심각도기준 by
        /// C.severity and 조치자기준 by C.responsible. In all three queries that column is aliased
        /// biztype, so the single row-mapping loop below serves every branch. The comparisons use
        /// ==, so a value that differs even in whitespace matches no branch, and statement stays
        /// empty when it reaches _dbContext.Dt.
        /// </summary>
        async Task<List<DefectDashboard>> IDashboardRepository.GetDefectDashBoardAsync(string type)
        {
            _logger.LogInformation($"GetDefectDashBoard : Started");
            List<DefectDashboard> modelList = new List<DefectDashboard>();

            string statement = string.Empty;
            try
            {
                // Status literals come from nameof on Util.DefectStatus, so stored status text
                // must equal the enum member names exactly, and renaming a member changes the SQL.
                // WITH ROLLUP adds a subtotal row per A.type (second column NULL, shown as ' 소계')
                // and a grand-total row (both NULL, shown as ' 합계' / ' 소계'). A group whose real
                // value is NULL gets the same labels. GREATEST(COUNT(0),1) keeps the divisor at
                // least 1. FixedRate multiplies before rounding: 3 of 8 gives 0.375*100=37.5,
                // which rounds to 38. ClosedRate rounds before multiplying: 2 of 8 gives
                // ROUND(0.25)=0, so 0, and 5 of 8 gives ROUND(0.625)=1, so 100.
                if (type == "업무기준")
                    statement = @$" SELECT COALESCE(A.type,' 합계') AS 'type', COALESCE(A.biztype,' 소계') AS  biztype
                                            , IFNULL(SUM(CASE WHEN C.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL_STATUS'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.등록됨)}' THEN 1   ELSE 0  END),0) AS 'NEW'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.재결함)}' THEN 1   ELSE 0  END),0) AS 'REOPEN'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치자지정)}' THEN 1   ELSE 0  END),0) AS 'OPEN'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.가이드작성중)}' THEN 1  ELSE 0 END),0) AS 'UNDER_GUIDE'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치중)}' THEN 1   ELSE 0  END),0) AS 'IN_PROGRESS'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치완료)}' THEN 1 ELSE 0  END),0) AS 'FIXED'
                                            , IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('{nameof(Util.DefectStatus.조치완료)}', '{nameof(Util.DefectStatus.확인완료)}', '{nameof(Util.DefectStatus.조건부확인완료)}') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' THEN 1 ELSE 0 END),0) AS 'CLOSED'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) AS 'CLOSED1'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' OR C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) AS 'TOTAL_CLOSED'
                                            , IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' OR C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS 'ClosedRate'
                                            , IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL_DEFECT'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'APP' THEN 1 ELSE 0 END),0) AS 'APP'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'SQL' THEN 1 ELSE 0 END),0) AS 'SQL'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'APPSQL' THEN 1 ELSE 0 END),0) AS 'APPSQL'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'TMF' THEN 1 ELSE 0 END),0) AS 'TMF'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'IF' THEN 1 ELSE 0 END),0) AS 'IF'
                                       FROM APIRUN_TEST A  
                                            INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID
                                       WHERE C.tuntype = 'Y'
                                       AND A.usetype = 'Y'
                                       GROUP BY A.type, A.biztype WITH ROLLUP";
                else if (type == "심각도기준")
                    statement = @$" SELECT COALESCE(A.type,' 합계') AS 'type', COALESCE(C.severity,' 소계') AS  biztype
                                            , IFNULL(SUM(CASE WHEN C.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL_STATUS'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.등록됨)}' THEN 1   ELSE 0  END),0) AS 'NEW'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.재결함)}' THEN 1   ELSE 0  END),0) AS 'REOPEN'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치자지정)}' THEN 1   ELSE 0  END),0) AS 'OPEN'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.가이드작성중)}' THEN 1  ELSE 0 END),0) AS 'UNDER_GUIDE'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치중)}' THEN 1   ELSE 0  END),0) AS 'IN_PROGRESS'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치완료)}' THEN 1 ELSE 0  END),0) AS 'FIXED'
                                            , IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('{nameof(Util.DefectStatus.조치완료)}', '{nameof(Util.DefectStatus.확인완료)}', '{nameof(Util.DefectStatus.조건부확인완료)}') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' THEN 1 ELSE 0 END),0) AS 'CLOSED'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) AS 'CLOSED1'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' OR C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) AS 'TOTAL_CLOSED'
                                            , IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' OR C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS 'ClosedRate'
                                            , IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL_DEFECT'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'APP' THEN 1 ELSE 0 END),0) AS 'APP'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'SQL' THEN 1 ELSE 0 END),0) AS 'SQL'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'APPSQL' THEN 1 ELSE 0 END),0) AS 'APPSQL'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'TMF' THEN 1 ELSE 0 END),0) AS 'TMF'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'IF' THEN 1 ELSE 0 END),0) AS 'IF'
                                       FROM APIRUN_TEST A  
                                            INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID
                                       WHERE C.tuntype = 'Y'
                                       AND A.usetype = 'Y'
                                       GROUP BY A.type, C.severity WITH ROLLUP";

                else if (type == "조치자기준")
                    statement = @$" SELECT COALESCE(A.type,' 합계') AS 'type', COALESCE(C.responsible,' 소계') AS  biztype
                                            , IFNULL(SUM(CASE WHEN C.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL_STATUS'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.등록됨)}' THEN 1   ELSE 0  END),0) AS 'NEW'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.재결함)}' THEN 1   ELSE 0  END),0) AS 'REOPEN'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치자지정)}' THEN 1   ELSE 0  END),0) AS 'OPEN'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.가이드작성중)}' THEN 1  ELSE 0 END),0) AS 'UNDER_GUIDE'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치중)}' THEN 1   ELSE 0  END),0) AS 'IN_PROGRESS'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조치완료)}' THEN 1 ELSE 0  END),0) AS 'FIXED'
                                            , IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status IN ('{nameof(Util.DefectStatus.조치완료)}', '{nameof(Util.DefectStatus.확인완료)}', '{nameof(Util.DefectStatus.조건부확인완료)}') THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS 'FixedRate'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' THEN 1 ELSE 0 END),0) AS 'CLOSED'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) AS 'CLOSED1'
                                            , IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' OR C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) AS 'TOTAL_CLOSED'
                                            , IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status = '{nameof(Util.DefectStatus.확인완료)}' OR C.status = '{nameof(Util.DefectStatus.조건부확인완료)}' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS 'ClosedRate'
                                            , IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL_DEFECT'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'APP' THEN 1 ELSE 0 END),0) AS 'APP'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'SQL' THEN 1 ELSE 0 END),0) AS 'SQL'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'APPSQL' THEN 1 ELSE 0 END),0) AS 'APPSQL'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'TMF' THEN 1 ELSE 0 END),0) AS 'TMF'
                                            , IFNULL(SUM(CASE WHEN C.deftype = 'IF' THEN 1 ELSE 0 END),0) AS 'IF'
                                       FROM APIRUN_TEST A  
                                            INNER JOIN APIRUN_DEFECT C ON a.TEST_ID = c.TEST_ID
                                       WHERE C.tuntype = 'Y'
                                       AND A.usetype = 'Y'
                                       GROUP BY A.type, C.responsible WITH ROLLUP";


                // The DataTable from _dbContext.Dt is disposed when the using block ends, so all
                // values are copied into models inside it.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // An empty result skips the loop, and the method returns an empty list rather
                    // than null.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            DefectDashboard model = new DefectDashboard();
                            // Every column is read by its SQL alias, so renaming an alias in any
                            // of the three statements breaks the lookup for all of them. A DBNull
                            // value becomes an empty string through ToString.
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.Count = row["TOTAL_STATUS"].ToString();
                            model.New = row["NEW"].ToString();
                            model.Open = row["OPEN"].ToString();
                            model.UnderGuide = row["UNDER_GUIDE"].ToString();
                            model.InProgress = row["IN_PROGRESS"].ToString();
                            model.Fixed = row["FIXED"].ToString();
                            // float.Parse uses the current culture, and "F2" pads the rounded
                            // integer rate, so a FixedRate of 38 becomes "38.00".
                            model.FixedRate = float.Parse(row["FixedRate"].ToString()).ToString("F2");
                            model.ReOpen = row["REOPEN"].ToString();
                            model.Closed = row["CLOSED"].ToString();
                            model.Closed1 = row["CLOSED1"].ToString();
                            model.ClosedSum = row["TOTAL_CLOSED"].ToString();
                            // Same conversion as FixedRate. Given the SQL above, this value can
                            // only be "0.00" or "100.00" for a non-empty group.
                            model.ClosedRate = float.Parse(row["ClosedRate"].ToString()).ToString("F2");
                            model.DefectSum = row["TOTAL_DEFECT"].ToString();
                            model.App = row["APP"].ToString();
                            model.Sql = row["SQL"].ToString();
                            model.AppSql = row["APPSQL"].ToString();
                            model.Tmf = row["TMF"].ToString();
                            model.Interface = row["IF"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                // The statement is logged only after a successful run, so the error log below does
                // not include the SQL that failed.
                _logger.LogInformation($"GetDefectDashBoard Statement : {statement}");
            }
            catch (Exception ex)
            {
                // Because + binds tighter than ??, the log holds just the inner exception's
                // message when one exists; otherwise it holds the outer message plus the stack
                // trace. The bare throw keeps the original stack for callers.
                _logger.LogError($"GetDefectDashBoard Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            // Reached only on success, because the catch block always rethrows.
            _logger.LogInformation($"GetDefectDashBoard : Ended");
            return modelList;
        }

        /// <summary>
        /// Returns defects still waiting on one person. They are rows where that person is the
        /// tuner and submittype is 'N', or the responsible person and updatetype is 'N'. A
        /// review-date window relative to now narrows them further.
        /// </summary>
        async Task<List<DefectToDoList>> IDashboardRepository.GetSubTestTuningItemListAsync(string responsible, string criteria)
        {
            _logger.LogInformation($"To-Do-List GetSubTestTuningItemListAsync : Started");
            List<DefectToDoList> modelList = new List<DefectToDoList>();
            string searchcriteria = string.Empty;
            // Only the exact string "<" selects "<="; any other criteria value, including null,
            // selects ">=". Both sides include a difference of exactly 3 days.
            searchcriteria = criteria == "<" ? "<=" : ">=";
            // Backslashes are doubled and single quotes doubled so the name can sit inside the
            // quoted SQL literals below. A null responsible stays null and interpolates as an
            // empty string, which then compares against ''.
            string safeResponsible = responsible?.Replace("\\", "\\\\").Replace("'", "''");

            try
            {
                // DATEDIFF(reviewdate, now) is reviewdate minus the current date in whole days,
                // ignoring time of day. A review two days ahead gives 2 and matches "<=" 3, while
                // one four days ahead gives 4 and matches only ">=" 3. Past dates give negatives
                // and fall under "<=". DateTime.Now is the application server's local time,
                // formatted into the text. svcid is a constant single space. The outer SELECT *
                // only wraps the inner query under the alias DEFECT.
                string statement = $@"SELECT * FROM(SELECT B.DEFECT_ID As id
                                                            ,A.type As type
                                                            ,A.testcase As testcase
                                                            ,' ' As svcid
                                                            ,B.deftype As deftype
                                                            ,B.testtype As testtype
                                                            ,B.reviewer As reviewer
                                                            ,B.reviewdate As reviewdate 
                                                            ,B.tuner As tuner
                                                            ,B.submittype As submittype
                                                            ,B.responsible As responsible
                                                            ,B.updatetype As updatetype
                                                            ,B.status As status 
                                                        FROM APIRUN_TEST A  
                                                        INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID 
                                                        WHERE B.tuntype = 'Y' 
                                                        AND  DATEDIFF(B.reviewdate ,'{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}') {searchcriteria} 3
                                                        AND ((B.tuner = '{safeResponsible}' AND B.submittype = 'N') 
                                                        OR  (B.responsible = '{safeResponsible}' AND B.updatetype = 'N'))
                                                        ORDER BY  A.TEST_ID ASC) DEFECT";
                // Unlike the summary method, this logs the statement before it runs, so a failing
                // query still appears in the info log.
                _logger.LogInformation($"To-Do-List GetSubTestTuningItemListAsync statement :{statement}");

                // The table is disposed after the loop, so every field is copied out as a string
                // inside the using block.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            DefectToDoList model = new DefectToDoList();
                            // The defect's DEFECT_ID arrives under the alias id and is stored in
                            // Tuning_Id.
                            model.Tuning_Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            // SvcId always receives the single space selected as a constant in the
                            // SQL.
                            model.SvcId = row["svcid"].ToString();
                            model.DefType = row["deftype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Reviewer = row["reviewer"].ToString();
                            model.ReviewDate = row["reviewdate"].ToString();
                            model.Tuner = row["tuner"].ToString();
                            model.SubmitType = row["submittype"].ToString();
                            model.Responsible = row["responsible"].ToString();
                            model.UpdateType = row["updatetype"].ToString();
                            model.Status = row["status"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
                // Logged inside the try, so only a successful run records this line.
                _logger.LogInformation($"To-Do-List GetSubTestTuningItemListAsync : Ended");
            }
            catch (Exception ex)
            {
                // Same message rule as the summary method: an inner exception's message alone,
                // otherwise the outer message with its stack trace, followed by a rethrow.
                _logger.LogError($"To-Do-List GetSubTestTuningItemListAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return modelList;
        }
        /// <summary>
        /// Counts joined defect rows per status for a chart. Unlike the summary query, it has no
        /// A.usetype = 'Y' filter, so defects on tests of any usetype are counted.
        /// </summary>
        async Task<List<TuningChart>> IDashboardRepository.GetDefectChartWithStatusAsync()
        {
            List<TuningChart> modelList = new List<TuningChart>();

            try
            {
                // The inner join drops defects whose TEST_ID has no matching test row. Defects
                // with a NULL status form their own group.
                string statement = $@"SELECT  B.status AS 'status' 
                                     , COUNT(0) AS 'cnt'
                                    FROM APIRUN_TEST A 
                                    INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID
                                    WHERE B.tuntype = 'Y'
                                    GROUP BY B.status";

                // Uses a message template with a named placeholder instead of string
                // interpolation, so the statement is passed as a structured argument.
                _logger.LogInformation("GetDefectChartWithStatusAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            TuningChart model = new TuningChart();
                            model.Status = row["status"].ToString();
                            // COUNT always yields a non-negative integer, so int.Parse succeeds. A
                            // NULL-status group is mapped with Status set to an empty string.
                            model.Cnt = int.Parse(row["cnt"].ToString());

                            modelList.Add(model);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError($"GetDefectChartWithStatusAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }

            return modelList;

        }

        /// <summary>
        /// Counts defects per deftype for a chart, reading APIRUN_DEFECT alone. Unlike the status
        /// chart, defects without a matching test row are still counted.
        /// </summary>
        async Task<List<TuningRatio>> IDashboardRepository.GetDefectChartWithDefectTypeAsync()
        {
            List<TuningRatio> modelList = new List<TuningRatio>();

            try
            {
                // Grouping is on deftype only, so each distinct stored value, NULL included,
                // becomes one chart entry.
                string statement = @$"SELECT  deftype AS 'deftype', COUNT(0) AS 'cnt' FROM APIRUN_DEFECT WHERE tuntype = 'Y' GROUP BY deftype";

                // The statement is logged before execution, as in the to-do query.
                _logger.LogInformation($"GetDefectChartWithDefectTypeAsync statement1 : {statement}");

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            TuningRatio model = new TuningRatio();
                            model.DefType = row["deftype"].ToString();
                            // A NULL deftype becomes an empty string here, while the count still
                            // parses as an integer.
                            model.Cnt = int.Parse(row["cnt"].ToString());

                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with the same inner-or-outer message rule as the other methods and
                // rethrows, so callers see the original exception.
                _logger.LogError($"GetDefectChartWithDefectTypeAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            // Returns an empty list when no defect has tuntype 'Y'.
            return modelList;
        }
    }
}
