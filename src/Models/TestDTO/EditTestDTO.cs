/*
 * Input model for creating or editing a test. The Required attributes make model validation reject
 * a missing or empty Type, TestCase or Comment. Four parallel prefix groups, Sst, Ct, St and Et,
 * each hold Vuser, TargetTps, TargetRt and PacingTime as strings. JmeterRunTimeSetting carries run
 * settings as nullable text.
 */
using System.ComponentModel.DataAnnotations;

namespace Backend.Models.TestDTO;

public class EditTest
{
    /// <summary>
    /// Id and the numeric fields below are strings defaulting to "0", and the flags default to "Y"
    /// or "N". An omitted value therefore arrives as these literals rather than null.
    /// </summary>
    public string Id { get; set; } = "0";

    [Required]
    public string? Type { get; set; }

    public string UseType { get; set; } = "Y";

    public string? BizType { get; set; }

    public string? BizDetail { get; set; }

    public string? ScnId { get; set; }

    public string? ScnName { get; set; }

    [Required]
    public string? TestCase { get; set; }

    public string? Priority { get; set; }

    public string? Automation { get; set; }

    public string AsIsCnt { get; set; } = "0";

    public string TargetCnt { get; set; } = "0";

    public string AsIsRate { get; set; } = "0";

    public string TargetRate { get; set; } = "0";
   
    public string? Team { get; set; }

    public string? Developer { get; set; }

    /// <summary>
    /// Comment starts null, because null! only silences the compiler, so a request that omits it
    /// fails the Required check.
    /// </summary>
    [Required]
    public string Comment { get; set; } = null!;

    public string SstVuser { get; set; } = "0";

    public string SstTargetTps { get; set; } = "0";
    
    public string SstTargetRt { get; set; } = "0";

    public string SstPacingTime { get; set; } = "0";

    public string CtVuser { get; set; } = "0";
        
    public string CtTargetTps { get; set; } = "0";
    
    public string CtTargetRt { get; set; } = "0";

    public string CtPacingTime { get; set; } = "0";

    public string StVuser { get; set; } = "0";
        
    public string StTargetTps { get; set; } = "0";
    
    public string StTargetRt { get; set; } = "0";

    public string StPacingTime { get; set; } = "0";

     public string EtVuser { get; set; } = "0";
        
    public string EtTargetTps { get; set; } = "0";
    
    public string EtTargetRt { get; set; } = "0";

    public string EtPacingTime { get; set; } = "0";

    /// <summary>
    /// SstOnly defaults to "N", matching the Y/N convention of UseType.
    /// </summary>
    public string SstOnly { get; set; } = "N";

}

public class JmeterRunTimeSetting
{
    public string? SstVuser { get; set; }

    public string? SstPacingTime { get; set; }

    public string? RampUp { get; set; }

    public string? StepCount { get; set; }

    public string? Duration { get; set; }
        
    public string? ErrorMode { get; set; }
}
