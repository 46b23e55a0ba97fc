/*
 * Deserializes a reference-type object from a file path or a string.
 */
namespace ModHelper.Interfaces
{
    public interface IJsonUtil
    {
        T FromFile<T>(string path) where T : class;
        T FromString<T>(string s) where T : class;
    }
}
