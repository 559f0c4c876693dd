/*
 * Runs the download work for each mandant the database adapter returns, or once with an empty
 * mandant when none is returned. For every mandant not excluded by configuration, it initializes
 * the connector wrapper, removes old logs, reads the accounts and runs the downloads. Each step is
 * guarded, so one mandant's failure does not stop the others. The basis wrapper's login info is
 * reset after each processed mandant, both when initialization fails and after the later steps
 * run.
 */
using System;
using System.Linq;
using Alvedor.bnNETServiceBasics.Adapter;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper;
using bnNETUglDownloadService.CoreWrapper;
using ALVEDOR.Logging;
using bnNETUglDownloadService.Settings;

namespace bnNETUglDownloadService.Services
{
    /// <summary>
    /// Prueft die Einstellungsdaten in der Datenbank und ruft je nach bedienung einen oder alle Mandanten auf
    /// </summary>
    internal class DownloadService
    {
        private readonly ILogger _logger;
        private readonly DownloadSettings _downloadSettings;
        private readonly MandantsDatabaseAdapter _mandantsDatabaseAdapter;
        private readonly IBasicServiceSettings _basicServiceSettings;
        private readonly BasisWrapper _basisWrapper;
        private readonly UglFtpConnectWrapper _uglFtpConnectWrapper;

        public DownloadService(ILogger logger, DownloadSettings downloadSettings, MandantsDatabaseAdapter mandantsDatabaseAdapter, IBasicServiceSettings basicServiceSettings, BasisWrapper basisWrapper, UglFtpConnectWrapper uglFtpConnectWrapper)
        {
            _logger = logger;
            _downloadSettings = downloadSettings;
            _mandantsDatabaseAdapter = mandantsDatabaseAdapter;
            _basicServiceSettings = basicServiceSettings;
            _basisWrapper = basisWrapper;
            _uglFtpConnectWrapper = uglFtpConnectWrapper;
        }

        public void HandleOldLogsAndStartDownloads()
        {
            _logger.LogTrace("DownloadService.HandleOldLogsAndStartDownloads()");

            // Materialized once, so Any and Count do not enumerate the adapter's result again.
            var mandants = _mandantsDatabaseAdapter.LoadMandants().ToList();

            if (mandants.Any())
            {
                _logger.LogDebug($"{mandants.Count} Mandanten gefunden");

                foreach (var mandant in mandants)
                {
                    // firmenKuerzel is the value compared with the exclusion list and passed to
                    // Initialize.
                    HandleOldLogsAndStartDownloadsFor(mandant.firmenKuerzel);
                }
            }
            else
            {
                // With no mandants, one run is made with an empty string. It can never match an
                // exclusion, because empty entries are dropped when the exclusion list is read.
                HandleOldLogsAndStartDownloadsFor(String.Empty);
            }
        }

        private void HandleOldLogsAndStartDownloadsFor(string mandant)
        {
            _logger.LogTrace($"DownloadService.HandleOldLogsAndStartDownloadsFor(mandant: '{mandant}')");

            // The match is case-insensitive, using ToLower on both sides, and a null list excludes
            // nothing. Example: with the setting "ABC;def" and mandant "Abc", "abc" equals "abc",
            // so the mandant is skipped and its login info is not reset.
            if (_downloadSettings.ExcludeMandantsFromDownload?.FirstOrDefault(x => x.ToLower().Equals(mandant.ToLower())) != null)
            {
                _logger.LogInfo($"{mandant} per Konfig ausgeschlossen. Download wird nicht ausgefuehrt.");
            }
            else
            {
                _logger.LogDebug($"bnWin: {_basicServiceSettings.BnWinPath.Value}, Benutzer '{_basicServiceSettings.BnWinBenutzer.Value}', mandant: '{mandant}'");

                // Initialize must run before the other connector calls, as it binds the connector
                // to this mandant.
                // If it fails, this mandant is skipped and the next one is run.
                try
                {
                    _uglFtpConnectWrapper.Initialize(_basicServiceSettings.BnWinPath.Value, _basicServiceSettings.BnWinBenutzer.Value, _basicServiceSettings.BnWinEigeneGrunddaten, mandant);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Initialisierung fehlgeschlagen! bnWin: {_basicServiceSettings.BnWinPath.Value}, Benutzer '{_basicServiceSettings.BnWinBenutzer.Value}', mandant: '{mandant}'");
                    _basisWrapper.ResetLoginInfo();
                    return;
                }

                try
                {
                    // A failure here is only logged; the account read and the downloads still run
                    // for this mandant.
                    _uglFtpConnectWrapper.RemoveOldLogs(_downloadSettings.DbLogMaxDays);
                    _logger.LogInfo($"Alte Logs @ mandant: '{mandant}' behandelt");
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Loeschen alter Logs fehlgeschlagen! bnWin: {_basicServiceSettings.BnWinPath.Value}, Benutzer '{_basicServiceSettings.BnWinBenutzer.Value}', mandant: '{mandant}'");
                }

                try
                {
                    // Accounts are read before downloads in one try block, so if reading them
                    // throws, ExecuteDownloads is skipped for this mandant.
                    _uglFtpConnectWrapper.GetuglAccounts();
                    _logger.LogInfo($"Ugl Accounts @ mandant: '{mandant}' gelesen");


                    _uglFtpConnectWrapper.ExecuteDownloads();
                    _logger.LogInfo($"Downloads @ mandant: '{mandant}' Abgeschlossen");
                }
                catch (Exception e)
                {

                    _logger.LogError(e, $"Downloads fehlgeschlagen! bnWin: {_basicServiceSettings.BnWinPath.Value}, Benutzer '{_basicServiceSettings.BnWinBenutzer.Value}', mandant: '{mandant}'");
                }

                // Runs whether the last two steps succeeded or failed.
                _basisWrapper.ResetLoginInfo();
            }
        }
    }
}
