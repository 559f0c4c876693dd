/*
 * Holds the program name used as the Quartz group for scheduled jobs.
 */
namespace bnNETUglDownloadService
{
    static class TextKonstanten
    {
        public const string ProgramName = "AlvedorUglDownloadService";
    }
}
