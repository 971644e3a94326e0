namespace Backend.Helpers.Wrappers
{
    /// <summary>
    /// Response body carrying a message.
    /// </summary>
    public class ResponseContext<T>
    {
        public ResponseContext(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
