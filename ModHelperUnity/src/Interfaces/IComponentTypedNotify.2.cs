using EventsIO.Interfaces;
using ModHelper.Interfaces;

namespace ModHelperUnity.Interfaces
{
    //notifcation interface with typed notifycations
    public interface IComponentTypedNotify
    {
        //adds notification to queue
        void AddNotifyToQueue(string message, string type);

        //adds notification to queue
        void AddNotifyToQueue(IEventsData eventData, ITranslation translation);

        /// <summary>
        /// Clears waiting notifications; StopCurrentNotify handles the one that is showing.
        /// </summary>
        void ClearNotifyQueue(); //drops all queue
        void StopCurrentNotify(); //stop current (immidiate) notify

        //inits component, plugin hub will call this method
        void PostInit(ModHelper.Interfaces.ILogger logger = null);
    }
}
