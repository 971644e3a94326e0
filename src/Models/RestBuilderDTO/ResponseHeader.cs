/*
 * One response header key/value pair, tagged with the step, URL and Seq of the call that returned
 * it.
 */
namespace Backend.Models.RestBuilderDTO
{
    public class ResponseHeader
    {
        public string Step { get; set; }
        public string Url { get; set; }
        public string Seq { get; set; }
        public string HeaderKey { get; set; }
        public string HeaderValue { get; set; }
    }
}
