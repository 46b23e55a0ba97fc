using ModHelper.Interfaces;
using System;
using EventsIO.Interfaces;

namespace ModHelperUnity.Interfaces
{
    /// <summary>
    /// Interface for displaying messages on the screen in the Unity Implementation
    /// </summary>
    public interface IComponentTypedNotify
    {
        /// <summary>
        /// Controller initialization
        /// </summary>
        /// <param name="logger">Logger</param>
        void PostInit(ILogger logger = null);

        /// <summary>
        /// Add message to queue
        /// </summary>
        /// <param name="eventData">Event data</param>
        /// <param name="translation">Castle Type Translation Method</param>
        void AddNotifyToQueue(IEventsData eventData, ITranslation translation);

        /// <summary>
        /// Add a message to the queue
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="type">Message type</param>
        void AddNotifyToQueue(string message, string type);

        /// <summary>
        /// Clear message queue
        /// </summary>
        void ClearNotifyQueue();

        /// <summary>
        /// Stop displaying the notification
        /// </summary>
        void StopCurrentNotify();
    }
}
