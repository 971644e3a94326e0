// Stand-in for the NuGet package CrystalQuartz.AspNetCore, which is not served here.
// Serves a small read-only HTML page at /quartz listing the scheduler's job groups, jobs and
// their triggers (next fire time, state), read from the IScheduler it is given.
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Quartz;
using Quartz.Impl.Matchers;

namespace CrystalQuartz.AspNetCore
{
    public static class CrystalQuartzExtensions
    {
        private const string Path = "/quartz";

        /// <summary>Maps /quartz; the scheduler is asked for on every request.</summary>
        public static IApplicationBuilder UseCrystalQuartz(this IApplicationBuilder app, Func<IScheduler> schedulerProvider)
        {
            return app.Map(Path, branch => branch.Run(async context =>
            {
                string html = await RenderAsync(schedulerProvider(), context.RequestAborted);
                context.Response.ContentType = "text/html; charset=utf-8";
                await context.Response.WriteAsync(html, context.RequestAborted);
            }));
        }

        private static string E(object? value) => WebUtility.HtmlEncode(value?.ToString() ?? string.Empty);

        private static async Task<string> RenderAsync(IScheduler? scheduler, CancellationToken ct)
        {
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Quartz scheduler</title></head><body>");
            if (scheduler == null)
            {
                sb.Append("<h1>Quartz scheduler</h1><p>No scheduler is available.</p></body></html>");
                return sb.ToString();
            }

            sb.Append("<h1>").Append(E(scheduler.SchedulerName)).Append("</h1><p>")
              .Append(scheduler.IsShutdown ? "Shut down" : scheduler.InStandbyMode ? "Standby" : scheduler.IsStarted ? "Started" : "Not started")
              .Append("</p>");

            foreach (string group in (await scheduler.GetJobGroupNames(ct)).OrderBy(g => g))
            {
                sb.Append("<h2>").Append(E(group)).Append("</h2>")
                  .Append("<table border=\"1\"><tr><th>Job</th><th>Trigger</th><th>Next fire time (UTC)</th><th>Previous fire time (UTC)</th><th>State</th></tr>");
                foreach (JobKey jobKey in (await scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(group), ct)).OrderBy(k => k.Name))
                {
                    var triggers = await scheduler.GetTriggersOfJob(jobKey, ct);
                    if (triggers.Count == 0)
                    {
                        sb.Append("<tr><td>").Append(E(jobKey.Name)).Append("</td><td colspan=\"4\">(no trigger)</td></tr>");
                        continue;
                    }
                    foreach (ITrigger trigger in triggers)
                    {
                        TriggerState state = await scheduler.GetTriggerState(trigger.Key, ct);
                        sb.Append("<tr><td>").Append(E(jobKey.Name))
                          .Append("</td><td>").Append(E(trigger.Key))
                          .Append("</td><td>").Append(E(trigger.GetNextFireTimeUtc()?.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss")))
                          .Append("</td><td>").Append(E(trigger.GetPreviousFireTimeUtc()?.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss")))
                          .Append("</td><td>").Append(E(state)).Append("</td></tr>");
                    }
                }
                sb.Append("</table>");
            }
            sb.Append("</body></html>");
            return sb.ToString();
        }
    }
}
