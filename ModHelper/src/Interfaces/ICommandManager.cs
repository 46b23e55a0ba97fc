/*
 * Looks up command data by key, lists commands, and loads from a string or a file.
 */
namespace ModHelper.Interfaces
{
    public interface ICommandManager
    {
        string GetCommandData(string eventKey, bool isLogError = false);
        string[] GetCommands();
        void InitFromString(string data);
        void InitFromFile(string path);
    }
}
