/*
 * Workload holds per-test TPH and rate figures plus the four Sst, Ct, St and Et groups of Vuser,
 * TargetTps, TargetRt and PacingTime. These match the same-named fields of EditTest, but are
 * nullable with no defaults. WorkloadSetting holds the overall figures, such as AsIsTph,
 * TargetTph, TargetRt and the ramp-up, step and duration values.
 */
namespace Backend.Models.TestDTO;

public class Workload
{
    public string? EachAsIsTph { get; set; }

    public string? EachTargetTph { get; set; }

    public string? AsIsRate { get; set;}

    public string? TargetRate { get; set; }

    public string? SstVuser { get; set; }

    public string? SstTargetTps { get; set; }

    public string? SstTargetRt { get; set; }

    public string? SstPacingTime { get; set; }

    public string? CtVuser { get; set; }

    public string? CtTargetTps { get; set; }

    public string? CtTargetRt { get; set; }

    public string? CtPacingTime { get; set; }

    public string? StVuser { get; set; }

    public string? StTargetTps { get; set; }

    public string? StTargetRt { get; set; }

    public string? StPacingTime { get; set; }

    public string? EtVuser { get; set; }

    public string? EtTargetTps { get; set; }

    public string? EtTargetRt { get; set; }

    public string? EtPacingTime { get; set; }
}

public class WorkloadSetting
{
    public string? AsIsTph { get; set; }

    public string? TargetTph { get; set; }

    public string? SubTotal { get; set; }

    public string? TargetRt { get; set; }

    public string? TargetCpuUsage { get; set; }

    public string? SstVuser { get; set; }

    public string? CtVuser { get; set; }

    public string? StVuser { get; set; }

    /// <summary>
    /// Rates exist for Sst, St and Et but not Ct, while Vuser values exist for Sst, Ct and St but
    /// not Et.
    /// </summary>
    public string? SstRate { get; set; }

    public string? StRate { get; set; }

    public string? EtRate { get; set; }

    public string? RampUp { get; set; }

    public string? StepCount { get; set; }

    public string? Duration { get; set; }

    public string? DurationDelayTime { get; set; }

    public string? DurationMeasureTime { get; set; }

    public string? EnduranceDuration { get; set; }
}
