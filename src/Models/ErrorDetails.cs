using System.Text.Json;

namespace Backend.Models
{
    /// <summary>
    /// Error body written by ExceptionMiddleware; ToString gives its JSON text.
    /// </summary>
    public class ErrorDetails
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
