/*
 * Exposes the connector in bnNETUglFtpConnect.Core.dll through four methods. Each method writes a
 * trace entry and then passes a method name and its arguments to one AlvedorClassWrapper built in
 * the constructor. Callers drive it per mandant: Initialize first, with the bnWin path, user,
 * own-master-data flag and mandant, then RemoveOldLogs, GetuglAccounts and ExecuteDownloads, as
 * DownloadService does.
 */
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;
using ALVEDOR.Logging;

namespace bnNETUglDownloadService.CoreWrapper
{
    /// <summary>
    /// zugriff auf bnNetUglFtpConnect.Core.UglDownloadServiceConnector
    /// </summary>
    internal class UglFtpConnectWrapper : AlvedorAssemblyWrapper
    {
        /// <summary>
        /// Created once per wrapper instance and reused for every call; it is bound to this
        /// assembly wrapper and to the connector's full type name.
        /// </summary>
        private readonly AlvedorClassWrapper _bnNetUglFtpConnectCore;

        public UglFtpConnectWrapper(ILogger logger, IBasicServiceSettings basicServiceSettings)
            : base(logger, basicServiceSettings, "bnNETUglFtpConnect.Core.dll")
        {
            _bnNetUglFtpConnectCore = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Schnittstellen.FTP.bnNETUglFtpConnect.Core.Connectors.UglDownloadServiceConnector");
        }

        /// <summary>
        /// Initialisiert den Connector fuer den angegebenen Mandanten
        /// </summary>
        public void Initialize(string bnWinPath, string bnWinBenutzer, bool bnWinEigeneGrunddaten, string mandant)
        {
            Logger.LogTrace($"{nameof(UglFtpConnectWrapper)}.{nameof(Initialize)}({bnWinPath},{bnWinBenutzer}, {bnWinEigeneGrunddaten}, {mandant})");

            // The method name passed is "Init", not this method's name, and the four arguments go
            // in this order, so the connector's method must accept them in the same order.
            _bnNetUglFtpConnectCore.CallVoidMethod( "Init", bnWinPath, bnWinBenutzer, bnWinEigeneGrunddaten, mandant);
        }

        /// <summary>
        /// Einlesen der Uglaccounts
        /// </summary>
        public void GetuglAccounts()
        {
            Logger.LogTrace($"{nameof(UglFtpConnectWrapper)}.{nameof(GetuglAccounts)}()");

            _bnNetUglFtpConnectCore.CallVoidMethod( "GetuglAccounts");
        }

        /// <summary>
        /// Downloads aus den konfigurierten FTP-Servern
        /// </summary>
        public void ExecuteDownloads()
        {
            Logger.LogTrace($"{nameof(UglFtpConnectWrapper)}.{nameof(ExecuteDownloads)}()");

            _bnNetUglFtpConnectCore.CallVoidMethod( "ExecuteDownloads");
        }

        /// <summary>
        /// days is passed unchanged; DownloadService supplies DownloadSettings.DbLogMaxDays, which
        /// is always above zero.
        /// </summary>
        public void RemoveOldLogs(int days)
        {
            Logger.LogTrace($"{nameof(UglFtpConnectWrapper)}.{nameof(RemoveOldLogs)}()");

            _bnNetUglFtpConnectCore.CallVoidMethod("RemoveOldLogs", days);
        }

    }
}
