// Stand-in for the Quartz job support of the service basics library.
using Alvedor.bnNETServiceBasics.Infrastructure.Contracts;
using Autofac;
using Quartz;
using Quartz.Spi;

namespace Alvedor.bnNETServiceBasics.Infrastructure.Contracts
{
    /// <summary>
    /// Quartz-Job, der in einem eigenen Autofac-Scope laeuft
    /// </summary>
    public interface IAlvedorJob : IJob
    {
        ILifetimeScope LifetimeScope { get; set; }
    }
}

namespace Alvedor.bnNETServiceBasics.Infrastructure
{
    /// <summary>
    /// Erzeugt jeden Job in einem neuen Scope und gibt den Scope frei, wenn Quartz den Job zurueckgibt
    /// </summary>
    internal class AlvedorJobFactory : IJobFactory
    {
        private readonly ILifetimeScope _container;

        public AlvedorJobFactory(ILifetimeScope container)
        {
            _container = container;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            var scope = _container.BeginLifetimeScope();
            var job = (IJob)scope.Resolve(bundle.JobDetail.JobType);
            if (job is IAlvedorJob alvedorJob)
                alvedorJob.LifetimeScope = scope;
            return job;
        }

        public void ReturnJob(IJob job) => (job as IAlvedorJob)?.LifetimeScope?.Dispose();
    }
}
