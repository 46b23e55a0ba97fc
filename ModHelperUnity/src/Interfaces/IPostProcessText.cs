/*
 * Rewrites a text for a given language key and returns the result.
 */
namespace ModHelperUnity.Interfaces
{
    public interface IPostProcessText
    {
        string PostProcessText(string text, string langKey);
    }
}
