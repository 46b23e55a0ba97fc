/*
 * Read-only pair of a string key and a typed value.
 */
namespace ModHelper.Interfaces
{
    public interface IDictionaryItem<T>
    {
        string Key { get; }
        T Value { get; }
    }
}
