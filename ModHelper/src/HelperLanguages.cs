/*
 * Loads translations once, in the constructor, from a file under UtilitySettings.BaseFolder, and
 * answers key lookups in a chosen language. HelperDictManager.ParseDict turns the file text into
 * key/value strings, and each value is split into a ru and an en part to build a Text entry. Any
 * load failure leaves an empty case-insensitive dictionary, so later lookups return errorString
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ModHelper
{
    public class HelperLanguages : Interfaces.ITranslation
    {
        Dictionary<string, Text> transDict;
        readonly Interfaces.ILogger logger;
        readonly string errorString = "trans_error";

        public HelperLanguages(Interfaces.ILogger logger, string path = "langs.data")
        {
            this.logger = logger;
            try
            {
                path = Path.Combine(UtilitySettings.BaseFolder, path);
                Interfaces.IDictManager dm = new HelperDictManager(logger);
                string data;
                using(StreamReader sr = new StreamReader(path))
                    data = sr.ReadToEnd();
                var source = dm.ParseDict(data);
                transDict = GetTransDict(source);
                if (logger != null) logger.Log($"HelperLanguages: found translates {transDict.Count}");
            }
            catch (Exception e)
            {
                if (logger != null) logger.Log($"HelperLanguages load error: {e}");
                transDict = new Dictionary<string, Text>(StringComparer.OrdinalIgnoreCase);
            }
        }

        protected Dictionary<string, Text> GetTransDict(Dictionary<string, string> source)
        {
            Dictionary<string, Text> transDict = new Dictionary<string, Text>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in source)
            {
                // Each value must hold exactly one separator with text on both sides: "A%lang%B"
                // gives ru "A" and en "B". RemoveEmptyEntries makes "%lang%B" one part, so that
                // value is logged and skipped, as is one with two separators.
                var parts = item.Value.Split(new string[] { "%lang%" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts == null || parts.Length != 2)
                {
                    logger?.Log($"HelperLanguages parse item error: {item}");
                    continue;
                }
                string ru = parts[0];
                string en = parts[1];
                // Add throws if two source keys differ only in case, which sends the constructor
                // to its catch with an empty dictionary.
                transDict.Add(item.Key, new Text(ru, en));
            }
            return transDict;
        }
        public string GetTrans(string key, Languages lang)
        {
            return GetTrans(key, lang.ToString());
        }

        public string GetTrans(string key, string lang)
        {
            try
            {
                key = key.Trim();
                lang = lang.Trim();
                // A missing key, or a null key or lang, throws and becomes errorString.
                // Text.GetTrans maps any language name it doesn't read as Russian to en.
                return transDict[key].GetTrans(lang);
            }
            catch (Exception e)
            {
                logger?.Log($"HelperLanguages key {key} lang {lang}, error: {e}");
                return errorString;
            }
        }

        public virtual void InitFromFile(string path)
        {
        }

        public void InitFromString(string data)
        {
        }
    }
}
