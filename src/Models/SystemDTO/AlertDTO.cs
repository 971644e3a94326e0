/*
 * Data holders for alerts: single alert records, per-entity summaries split into Normal, Warning
 * and Critical, alert configuration, and search filters. Every value is a nullable string except
 * the sort key.
 */
namespace Backend.Models.SystemDTO;

public class Alert
{
    public string? Id { get; set; }

    public string? UserName { get; set; }   


    public string? Level { get; set; }

    public string? EntityType { get; set; }

    public string? EntityKey { get; set; }

    public string? Description { get; set; }

    public string? CreatedDate { get; set; }

    public string? ReadType { get; set; }
}

public class AlertSummary
{
    public string? ProjectName { get; set; }

    public string? UserName { get; set; }

    public string? EntityType { get; set; }

    public string? Normal { get; set; }

    public string? Warning { get; set; }

    public string? Critical { get; set; }

    public string? Total { get; set; }
}

public class AlertSetting
{

    /// <summary>
    /// AlertEnabled, AlertDuration, AlertWarning and AlertCritical are strings, so callers must
    /// parse them. An unset one is null rather than a default.
    /// </summary>
    public string? AlertType { get; set; }

    public string? AlertName { get; set; }

    public string? AlertEnabled { get; set; }

    public string? AlertDuration { get; set; }

    public string? AlertWarning { get; set; }

    public string? AlertCritical { get; set; }

    public string? AlertHostList { get; set; }

    public string? AlertMessage1 { get; set; }

    public string? AlertMessage2 { get; set; }

    public string? AlertMessage3 { get; set; }

}

public class AlertSearchCriteria
{
    public string? Type { get; set; }

    public string? Level { get; set; }

    /// <summary>
    /// OrderBy is the only non-nullable member here. A new criteria object sorts by the literal
    /// "ALERT_ID" until a caller replaces it.
    /// </summary>
    public string OrderBy { get; set; } = "ALERT_ID";
}
