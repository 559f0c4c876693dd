/*
 * Runs one download cycle each time the scheduler fires. It marks the service as busy, hands
 * control to DownloadService, which walks every mandant, and then marks the busy phase as ended.
 * Any exception is logged together with its inner exception and rethrown, so no busy-end entry is
 * written for a failed cycle.
 */
using System;
using System.Threading.Tasks;
using bnNETUglDownloadService.Services;
using Alvedor.bnNETServiceBasics.Infrastructure.Contracts;
using Alvedor.bnNETServiceBasics.Service;
using ALVEDOR.Logging;
using Quartz;

namespace bnNETUglDownloadService.Infrastructure
{
    /// <summary>
    /// behandelt den tatsaechlichen Downloadstart fuer alle Mandanten
    /// </summary>
    [DisallowConcurrentExecution]
    internal class DownloadJob : IAlvedorJob
    {
        private readonly ILogger _logger;
        private readonly DownloadService _downloadService;
        private readonly ServiceInfoWriteService _serviceInfoWriteService;

        public DownloadJob(ILogger logger, DownloadService downloadService, ServiceInfoWriteService serviceInfoWriteService)
        {
            _logger = logger;
            _downloadService = downloadService;
            _serviceInfoWriteService = serviceInfoWriteService;
        }

        /// <summary>
        /// Because of the DisallowConcurrentExecution attribute, Quartz does not run this job twice
        /// at once; a cycle longer than the interval makes the next firing wait instead of
        /// overlapping.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            _logger.LogTrace($"{nameof(DownloadJob)}.{nameof(Execute)}({context})");

            try
            {
                await _serviceInfoWriteService.WriteMyInformationBusyStartAsync().ConfigureAwait(false);
                _logger.LogDebug("Start Downloads");

                // This call is synchronous, and most per-mandant steps catch their own errors.
                // Only errors outside those try blocks reach the catch below, such as a failure
                // while loading the mandant list.
                _downloadService.HandleOldLogsAndStartDownloads();

                await _serviceInfoWriteService.WriteMyInformationBusyEndAsync().ConfigureAwait(false);

            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);

                if (e.InnerException != null)
                    _logger.LogError(e.InnerException, "Innerexception: " + e.InnerException.Message);

                throw;
            }
        }

        public Autofac.ILifetimeScope LifetimeScope { get; set; }
    }
}
