/*
 * Groups a project's CPU usage data: project fields, a Values string and a CpuValue list that
 * starts empty rather than null.
 */
using System.Text.Json.Serialization;
using Backend.Helpers.Integration;

namespace Backend.Models.SystemDTO;

public class ServerCpuUsageList
{
    public int Pcode { get; set; }

    public string Pname { get; set; }

    public int Timezone { get; set; }

    public string RegionName { get; set; }

    /// <summary>
    /// System.Text.Json reads and writes Values through ValuesToStringConverter, so its JSON form
    /// is defined by that converter.
    /// </summary>
    [JsonConverter(typeof(ValuesToStringConverter))]
    public string Values { get; set; }

    public string Language { get; set; }

    public List<CpuValue> CpuUsageList { get; set; } = new List<CpuValue>();
}
