// Stand-in for the NuGet package Microsoft.AspNetCore.ConcurrencyLimiter, which is gone from .NET 10 and not served here.
// AddQueuePolicy / UseConcurrencyLimiter hand on to the framework's own rate limiting
// (Microsoft.AspNetCore.RateLimiting): one global concurrency limiter, rejected requests get 503.
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.ConcurrencyLimiter
{
    /// <summary>How many requests run at once and how many more may wait in the queue.</summary>
    public class QueuePolicyOptions
    {
        public int MaxConcurrentRequests { get; set; }

        public int RequestQueueLimit { get; set; }
    }

    public static class ConcurrencyLimiterExtensions
    {
        /// <summary>
        /// Registers a global concurrency limiter: PermitLimit = MaxConcurrentRequests,
        /// QueueLimit = RequestQueueLimit (oldest first), rejection status 503.
        /// </summary>
        public static IServiceCollection AddQueuePolicy(this IServiceCollection services, Action<QueuePolicyOptions> configure)
        {
            var policy = new QueuePolicyOptions();
            configure(policy);

            return services.AddRateLimiter(options =>
            {
                options.RejectionStatusCode = StatusCodes.Status503ServiceUnavailable;
                options.GlobalLimiter = PartitionedRateLimiter.Create<HttpContext, string>(_ =>
                    RateLimitPartition.GetConcurrencyLimiter("global", _ => new ConcurrencyLimiterOptions
                    {
                        PermitLimit = policy.MaxConcurrentRequests,
                        QueueLimit = policy.RequestQueueLimit,
                        QueueProcessingOrder = QueueProcessingOrder.OldestFirst
                    }));
            });
        }

        /// <summary>Adds the rate-limiting middleware that applies the limiter registered by AddQueuePolicy.</summary>
        public static IApplicationBuilder UseConcurrencyLimiter(this IApplicationBuilder app) => app.UseRateLimiter();
    }
}
