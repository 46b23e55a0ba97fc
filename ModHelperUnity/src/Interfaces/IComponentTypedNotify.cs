/*
 * Contract for a component that queues typed notifications, either from a message and type or from
 * event data with a translation, an optional string converter and an upper-case flag. It
 * initialises from a folder and can take text post-processors by key.
 */
using System;
using EventsIO.Interfaces;
using ModHelper.Interfaces;

namespace ModHelperUnity.Interfaces
{
    public interface IComponentTypedNotify
    {
        void AddNotifyToQueue(string message, string type);
        void AddNotifyToQueue(IEventsData eventData, ITranslation translation, Func<string, string> converter = null, bool applyUpperCase = true);
        void ClearNotifyQueue();
        void StopCurrentNotify();
        void PostInit(string folderPath, IDebugLogger logger = null, Func<string, byte[]> customFileReader = null);
        void ForcePostInit(string folderPath, IDebugLogger logger = null, Func<string, byte[]> customFileReader = null);
        void RegisterPostProcessEvent( string key, IPostProcessText e);
    }
}
