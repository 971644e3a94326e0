/*
 * Quartz job listener that times each firing and logs its start, its duration and any exception it
 * threw. JobToBeExecuted starts a stopwatch stored under the firing's FireInstanceId.
 * JobWasExecuted then reads that stopwatch and removes it. For any one firing, the two callbacks
 * must therefore run in that order.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using NLog;
using System.Collections.Generic;

namespace Backend.Helpers.Quartz
{
    internal class TestManagerListener : IJobListener
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keyed by FireInstanceId, which differs per firing, so overlapping firings of one job
        /// each keep their own stopwatch. An entry lives only between the two callbacks.
        /// </summary>
        private readonly Dictionary<string, Stopwatch> _Stopwatches = new Dictionary<string, Stopwatch>();

        public TestManagerListener()
        {

        }

        /// <summary>
        /// This callback only logs and touches no stopwatch.
        /// </summary>
        Task IJobListener.JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken)
        {
            _logger.Debug("###############################################");
            _logger.Debug("JOB EXECUTION VETOED");
            _logger.Debug("###############################################");

            return Task.CompletedTask;
        }

        string IJobListener.Name => "JobListenerName";

        Task IJobListener.JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken)
        {
            _logger.Debug("###############################################");

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            _logger.Debug(string.Format("Job {0} in group {1} is about to be executed", context.JobDetail.Key.Name, context.JobDetail.Key.Group));
            // Dictionary.Add throws if a stopwatch is already stored under the same
            // FireInstanceId.
            _Stopwatches.Add(context.FireInstanceId, stopwatch);

            _logger.Debug("###############################################");

            return Task.CompletedTask;
        }

        Task IJobListener.JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken)
        {
            var jobName = context.JobDetail.Key.Name;

            _logger.Debug("###############################################");
            // The indexer throws KeyNotFoundException if no stopwatch was stored for this
            // FireInstanceId. Removing the entry afterwards keeps the dictionary from growing with
            // finished firings.
            var timeTaken = _Stopwatches[context.FireInstanceId].ElapsedMilliseconds;
            _Stopwatches.Remove(context.FireInstanceId);
            _logger.Debug(string.Format("Job {0} in group {1} was executed in {2}ms", context.JobDetail.Key.Name, context.JobDetail.Key.Group, timeTaken));
            _logger.Debug("###############################################");

            if (jobException != null)
            {
                _logger.Debug("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                _logger.Debug("Exception thrown by: " + jobName);
                // GetBaseException walks to the innermost exception, so the log shows the job's
                // own error rather than the Quartz wrapper around it.
                _logger.Debug("Exception: " + jobException.GetBaseException().ToString());
                _logger.Debug("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }

            return Task.CompletedTask;
        }
    }
}
