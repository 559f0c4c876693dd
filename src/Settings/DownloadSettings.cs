/*
 * Reads the service's appSettings once, in the constructor, in a fixed order: download interval,
 * days to keep database logs, then the excluded mandants. Each value has its own try block, so a
 * bad entry falls back only for that value and is logged. The class is registered as a single
 * instance, so configuration changes take effect only after a restart.
 */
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
            _logger.LogTrace("DownloadSettings.Initialize()");
            HandleDownloadInterval();
            HandleOldLogRemoval();
            HandleExcludeMandants();
        }

        /// <summary>
        /// Non-numeric or overflowing text makes Convert.ToInt32 throw, and the catch then sets 30
        /// as well. Examples: "14" gives 14, "0" or "-5" give 30, and "abc" gives 30 plus an error
        /// entry.
        /// </summary>
        private void HandleOldLogRemoval()
        {
            try
            {
                // A missing key gives 0 through Convert.ToInt32(null); 0 or less falls back to 30.
                DbLogMaxDays = Convert.ToInt32(ConfigurationManager.AppSettings["DbLogMaxDays"]);
                if (!(DbLogMaxDays > 0))
                    DbLogMaxDays = 30;
            }
            catch (Exception e)
            {
                DbLogMaxDays = 30;
                _logger.LogError(e, e.ToString());
            }

            _logger.LogInfo($"Logs in der DB, aelter als {DbLogMaxDays} Tage werden geloescht.");
        }

        private void HandleDownloadInterval()
        {
            try
            {
                // Same rules as DbLogMaxDays, so a missing key gives 0 and thus 30; the result
                // becomes the Quartz trigger's repeat interval.
                CyclicDownloadIntervalInMinutes = Convert.ToInt32(ConfigurationManager.AppSettings["CyclicDownloadIntervalInMinutes"]);
                if (!(CyclicDownloadIntervalInMinutes > 0))
                    CyclicDownloadIntervalInMinutes = 30;
            }
            catch (Exception e)
            {
                CyclicDownloadIntervalInMinutes = 30;
                _logger.LogError(e, e.ToString());
            }

            _logger.LogInfo($"Download Interval {CyclicDownloadIntervalInMinutes} Minuten");
        }
        
        private void HandleExcludeMandants()
        {
            try
            {
                // A missing key leaves null, which excludes nothing. "A;;B" gives A and B because
                // empty entries are removed, and ";" gives an empty array.
                ExcludeMandantsFromDownload = ConfigurationManager.AppSettings["ExcludeMandantsFromDownload"]?.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                if (ExcludeMandantsFromDownload != null && ExcludeMandantsFromDownload.Any())
                    _logger.LogInfo("Fuer Mandanten '" + String.Join("' & '", ExcludeMandantsFromDownload) + "' findet kein Download statt.");
            }
            catch (Exception e)
            {
                ExcludeMandantsFromDownload = null;
                _logger.LogError(e, e.ToString());
            }

            // Logged only when the key is present but holds no names; a missing key logs nothing.
            if(ExcludeMandantsFromDownload != null && !ExcludeMandantsFromDownload.Any())
                _logger.LogInfo("Keine Mandanten zum ausschliessen konfiguriert.");
        }

    }
}
