/*
 * Pairs a Russian and an English string and picks one by language, mapping free-form language
 * names onto the two-value Languages enum.
 */
using System;

namespace ModHelper
{
    public enum Languages
    {
        ru,
        en,
    }
    public class Text
    {
        public Text(string ru, string en)
        {
            this.ru = ru;
            this.en = en;
        }
        public Text() { }
        public string ru;
        public string en;
        public string GetTrans(Languages lang)
        {
            return lang == Languages.en ? en : ru;
        }
        public string GetTrans(string lang)
        {
            return GetLangFromAppLang(lang) == Languages.en ? en : ru;
        }
        Languages GetLangFromAppLang(string lang)
        {
            // Names are trimmed and lower-cased, so " RU " selects ru. Null, or any unlisted name
            // such as "de", falls through to en.
            lang = lang?.Trim()?.ToLower();
            if(lang == "ru" || lang == "russian" || lang == "rus" || lang == "русский" || lang == "ру" || lang == "рус")
                return Languages.ru;
            else // default
                return Languages.en;
        }
    }
}
