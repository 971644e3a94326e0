/*
 * Describes a project's server list; each Server carries status, names, Oid and an active flag,
 * and every property starts with a non-null default.
 */
using System.Text.Json.Serialization;

namespace Backend.Models.SystemDTO;

public class ServerList
{
    public int Pcode { get; set; }
    public string Pname { get; set; }
    public int Timezone { get; set; }
    public string RegionName { get; set; }

    public List<Server> Values { get; set; } = new List<Server>();
    public string Language { get; set; }
}

public class Server
{
    /// <summary>
    /// OsStatus and Osname map to the dotted JSON keys os.status and os.name; the other properties
    /// keep their own names.
    /// </summary>
    [JsonPropertyName("os.status")]
    public string OsStatus { get; set; } = string.Empty;

    public string Oname { get; set; } = string.Empty;

    [JsonPropertyName("os.name")]
    public string Osname { get; set; } = string.Empty;

    public int Oid { get; set; } = 0;

    public bool IsActive { get; set; } = false;
}
