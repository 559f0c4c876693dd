/*
 * Hosts the Quartz scheduler for the Windows service. Start creates a standard scheduler and plugs
 * in the injected job factory. It then schedules DownloadJob on a repeating trigger, lets
 * UpdateServiceControl add its own schedule to the same scheduler, and only after that starts the
 * scheduler. Start blocks on each asynchronous Quartz call, so it returns only once the scheduler
 * is running, and Stop shuts the scheduler down.
 */
using Alvedor.bnNETServiceBasics.Service;
using bnNETUglDownloadService.Settings;
using ALVEDOR.Logging;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Topshelf;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Infrastructure;

namespace bnNETUglDownloadService.Infrastructure
{
    /// <inheritdoc cref="Topshelf.ServiceControl" />
    internal class ServiceControl : Topshelf.ServiceControl
    {
        private readonly ILogger _logger;
        private readonly IJobFactory _jobFactory;
        private readonly IWindowsServiceSettings _windowsServiceSettings;
        private readonly DownloadSettings _downloadSettings;
        private readonly UpdateServiceControl _updateServiceControl;
        /// <summary>
        /// Set only in Start and used by Stop.
        /// </summary>
        private IScheduler _sched;

        public ServiceControl(ILogger logger, IJobFactory jobFactory, IWindowsServiceSettings windowsServiceSettings, DownloadSettings downloadSettings, UpdateServiceControl updateServiceControl)
        {
            _logger = logger;
            _jobFactory = jobFactory;
            _windowsServiceSettings = windowsServiceSettings;
            _downloadSettings = downloadSettings;
            _updateServiceControl = updateServiceControl;
        }

        public bool Start(HostControl hostControl)
        {
            _logger.LogTrace($"{nameof(ServiceControl)}.{nameof(Start)}({hostControl})");
            _logger.LogInfo($"{_windowsServiceSettings.ServiceName} wird gestartet...");

            ISchedulerFactory sf = new StdSchedulerFactory();
            _sched = sf.GetScheduler().Result;
            // Set before any job is scheduled, so every firing, including DownloadJob, is created
            // through this factory.
            _sched.JobFactory = _jobFactory;

            _logger.LogInfo("Erstelle Download-Job und Trigger");
            // define the job and ties it to our DownloadJob class
            var job = JobBuilder.Create<DownloadJob>()
                .WithIdentity("DownloadJob", TextKonstanten.ProgramName)
                .Build();
            
            // The first run comes 5 seconds after Start, then one every
            // CyclicDownloadIntervalInMinutes without end; with the fallback of 30, runs fall at
            // +5 s, +30 min 5 s, +60 min 5 s and so on.
            ITrigger trigger = TriggerBuilder.Create()
                .StartAt(System.DateTimeOffset.Now.AddSeconds(5))
                .WithSimpleSchedule(x => x
                    .WithIntervalInMinutes(_downloadSettings.CyclicDownloadIntervalInMinutes)
                    .RepeatForever())
                .Build();

            _sched.ScheduleJob(job, trigger).GetAwaiter().GetResult();

            // Uses the same group name as the download job and runs before Start below, so both
            // schedules exist when the scheduler begins firing.
            _updateServiceControl.ScheduleAsync(_sched, TextKonstanten.ProgramName).GetAwaiter().GetResult();

            _sched.Start().GetAwaiter().GetResult();
            return true;
        }

        public bool Stop(HostControl hostControl)
        {
            _logger.LogTrace($"{nameof(ServiceControl)}.{nameof(Stop)}({hostControl})");
            _logger.LogInfo($"{_windowsServiceSettings.ServiceName} wird beendet...");

            _sched.Shutdown();
            return true;
        }
    }
}
