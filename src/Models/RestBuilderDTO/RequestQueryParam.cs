/*
 * One query parameter, whose key and value sit in HeaderKey and HeaderValue as in RequestHeader.
 */
namespace Backend.Models.RestBuilderDTO
{
    public class RequestQueryParam
    {
        public string HeaderKey { get; set; }
        public string HeaderValue { get; set; }
        public string Description { get; set; }
        public string Parameterized { get; set; }
    }
}
