/*
 * Input model for a tuning record, plus a flat row type for related items. The static import of
 * Util supplies TuningStatus, whose Korean member name becomes Status's default through ToString.
 * TunType and Status carry Required but already have defaults, so they fail validation only when a
 * client explicitly sends null or an empty string. Flags default to "Y" or "N", and the ids
 * default to "0".
 */
using static Backend.Helpers.Util;
using System.ComponentModel.DataAnnotations;

namespace Backend.Models.TuningDTO;

public class EditTuning
{
    public string Id { get; set; } = "0"; 

    [Required]
    public string TunType { get; set; } = "Y"; 

    public string UpdateType { get; set; } = "N";

    public string CloseType { get; set; } = "N"; 

    public string? Type { get; set; }

    public string? BizType { get; set; }

    public string? BizDetail { get; set; }

    public string? TestScenario { get;set; }

    public string? Ts_Description { get; set; }

    public string? ScnId { get; set; }

    public string? ScnName { get; set; }

    public string? TestCase { get; set; }

    public string? Tc_Description { get; set; }

    public string? TestType { get; set; }

    public string? Cycle { get; set; }

    public string? ExecDate { get; set; }


    public string? TestStatus { get; set; }

    public string? TestResult { get; set; }

    [Required]
    public string Status { get; set; } = TuningStatus.등록됨.ToString();

    public string? DefectType { get; set; }

    public string? Severity { get; set; }

    public string? Reviewer { get; set; }

    public string? Description { get; set; }

    public string? ReviewDate { get; set; }

    public string? Team { get; set; }

    public string? Responsible { get; set; }

    public string? PlannedStartDate { get; set; }

    public string? PlannedEndDate { get; set; }

    public string? UpdateDate { get; set; }

    public string? CloseDate { get; set; }

    public string? DetailType { get; set; }

    public string? Comment { get; set; }

    /// <summary>
    /// Test_Id defaults to "0", like Id. Dates such as ReviewDate and PlannedEndDate are plain
    /// strings, so no format is enforced here.
    /// </summary>
    public string Test_Id { get; set; } = "0";

    public string? History { get; set; }

    public string? Defect_Analysis { get; set; }

    public string? Jira_Key { get; set; }
}

public class RelatedTuningList
{
    public string? Id { get; set; }

    public string? Type { get; set; }

    public string? BizType { get; set; }    

    public string? TestCase { get; set; }

    public string? Severity { get; set; }

    /// <summary>
    /// DefectTYpe differs in casing from DefectType in EditTuning, so a case-sensitive name mapper
    /// treats the two as different keys.
    /// </summary>
    public string? DefectTYpe { get; set; }

    public string? TestType { get; set; }

    public string? Cycle { get; set; }

    public string? Status { get; set; }

    public string? Reviewer { get; set; }

    public string? ReviewDate { get; set; }

    public string? PlannedEndDate { get; set; }

    public string? Team { get; set; }

    public string? Responsible { get; set; }

    public string? Description { get; set; }

    public string? FK_Id { get; set; }
}
