/*
 * Creates a fresh IJsonUtil, passing whether a .mod_debug file exists in the current working
 * directory.
 */
using System.IO;

namespace ModHelper
{
    public class UtilityJson
    {
        public static Interfaces.IJsonUtil Generate(Interfaces.ILogger logger = null)
        {
            return new HelperJson(logger, File.Exists(".mod_debug"));
        }
    }
}
