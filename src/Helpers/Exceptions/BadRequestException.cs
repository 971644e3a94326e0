  /*
   * Exception that carries only a message; ExceptionMiddleware answers it with status 400.
   */
  namespace Backend.Helpers.Exceptions
{
    /// <summary>
    /// 例外處理。
    /// </summary>
    public class BadRequestException : Exception
    {
        public BadRequestException(string message)
            : base(message)
        {
        }
    }
}
