// Stand-in for the logging of the service basics library (ALVEDOR.Logging), written on NLog.
using System;
using NLog;

namespace ALVEDOR.Logging
{
    /// <summary>
    /// Logger des Service; die Ausgabe bestimmt die NLog.config
    /// </summary>
    public interface ILogger
    {
        void LogTrace(string message);
        void LogDebug(string message);
        void LogInfo(string message);
        void LogError(Exception exception, string message);
        LogFactory GetLogFactory();
    }

    internal class NLogLogger : ILogger
    {
        private readonly Logger _logger;

        public NLogLogger(Logger logger)
        {
            _logger = logger;
        }

        public void LogTrace(string message) => _logger.Trace(message);
        public void LogDebug(string message) => _logger.Debug(message);
        public void LogInfo(string message) => _logger.Info(message);
        public void LogError(Exception exception, string message) => _logger.Error(exception, message);
        public LogFactory GetLogFactory() => _logger.Factory;
    }
}
