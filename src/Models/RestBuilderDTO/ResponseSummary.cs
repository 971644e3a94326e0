/*
 * Summarizes one executed API call. Result is the only boolean, while status code and elapsed time
 * stay strings, so numeric use needs parsing.
 */
namespace Backend.Models.RestBuilderDTO
{
    public class ResponseSummary
    {
        public string Seq { get; set; }
        public string ApiType { get; set; }
        public string Id { get; set; }
        public string Step { get; set; }
        public string Url { get; set; }
        public string StatusCode { get; set; }
        public bool Result { get; set; }
        public string ElapsedTime { get; set; }
    }
}
