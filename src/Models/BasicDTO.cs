namespace Backend.Models
{
    /// <summary>
    /// Response body carrying a message.
    /// </summary>
    public class BasicDTO<T>
    {
        public BasicDTO(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
