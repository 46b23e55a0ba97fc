/*
 * Appends timestamped lines to a text file under UtilitySettings.BaseFolder, opening and closing
 * the file on every call.
 */
using System;
using System.Text;
using System.IO;

namespace ModHelper
{
    // Lazy implementation  
    public class HelperLog : Interfaces.ILogger
    {
        protected readonly string path;
        protected const string basePath = "interactive_mod_log.txt";
        public HelperLog(string path = basePath)
        {
            if(string.IsNullOrEmpty(path))
                path = basePath;
            this.path = Path.Combine(UtilitySettings.BaseFolder, path); 
        }
        public virtual void Log(object obj)
        {
            using(StreamWriter sw = new StreamWriter(path, true, Encoding.UTF8))
                sw.WriteLine(DateTime.Now.ToString("h:mm:ss ") + obj?.ToString());
        }
        public virtual void LogClear()
        {
            // Opening without append truncates the file to zero length.
            StreamWriter sw = new StreamWriter(path);
            sw.Close();
        }
    }
}
