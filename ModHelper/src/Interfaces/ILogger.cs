/*
 * Minimal logger: write one object, or clear the log.
 */
namespace ModHelper.Interfaces
{
    public interface ILogger
    {
        void Log(object obj);
        void LogClear();
    }
}
