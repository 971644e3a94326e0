using Microsoft.AspNetCore.Authentication;
using NLog;

namespace Backend.Helpers
{
    /// <summary>
    /// Puts the request's user (when authenticated) and project ("projectName" from the query or
    /// the route) into the logging scope for the rest of the request.
    /// </summary>
    public class UserContextLoggingMiddleware
    {
        private readonly RequestDelegate _next;

        public UserContextLoggingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // The middleware runs before UseAuthentication, so it reads the bearer token itself.
            AuthenticateResult auth = await context.AuthenticateAsync();
            string userName = auth.Succeeded ? auth.Principal?.Identity?.Name ?? string.Empty : string.Empty;
            string projectName = context.Request.Query["projectName"].ToString();
            if (string.IsNullOrEmpty(projectName))
            {
                projectName = context.GetRouteValue("projectName")?.ToString() ?? string.Empty;
            }

            using (ScopeContext.PushProperty("userName", userName))
            using (ScopeContext.PushProperty("projectName", projectName))
            {
                await _next(context);
            }
        }
    }
}
