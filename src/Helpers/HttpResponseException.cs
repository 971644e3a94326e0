/*
 * Lets action code end a request with a chosen status code and body by throwing
 * HttpResponseException; HttpResponseExceptionFilter catches it after the action, turns it into an
 * ObjectResult with that status and value, and marks the exception handled.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;
namespace Backend.Helpers;


public class HttpResponseException : Exception
{
    public HttpResponseException(int statusCode, object? value = null)
    {
        StatusCode = statusCode;
        Value = value;
    }

    public int StatusCode { get; }

    public object? Value { get; }
}

public class HttpResponseExceptionFilter : IActionFilter, IOrderedFilter
{
    /// <summary>
    /// A high Order nests this filter innermost, so its OnActionExecuted sees the action's
    /// exception before filters with a lower Order.
    /// </summary>
    public int Order => int.MaxValue - 10;

    public void OnActionExecuting(ActionExecutingContext context) { }

    public void OnActionExecuted(ActionExecutedContext context)
    {
        if (context.Exception is HttpResponseException httpResponseValueException)
        {
            context.Result = new ObjectResult(httpResponseValueException.Value)
            {
                StatusCode = httpResponseValueException.StatusCode,
            };

            context.ExceptionHandled = true;
        }
    }
}
