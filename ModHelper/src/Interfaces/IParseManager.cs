/*
 * Tries to parse strings into enum or bool values, with caller-supplied defaults.
 */
namespace ModHelper.Interfaces
{
    public interface IParseManager
    {
        bool TryParseEnum<TEnum>(string arg, out TEnum result, TEnum defaultValue = default(TEnum));
        bool TryParseBool(string arg, out bool result, bool defaultValue = false);
    }
}
