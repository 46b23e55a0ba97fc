/*
 * Holds translations that the IJsonUtil from UtilityJson.Generate parses into a key-to-Text
 * dictionary, loaded by InitFromFile or InitFromString after construction. Either loader copies
 * the parsed dictionary into a case-insensitive one. CheckLoadedDict then logs the count and,
 * depending on the two public flags, every entry. A failed load sets transDict to null, and
 * GetTrans returns errorString for every key until a later load succeeds.
 */
using System;
using System.Collections.Generic;

namespace ModHelper
{
    public class HelperLanguagesFormatted : Interfaces.ITranslation
    {
        protected Dictionary<string, Text> transDict; 
        protected readonly Interfaces.ILogger logger;
        protected readonly string errorString = "trans_error";

        /// <summary>
        /// Matters only when per-item logging is on: true logs just key and en for each entry,
        /// instead of both languages.
        /// </summary>
        public bool isLogOnlyEnItems = false;
        /// <summary>
        /// Defaults to true, so entries are logged one by one only if a caller clears this before
        /// loading.
        /// </summary>
        public bool isSuppressLogItems = true;

        public HelperLanguagesFormatted(Interfaces.ILogger logger)
        {
            this.logger = logger;
        }

        public virtual void InitFromFile(string path)
        {
            try
            {
                Dictionary<string, Text> tempDict = 
                    UtilityJson.Generate(logger).FromFile<Dictionary<string, Text>>(path);
                // Copying with OrdinalIgnoreCase makes lookups case-insensitive. Parsed keys that
                // differ only in case, or a null parse result, make this constructor throw, and
                // the catch then nulls transDict.
                transDict = new Dictionary<string, Text>(tempDict, StringComparer.OrdinalIgnoreCase);
                CheckLoadedDict();
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(HelperLanguagesFormatted)} {nameof(InitFromFile)} load error: {e}");
                transDict = null;
            }
        }

        public virtual void InitFromString(string data)
        {
            try
            {
                Dictionary<string, Text> tempDict =
                    UtilityJson.Generate(logger).FromString<Dictionary<string, Text>>(data);
                transDict = new Dictionary<string, Text>(tempDict, StringComparer.OrdinalIgnoreCase);
                CheckLoadedDict();
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(HelperLanguagesFormatted)} {nameof(InitFromString)} load error: {e}");
                transDict = null;
            }
        }
        protected virtual void CheckLoadedDict()
        {
            if (transDict == null)
            {
                logger?.Log($"{nameof(HelperLanguagesFormatted)}: transDict null");
                return;
            }
            logger?.Log($"{nameof(HelperLanguagesFormatted)}: found translates {transDict.Count}");
            if (!isSuppressLogItems && logger != null)
            {
                foreach (var item in transDict)
                {
                    if(isLogOnlyEnItems)
                        logger.Log($"key={item.Key}, en={item.Value.en}");
                    else
                        logger.Log($"key={item.Key}, ru={item.Value.ru}, en={item.Value.en}");
                }
            }
        }

        public virtual string GetTrans(string key, Languages lang)
        {
            return GetTrans(key, lang.ToString());
        }

        public virtual string GetTrans(string key, string lang)
        {
            // Checked before the try so the not-loaded case logs its own short message rather than
            // an exception trace.
            if (transDict == null)
            {
                logger?.Log($"{nameof(HelperLanguagesFormatted)} {nameof(transDict)} is null");
                return errorString;
            }
            try
            {
                key = key.Trim();
                lang = lang.Trim();
                return transDict[key].GetTrans(lang);
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(HelperLanguagesFormatted)} key {key} lang {lang}, error: {e}");
                return errorString;
            }
        }
    }
}
