/*
 * One request header, stored as a key/value pair plus a type string.
 */
namespace Backend.Models.RestBuilderDTO
{
    public class RequestHeader
    {
        public string Type { get; set; }
        public string HeaderKey { get; set; }
        public string HeaderValue { get; set; }
    }
}
