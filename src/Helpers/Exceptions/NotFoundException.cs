  /*
   * Message-only exception; ExceptionMiddleware responds to it with status 400.
   */
  namespace Backend.Helpers.Exceptions
{
    /// <summary>
    /// 例外處理。
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message)
            : base(message)
        {
        }
    }
}
