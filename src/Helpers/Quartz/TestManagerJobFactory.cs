/*
 * Quartz job factory that resolves each job from the dependency injection container by the job
 * detail's JobType, so job classes receive their services through constructors. GetRequiredService
 * throws if that type is not registered. ReturnJob disposes a job only if it implements
 * IDisposable.
 */
using System;
using Quartz;
using Quartz.Spi;
using NLog;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Helpers.Quartz
{
    public class TestManagerJobFactory : IJobFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public TestManagerJobFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            return _serviceProvider.GetRequiredService(bundle.JobDetail.JobType) as IJob;
        }

        public void ReturnJob(IJob job)
        {
            (job as IDisposable)?.Dispose();
        }
    }
}
