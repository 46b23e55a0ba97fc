/*
 * Builds a case-insensitive registry of events keyed by Id and returns them by trimmed id, or null
 * when the id is absent. One constructor scans every loaded assembly for concrete classes
 * assignable to CustomEvent and instantiates each one. The other keeps those events from another
 * manager that are also CustomEvent. Both constructors log and swallow exceptions, so a failure
 * part-way keeps only the events added before it.
 */
using EventsIO.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModHelper
{
    public class HelperEventManager<CustomEvent> : Interfaces.IEventManager<CustomEvent>
        where CustomEvent : class, Interfaces.IEvent
    {
        private readonly Dictionary<string, CustomEvent> eventsDict;
        private readonly ModHelper.Interfaces.ILogger logger;

        public HelperEventManager(Interfaces.ILogger logger)
        {
            this.logger = logger;
            eventsDict = new Dictionary<string, CustomEvent>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var type = typeof(CustomEvent);
                // A per-assembly catch turns a GetTypes failure into no types, so one assembly
                // that can't be read doesn't stop the scan.
                var types = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(s => { try { return s.GetTypes(); } catch (Exception) { return new Type[] { }; } })
                    .Where(p => p.IsClass && !p.IsAbstract && !p.IsInterface && type.IsAssignableFrom(p));
                // The query is lazy: Count() runs the full assembly scan, and the foreach below
                // runs it again.
                if (logger != null) logger.Log($"HelperEventManager: found {types.Count()} events");
                foreach (var t in types)
                {
                    // CreateInstance needs a public parameterless constructor; if it throws, the
                    // outer catch skips all remaining types.
                    var item = Activator.CreateInstance(t) as CustomEvent;
                    if (item != null)
                    {
                        // Because keys use OrdinalIgnoreCase, an Id that repeats, even in another
                        // letter case, makes Add throw, with the same effect as a failed
                        // CreateInstance.
                        eventsDict.Add(item.Id, item);
                        if (logger != null) logger.Log($"init event '{item.Id}' complete");
                    }
                    else
                    {
                        if (logger != null) logger.Log($"init event '{item.Id}' failed");
                    }
                }
            }
            catch (Exception e)
            {
                if (logger != null) logger.Log($"HelperEventManager error: {e}");
            }
        }

        public HelperEventManager(Interfaces.ILogger logger, Interfaces.IEventManager<Interfaces.IEvent> manager)
        {
            this.logger = logger;
            eventsDict = new Dictionary<string, CustomEvent>(StringComparer.OrdinalIgnoreCase);
            string type = typeof(CustomEvent).Name;
            try
            {
                // Events that are not CustomEvent are skipped without a log line.
                foreach(var baseItem in manager.GetEventsCollection())
                {
                    var item = baseItem as CustomEvent;
                    if (item != null)
                    {
                        eventsDict.Add(item.Id, item);
                        if (logger != null) logger.Log($"init event '{item.Id}' as '{type}' complete");
                    }
                }
            }
            catch (Exception e)
            {
                if (logger != null) logger.Log($"HelperEventManager error: {e}");
            }
        }
        public IEnumerable<CustomEvent> GetEventsCollection()
        {
            if (eventsDict != null)
                return eventsDict.Values;
            return new List<CustomEvent>();
        }
        public CustomEvent GetEvent(string eventID, bool isLogError = false)
        {
            try
            {
                // A null id or an unknown key throws here and ends as a null result from the
                // catch.
                eventID = eventID.Trim();
                var e = eventsDict[eventID];
                if (e == null) throw new NullReferenceException();
                return e;
            }
            catch (Exception exc)
            {
                // Failures are logged only when the caller asks; otherwise a missing id just
                // yields null.
                if (isLogError)
                    logger?.Log($"HelperCommandManager key {eventID}, error: {exc}");
                return null;
            }
        }
    }
}
