/*
 * A read-only pair of a string key and a typed value.
 */
namespace ModHelperUnity.Interfaces
{
    public interface IDictionaryItemJson<T>
    {
        string Key { get; }
        T Value { get; }
    }
}
