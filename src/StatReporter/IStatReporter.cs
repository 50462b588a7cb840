/*
 * Reports installer steps to the tracking server.
 */
namespace Installer.Core.StatReporter
{
    public interface IStatReporter
    {
        void ReportStat(string substepName);
        void OnceReportStat(string substepName);
        void Flush();
    }
}
