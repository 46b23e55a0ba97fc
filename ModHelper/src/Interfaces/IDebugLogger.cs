/*
 * Logger extended with separate info, warning and error debug entry points.
 */
namespace ModHelper.Interfaces
{
    public interface IDebugLogger : ILogger
    {
        void LogDebugInfo(object obj);
        void LogDebugWarning(object obj);
        void LogDebugError(object obj);
    }
}
