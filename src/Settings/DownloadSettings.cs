using System;
using System.Configuration;
using System.Linq;
using ALVEDOR.Logging;

namespace bnNETUglDownloadService.Settings
{
    /// <summary>
    /// das alles fuer die appSettings des Service
    /// </summary>
    internal class DownloadSettings
    {
        private readonly ILogger _logger;

        /// <summary>
        /// All values are read in the constructor; later changes to the config file take effect
        /// only after a restart.
        /// </summary>
        public DownloadSettings(ILogger logger)
        {
            _logger = logger;
            Initialize();
        }

        /// <summary>
        /// Interval, in dem der Download stattfindet
        /// </summary>
        public int CyclicDownloadIntervalInMinutes { get; private set; }

        /// <summary>
        /// Anzahl Tage, in denen die Einträge in der DbLog aufgehoben werden sollen
        /// </summary>
        public int DbLogMaxDays { get; private set; }

        /// <summary>
        /// Mandanten die von der Aufgabe ausgeschlossen werden sollen, im angegebenen Format
        /// </summary>
        public string[] ExcludeMandantsFromDownload { get; private set; }

        private void Initialize()
        {
            _logger.LogTrace($"DownloadSettings.Initialize()");
            HandleDownloadInterval();
            HandleOldLogRemoval();
            HandleExcludeMandants();
        }

        private void HandleOldLogRemoval()
        {
            try
            {
                // The property is still 0 on first read, so the config value is always loaded
                // here; a missing key gives 0 through Convert.ToInt32(null), not the fallback.
                if (!(DbLogMaxDays > 0))
                    DbLogMaxDays = Convert.ToInt32(ConfigurationManager.AppSettings["DbLogMaxDays"]);
            }
            catch (Exception e)
            {
                // Fallback of 30 days applies only when the value cannot be converted, e.g. "abc".
                DbLogMaxDays = 30;
                _logger.LogError(e, e.ToString());
            }

            _logger.LogInfo($"Logs in der DB, aelter als {DbLogMaxDays} Tage werden geloescht.");
        }

        private void HandleDownloadInterval()
        {
            try
            {
                if (!(CyclicDownloadIntervalInMinutes > 0))
                    CyclicDownloadIntervalInMinutes = Convert.ToInt32(ConfigurationManager.AppSettings["CyclicDownloadIntervalInMinutes"]);
            }
            catch (Exception e)
            {
                // A value of 0 or a negative number passes through unchanged and reaches the
                // Quartz trigger as the interval.
                CyclicDownloadIntervalInMinutes = 30;
                _logger.LogError(e, e.ToString());
            }

            _logger.LogInfo($"Download Interval {CyclicDownloadIntervalInMinutes} Minuten");
        }
        
        private void HandleExcludeMandants()
        {
            try
            {
                var getExcludeMandantsFromDownload = ConfigurationManager.AppSettings["ExcludeMandantsFromDownload"];

                // "A;;B;" becomes ["A","B"]; a missing key leaves the array null, which means no
                // exclusions.
                ExcludeMandantsFromDownload = getExcludeMandantsFromDownload?.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                if (ExcludeMandantsFromDownload != null && ExcludeMandantsFromDownload.Any())
                    _logger.LogInfo("Fuer Mandanten '" + String.Join("' & '", ExcludeMandantsFromDownload) + "' findet kein Download statt.");
            }
            catch (Exception e)
            {
                ExcludeMandantsFromDownload = null;
                _logger.LogError(e, e.ToString());
            }

            // Reached with an empty array only when the setting exists but holds nothing but
            // separators.
            if(ExcludeMandantsFromDownload != null && !ExcludeMandantsFromDownload.Any())
                _logger.LogInfo($"Keine Mandanten zum ausschliessen konfiguriert.");
        }

    }
}
