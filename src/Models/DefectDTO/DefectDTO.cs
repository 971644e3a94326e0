/*
 * Plain data carriers for defect (부적합) records, with no methods and no shared state: AddDefect is
 * a creation payload, DefectList and RelatedDefectList are result rows, DefectSearchCriteria holds
 * search filters, and EditDefect is the full edit form. Nearly every value, dates and ids
 * included, is a string; AddDefect.Test_Id is the one int. A few properties have initializers, so
 * an object built without them (for example a blank EditDefect) starts from those values instead
 * of null.
 */
using static Backend.Helpers.Util;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Backend.Models.DefectDTO
{
    /// <summary>
    /// 부적합 등록 DTO
    /// </summary>
    public class AddDefect
    {
        /// <summary>
        /// The fields pair a type flag with a date: SubmitType with SubmitDate, UpdateType with
        /// UpdateDate, and CloseType with CloseDate.
        /// </summary>
        public string TunType { get; set; }
        public string DefType { get; set; }
        public string TestType { get; set; }
        public string Reviewer { get; set; }
        public string ReviewDate { get; set; }
        public string Description { get; set; }
        public string SubmitType { get; set; }
        public string SubmitDate { get; set; }
        public string Tuner { get; set; }
        public string UpdateType { get; set; }
        public string UpdateDate { get; set; }
        public string Responsible { get; set; }
        public string CloseType { get; set; }
        public string CloseDate { get; set; }
        public string Status { get; set; }
        public string DetailType { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// This is the only numeric field in the file. The same test key is a string named Test_Id
        /// in DefectList and TestId in the other classes, so moving a value between these types
        /// needs a conversion.
        /// </summary>
        public int Test_Id { get; set; }
    }

    /// <summary>
    /// 부적합 목록 조회 DTO
    /// </summary>
    public class DefectList
    {
        /// <summary>
        /// Id and Test_Id start as "0" rather than null, so a row whose keys were never assigned
        /// still yields text.
        /// </summary>
        public string Id { get; set; } = "0";
        public string Type { get; set; }
        public string BizType { get; set; }
        public string TestCase { get; set; }
        public string Severity { get; set; }
        public string TestType { get; set; }
        public string DefectType { get; set; }
        public string Status { get; set; }
        public string Reviewer { get; set; }
        public string ReviewDate { get; set; }
        public string Tuner { get; set; }
        public string Team { get; set; }
        public string Responsible { get; set; }
        public string Description { get; set; }
        public string Test_Id { get; set; } = "0";
    }

    /// <summary>
    /// 부적합 검색 조건 DTO
    /// </summary>
    public class DefectSearchCriteria
    {
        /// <summary>
        /// Unlike the other filters, which start as null, TestId starts as an empty string.
        /// </summary>
        public string TestId { get; set; } = string.Empty;
        public string Id { get; set; }
        public string Type { get; set; }
        public string BizType { get; set; }
        public string DefectType { get; set; }
        public string TestCase { get; set; }
        public string Status { get; set; }
        public string Reviewer { get; set; }
        public string Team { get; set; }
        public string Responsible { get; set; }
        public string TestType { get; set; }
        /// <summary>
        /// With this default, a search that names no ordering still has a sort key.
        /// </summary>
        public string OrderBy { get; set; } = "REVIEWDATE";
    }
    
    /// <summary>
    /// 부적합 수정 DTO
    /// </summary>
    public class EditDefect
    {
        /// <summary>
        /// The three type flags start as "N" and TunType as "Y", and Status starts from
        /// DefectStatus.등록됨. An EditDefect built without these members therefore already carries a
        /// full set of flag and status values.
        /// </summary>
        public string TunType { get; set; } = "Y";
        public string SubmitType { get; set; } = "N";
        public string UpdateType { get; set; } = "N";
        public string CloseType { get; set; } = "N";
        public string Status { get; set; } = DefectStatus.등록됨.ToString();
        /// <summary>
        /// Id starts as "0", the same default DefectList uses.
        /// </summary>
        public string Id { get; set; } = "0";
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        public string TestCase { get; set; }
        public string TransactionName { get; set; }
        public string ExecDate { get; set; }
        public string Cycle { get; set; }
        public string TestStatus { get; set; }
        public string TestComment { get; set; }
        public string DefectType { get; set; }
        public string Severity { get; set; }
        public string TestType { get; set; }
        public string Reviewer { get; set; }
        public string ReviewDate { get; set; }
        public string Description { get; set; }
        public string Tuner { get; set; }
        public string SubmitDate { get; set; }
        public string Responsible { get; set; }
        public string UpdateDate { get; set; }
        public string CloseDate { get; set; }
        public string DetailType { get; set; }
        public string Comment { get; set; }
        public string History { get; set; }
        public string Defect_History { get; set; }
        public string TestId { get; set; }
    }

    /// <summary>
    /// 관련(연관) 부적합 조회 DTO
    /// </summary>
    public class RelatedDefectList
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string BizType { get; set; }
        public string TestCase { get; set; }
        public string Severity { get; set; }
        public string DefectType { get; set; }
        public string TestType { get; set; }
        public string Status { get; set; }
        public string Reviewer { get; set; }
        public string ReviewDate { get; set; }
        /// <summary>
        /// Compared with DefectList, this row adds PlannedEndDate and Cycle and has no Tuner.
        /// </summary>
        public string PlannedEndDate { get; set; }
        public string Team { get; set; }
        public string Responsible { get; set; }
        public string Description { get; set; }
        public string TestId { get; set; }
        public string Cycle { get; set; }
    }
}
