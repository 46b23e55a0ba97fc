/*
 * Looks up translated text by key and language, loaded from a string or a file.
 */
namespace ModHelper.Interfaces
{
    public interface ITranslation
    {
        string GetTrans(string key, Languages lang);
        string GetTrans(string key, string lang);
        void InitFromString(string data);
        void InitFromFile(string path);
    }
}
