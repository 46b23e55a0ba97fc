using System.IO;
using Newtonsoft.Json;

namespace ModHelper
{
    /// <summary>
    /// JSON by Newtonsoft.Json. Errors (missing file, bad JSON) are thrown to the caller; in debug
    /// mode each parsed text is logged.
    /// </summary>
    public class HelperJson : Interfaces.IJsonUtil
    {
        protected readonly Interfaces.ILogger logger;
        protected readonly bool isDebug;

        public HelperJson(Interfaces.ILogger logger, bool isDebug = false)
        {
            this.logger = logger;
            this.isDebug = isDebug;
        }

        public T FromFile<T>(string path) where T : class
        {
            return FromString<T>(File.ReadAllText(path));
        }

        public T FromString<T>(string s) where T : class
        {
            if (isDebug) logger?.Log($"HelperJson: parse {typeof(T).Name} from {s}");
            return JsonConvert.DeserializeObject<T>(s);
        }
    }
}
