namespace Backend.Helpers.Wrappers
{
    /// <summary>
    /// Response body carrying data or a message.
    /// </summary>
    public class Response<T>
    {
        public Response()
        {
        }

        public Response(string message)
        {
            Message = message;
        }

        public T Data { get; set; }
        public string Message { get; set; }
    }
}
