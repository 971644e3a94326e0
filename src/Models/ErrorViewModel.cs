/*
 * Carries a request id for the error view; ShowRequestId is false for null or "".
 */
namespace Backend.Models
{
    public class ErrorViewModel
    {
        public string? RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
