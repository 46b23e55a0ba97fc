/*
 * Contract for turning a message string into a processed result string.
 */
namespace ModHelper.Interfaces
{
    public interface ICommandNotify
    {
        string ProcessMsg(string msg);
    }
}
