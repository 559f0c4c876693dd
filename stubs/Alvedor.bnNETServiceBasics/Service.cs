// Stand-in for the service information and the updater of the service basics library.
using System;
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.Adapter;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using ALVEDOR.Logging;
using Quartz;

namespace Alvedor.bnNETServiceBasics.Service
{
    /// <summary>
    /// Schreibt die Zeile des Service in ServiceInfo: belegt mit Startzeit, frei mit Endzeit
    /// </summary>
    public class ServiceInfoWriteService
    {
        private readonly IBasicServiceSettings _basicServiceSettings;
        private readonly IWindowsServiceSettings _windowsServiceSettings;

        public ServiceInfoWriteService(IBasicServiceSettings basicServiceSettings, IWindowsServiceSettings windowsServiceSettings)
        {
            _basicServiceSettings = basicServiceSettings;
            _windowsServiceSettings = windowsServiceSettings;
        }

        public Task WriteMyInformationBusyStartAsync() => WriteAsync(
            "INSERT INTO ServiceInfo (serviceName, busy, lastStart) VALUES ($name, 1, $time) ON CONFLICT (serviceName) DO UPDATE SET busy = 1, lastStart = $time");

        public Task WriteMyInformationBusyEndAsync() => WriteAsync(
            "UPDATE ServiceInfo SET busy = 0, lastEnd = $time WHERE serviceName = $name");

        private async Task WriteAsync(string sql)
        {
            using var connection = Database.Open(_basicServiceSettings);
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Parameters.AddWithValue("$name", _windowsServiceSettings.ServiceName);
            command.Parameters.AddWithValue("$time", DateTime.Now);
            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Stand-in: the updater needs the maker's update server, which can't be had; no update job is scheduled.
    /// </summary>
    public class UpdateServiceControl
    {
        private readonly ILogger _logger;

        public UpdateServiceControl(ILogger logger)
        {
            _logger = logger;
        }

        public Task ScheduleAsync(IScheduler scheduler, string jobGroup)
        {
            _logger.LogInfo($"Kein Updater fuer '{jobGroup}': der Update-Server ist hier nicht erreichbar.");
            return Task.CompletedTask;
        }
    }
}
