  /*
   * Message-only exception; ExceptionMiddleware logs it and responds with status 400 and its
   * message.
   */
  namespace Backend.Helpers.Exceptions
{
    /// <summary>
    /// 例外處理。
    /// </summary>
    public class UnAuthorizationException : Exception
    {
        public UnAuthorizationException(string message)
            : base(message)
        {
        }
    }
}
