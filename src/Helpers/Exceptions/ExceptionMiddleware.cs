/*
 * Converts exceptions from later pipeline components into an error response. ExceptionMiddleware
 * awaits the next delegate, logs whatever it throws and writes an ErrorDetails body, with status
 * 400 for the four custom exception types and 500 for any other. The extension class registers
 * either this middleware or the built-in UseExceptionHandler path, which logs through NLog and
 * replies 500 with a fixed message.
 */
using Backend.Models;

namespace Backend.Helpers.Exceptions
{
    /// <summary>
    /// 用來顯示錯誤訊息給使用者。
    /// </summary>
    public class ExceptionMiddleware
    {
        #region Constructor

        /// <summary>
        /// Next component in the pipeline; exceptions it throws, whether synchronously or after
        /// awaiting, land in the catches below.
        /// </summary>
        private readonly RequestDelegate _next;
        private readonly ILogger<ExceptionMiddleware> _logger;

        public ExceptionMiddleware(RequestDelegate next, ILogger<ExceptionMiddleware> logger)
        {
            _logger = logger;
            _next = next;
        }

        #endregion Constructor

        public async Task InvokeAsync(HttpContext httpContext)
        {
            try
            {
                await _next(httpContext);
            }
            catch (BadRequestException ex)
            {
                // Since ?? binds looser than +, an inner exception's message is logged alone;
                // without one, the message and stack trace are logged together.
                _logger.LogError($"BadRequest Exception: {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                await HandleExceptionAsync(httpContext, ex);
            }
            catch (NotFoundException ex)
            {
                _logger.LogError($"NotFound Exception: {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                await HandleExceptionAsync(httpContext, ex);
            }
            catch (UnAuthorizationException ex)
            {
                _logger.LogError($"UnAuthorization Exception: {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                await HandleExceptionAsync(httpContext, ex);
            }
            catch (BizException ex)
            {
                _logger.LogError($"Biz Exception: {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                await HandleExceptionAsync(httpContext, ex);
            }
            catch (Exception ex)
            {
                // This general catch must stay last, because C# rejects a catch placed after one
                // that already handles a base type.
                _logger.LogError($"Internal Server Error: {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                await HandleExceptionAsync(httpContext, ex);
            }
        }

        private async Task HandleExceptionAsync(HttpContext context, Exception exception)
        {
            context.Response.ContentType = "application/json;charset=UTF-8";
            // All four custom types, including NotFoundException and UnAuthorizationException, map
            // to 400; any other exception type gives 500.
            context.Response.StatusCode = exception switch
            {
                BadRequestException _ => StatusCodes.Status400BadRequest
                ,
                NotFoundException _ => StatusCodes.Status400BadRequest
                ,
                UnAuthorizationException _ => StatusCodes.Status400BadRequest
                ,
                BizException _ => StatusCodes.Status400BadRequest
                ,
                _ => StatusCodes.Status500InternalServerError
            };

            // Every arm yields the exception's own Message, so custom and unexpected errors
            // produce the same kind of body text.
            string message = exception switch
            {
                BadRequestException _ => exception.Message ?? ""
                ,
                NotFoundException _ => exception.Message ?? ""
                ,
                UnAuthorizationException _ => exception.Message ?? ""
                ,
                BizException _ => exception.Message ?? ""
                ,
                _ => exception.Message ?? ""
            };

            // StatusCode is read back from the response, so the body always matches the header
            // status set above.
            await context.Response.WriteAsync(new ErrorDetails()
            {
                StatusCode = context.Response.StatusCode,
                Message = message
            }.ToString());
        }
    }

    /// <summary>
    /// Exception Handler 的 Extension 函式
    /// </summary>
    public static class ExceptionMiddlewareExtensions
    {
        public static void ConfigureExceptionHandler(this IApplicationBuilder app, NLog.ILogger logger)
        {
            app.UseExceptionHandler(appError =>
            {
                appError.Run(async context =>
                {
                    // Status is set before the feature check, so when no IExceptionHandlerFeature
                    // is present the client still gets 500, but with an empty body.
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                    context.Response.ContentType = "application/json";
                    var contextFeature = context.Features.Get<Microsoft.AspNetCore.Diagnostics.IExceptionHandlerFeature>();
                    if (contextFeature != null)
                    {
                        // The full exception goes to the NLog logger passed in; the client sees
                        // only the fixed text below.
                        logger.Error($"Something went wrong: {contextFeature.Error}");
                        await context.Response.WriteAsync(new ErrorDetails()
                        {
                            StatusCode = context.Response.StatusCode,
                            Message = "Internal Server Error."
                        }.ToString());
                    }
                });
            });
        }

        public static void ConfigureCustomExceptionMiddleware(
            this IApplicationBuilder app)
        {
            // The pipeline supplies the RequestDelegate and dependency injection supplies the
            // ILogger when ExceptionMiddleware is constructed.
            app.UseMiddleware<ExceptionMiddleware>();
        }
    }
}
