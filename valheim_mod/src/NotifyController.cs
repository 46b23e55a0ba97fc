/*
 * Shows queued notices one at a time in the centre of the HUD, with about two seconds of game time
 * between them, counted down from Time.deltaTime on each Update. Messages stay queued while
 * MessageHud is missing, and ClearQueue drops them all.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod
{
    public class NotifyController
    {
        public static NotifyController instance = new NotifyController();

        private readonly Queue<string> notifies = new Queue<string>();
        private readonly int baseDelay = 2;
        /// <summary>
        /// Seconds left before the next notice. Each call only counts this down until it reaches
        /// zero or below.
        /// </summary>
        private float delay = 0f;

        public void AddNotifyToQueue(string msg)
        {
            notifies.Enqueue(msg);
        }

        public void ClearQueue()
        {
            notifies.Clear();
        }

        public void Update()
        {
            if (delay > 0f)
            {
                delay -= Time.deltaTime;
                return;
            }

            if (notifies.Count <= 0 || MessageHud.instance == null)
                return;

            var notifyMessage = notifies.Dequeue();
            LoggerFactory.Logger.Log($"Show notify {notifyMessage}");
            MessageHud.instance.MessageAll(MessageHud.MessageType.Center, notifyMessage);

            delay = baseDelay;
        }
    }
}
