/*
 * Object model of an HTTP capture in the HAR (HTTP Archive) layout: HttpRoot holds a Log, and each
 * of its entries pairs a Request with a Response plus Timings, cache and start time. Lower-case
 * property names match the format's JSON keys, so a serializer that keeps declared names maps the
 * document without renaming. Request-side collections are created empty, while the Response lists
 * and content start null.
 */
namespace Backend.Models.SystemDTO;

/// <summary>
/// Cache has no members, so it serializes as an empty object, and no cache fields from input are
/// kept.
/// </summary>
public class Cache
{
}

public class Content
{
    public int compression { get; set; }
    public string? text { get; set; }
    public int size { get; set; }
    public string? mimeType { get; set; }
}

public class Cookie
{
    public string? name { get; set; }
    public string? value { get; set; }
    public bool secure { get; set; }
}

public class Creator
{
    public string? name { get; set; }
    public string? comment { get; set; }
    public string? version { get; set; }
}

public class Entry
{
    public int time { get; set; }
    public Request request { get; set; } = new Request();
    public Timings timings { get; set; } = new Timings();
    public Response response { get; set; } = new Response();
    public string? serverIPAddress { get; set; }
    public string? connection { get; set; }
    /// <summary>
    /// startedDateTime starts as default(DateTime), the minimum value, so an entry without a parsed
    /// start time sorts before all real ones.
    /// </summary>
    public DateTime startedDateTime { get; set; } = new DateTime();
    public Cache cache { get; set; } = new Cache();
}

public class Header
{
    public string? type { get; set; }
    public string? name { get; set; }
    public string? value { get; set; }
}

public class Log
{
    /// <summary>
    /// comment and version are non-nullable without initializers, so a new Log holds null in both
    /// until assigned.
    /// </summary>
    public string comment { get; set; }
    public List<object> pages { get; set; } = new List<object>();
    public List<Entry>? entries { get; set; } = new List<Entry>();
    public Creator creator { get; set; } = new Creator();
    public string version { get; set; }
}

public class PostData
{
    public string? text { get; set; }
    public string? mimeType { get; set; }
}

public class QueryString
{
    public string? name { get; set; }
    public string? value { get; set; }
    /// <summary>
    /// A new QueryString has comment set to the literal "string" and parameter set to "N", so
    /// neither starts null.
    /// </summary>
    public string? comment { get; set; } = "string";
    public string? parameter { get; set; } = "N";
}

public class Request
{
    public int headersSize { get; set; }
    public int bodySize { get; set; }
    public string? url { get; set; }
    public string? method { get; set; }
    public string? httpVersion { get; set; }
    public List<QueryString> queryString { get; set; } = new List<QueryString>();
    public List<Header> headers { get; set; } = new List<Header>();
    public List<Cookie> cookies { get; set; } = new List<Cookie>();
    public PostData postData { get; set; } = new PostData();
}

public class Response
{
    public int headersSize { get; set; }
    public int bodySize { get; set; }
    public string? statusText { get; set; }
    public string? redirectURL { get; set; }
    public int status { get; set; }
    public string? httpVersion { get; set; }
    public List<Cookie>? cookies { get; set; }
    public Content? content { get; set; }
    public List<Header>? headers { get; set; }
}

public class HttpRoot
{
    public Log log { get; set; } = new Log();
}

public class Timings
{
    public int blocked { get; set; }
    public int ssl { get; set; }
    public int receive { get; set; }
    public int wait { get; set; }
    public int dns { get; set; }
    public int send { get; set; }
    public int connect { get; set; }
}
