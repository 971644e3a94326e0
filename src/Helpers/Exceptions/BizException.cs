/*
 * Exception for business-rule failures; the params overload formats the message with string.Format
 * under the current culture, so ("Item {0} missing", 5) gives "Item 5 missing".
 */
using System.Globalization;

namespace Backend.Helpers.Exceptions
{
    /// <summary>
    /// 業務檔的錯誤。
    /// </summary>
    public class BizException : Exception
    {
        public BizException()
            : base()
        {
        }

        public BizException(string message)
            : base(message)
        {
        }

        public BizException(string message, params object[] args)
            : base(string.Format(CultureInfo.CurrentCulture, message, args))
        {
        }
    }
}
