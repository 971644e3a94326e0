/*
 * TuningList is a listing row and DefectSearchCriteria a filter for tuning records. Status
 * defaults to the TuningStatus member name through the static Util import, and Id and Test_Id
 * default to "0".
 */
using static Backend.Helpers.Util;

namespace Backend.Models.TuningDTO;

public class TuningList
{
    public string Id { get; set; } = "0";

    public string? Type { get; set; }

    public string? BizType { get; set; }    

    public string? TestScenario { get; set; }

    public string? Ts_Description { get; set;}

    public string? TestCase { get; set; }

    public string? Tc_Description { get; set; }

    public string? Severity { get; set; }

    public string? TestType { get; set; }

    public string? Cycle { get; set; }

    public string Status { get; set; } = TuningStatus.등록됨.ToString();

    public string? DefectType { get; set; }

    public string? Reviewer { get; set; }

    public string? ReviewDate { get; set; }

    public string? PlannedEndDate { get; set; }

    /// <summary>
    /// OverDued is a nullable string with no default, so this class does not compute it from
    /// PlannedEndDate.
    /// </summary>
    public string? OverDued { get; set; }

    public string? Team { get; set; }

    public string? Responsible { get; set; }

    public string? Description { get; set; }

    public string Test_Id { get; set; } = "0";
}

public class DefectSearchCriteria
{
    public string? Id { get; set; }

    public string? Type { get; set; }

    public string? BizType { get; set; }    

    public string? TestScenario { get; set;}   

    public string? Ts_Description { get; set; }

    public string? TestCase { get; set; }

    public string? DefectType { get; set; }

    public string? Status { get; set; }

    public string? Reviewer { get; set; }

    public string? Team { get; set; }

    public string? Responsible { get; set; }

    public string? TestType { get; set; }

    public string? Cycle { get; set; }

    /// <summary>
    /// The sort key defaults to the literal "REVIEWDATE", and every filter property starts null.
    /// </summary>
    public string OrderBy { get; set; } = "REVIEWDATE";
}
