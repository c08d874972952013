/*
 * Keeps a fixed catalogue of seasonal events, each of which stores its progress and a completed
 * flag in SecurePrefs and takes its start and finish times from RemoteVars. Events.Init builds the
 * catalogue, registers each event's default timestamps with RemoteVars and indexes the events by
 * id. The static Events methods then look up an event by id and pass the call to its EventItem.
 * Unknown ids give 0 or false, and GetEvent falls back to the first entry.
 */
using Five;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Water
{
    /// <summary>
    /// One event. Progress lives under keys built from id and a variable name, so several counters
    /// can share one event. Only the main counter can mark the event completed, once it reaches
    /// targetValue.
    /// </summary>
    public class EventItem
    {
        /// <summary>
        /// Start of Unix time in UTC. The remote timestamps are seconds counted from this point.
        /// </summary>
        private static readonly DateTime UnixDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public string id;
        public string remoteVarsCollection;
        public float targetValue;
        public long startTimestamp;
        public long finishTimestamp;

        /// <summary>
        /// Registers the built-in start and finish timestamps under the event's collection. Events
        /// with no collection are skipped, and their date getters then return default(DateTime).
        /// </summary>
        public virtual void SetupRemoteVars()
        {
            if (string.IsNullOrEmpty(remoteVarsCollection))
                return;
            RemoteVars.Add(remoteVarsCollection, "start", startTimestamp);
            RemoteVars.Add(remoteVarsCollection, "finish", finishTimestamp);
        }

        /// <summary>
        /// The value that AddFloat returns is taken as the new total. For example, with targetValue
        /// 14 and a stored 12, adding 3 returns 15, which is at least 14, so Complete runs if this
        /// is the main progress.
        /// </summary>
        public virtual float IncrementProgress(string variableName, float progress, bool isMainProgress = true)
        {
            var newProg = SecurePrefs.AddFloat(EventProgressKey(id, variableName), progress);
            if (newProg >= targetValue && isMainProgress)
                Complete();
            return newProg;
        }

        public virtual float GetProgress(string variableName)
        {
            return SecurePrefs.GetFloat(EventProgressKey(id, variableName));
        }

        public virtual long GetProgressLong(string variableName)
        {
            return SecurePrefs.GetLong(EventProgressKey(id, variableName));
        }

        public virtual float SetProgress(string variableName, float progress, bool isMainProgress = true)
        {
            SecurePrefs.SetFloat(EventProgressKey(id, variableName), progress);
            if (progress >= targetValue && isMainProgress)
                Complete();
            return progress;
        }

        /// <summary>
        /// The long progress is compared against the float targetValue and returned as a float.
        /// </summary>
        public virtual float SetProgressLong(string variableName, long progress, bool isMainProgress = true)
        {
            SecurePrefs.SetLong(EventProgressKey(id, variableName), progress);
            if (progress >= targetValue && isMainProgress)
                Complete();
            return progress;
        }

        /// <summary>
        /// Completion is a stored integer flag. Only the value 1 counts as completed.
        /// </summary>
        public virtual bool IsCompleted()
        {
            return SecurePrefs.GetInt(EventCompletedKey(id)) == 1;
        }

        public virtual void Complete()
        {
            SecurePrefs.SetInt(EventCompletedKey(id), 1);
        }

        /// <summary>
        /// Reads the "start" value from the collection that SetupRemoteVars registered, not the
        /// startTimestamp field directly.
        /// </summary>
        public DateTime GetStartDate()
        {
            if (string.IsNullOrEmpty(remoteVarsCollection))
                return new DateTime();
            var timestamp = RemoteVars.Get<long>(remoteVarsCollection, "start");
            return UnixDate.AddSeconds(timestamp);
        }

        public DateTime GetExpiredDate()
        {
            if (string.IsNullOrEmpty(remoteVarsCollection))
                return new DateTime();
            var timestamp = RemoteVars.Get<long>(remoteVarsCollection, "finish");
            return UnixDate.AddSeconds(timestamp);
        }

        /// <summary>
        /// An event with no collection has a start of default(DateTime), so it always counts as
        /// started.
        /// </summary>
        public bool IsEventStarted()
        {
            return DateTime.UtcNow >= GetStartDate();
        }

        /// <summary>
        /// Negative once the finish time has passed. For an event with no collection it is hugely
        /// negative.
        /// </summary>
        public TimeSpan GetEventDuration()
        {
            return GetExpiredDate() - DateTime.UtcNow;
        }

        public static string EventCompletedKey(string id)
        {
            return "cosmetic_completed_" + id;
        }

        /// <summary>
        /// The key joins the id and the variable name through the literal " _". Stored data depends
        /// on this exact text, so changing it loses existing progress.
        /// </summary>
        public static string EventProgressKey(string id, string variableName)
        {
            return "cosmetic_v_" + id + " _" + variableName;
        }
    }

    public static class Events
    {
        /// <summary>
        /// Lookup by id. It is filled only by Init and never cleared, so a second Init call would
        /// make Dictionary.Add throw on the repeated ids.
        /// </summary>
        private static Dictionary<string, EventItem> eventsDict = new Dictionary<string, EventItem>();
        private static List<EventItem> allEvents;

        /// <summary>
        /// Must run before any lookup. Until it runs, allEvents is null, so GetEvent on an unknown
        /// id would throw. The dummy event is added first because GetEvent returns allEvents[0] as
        /// its fallback.
        /// </summary>
        public static void Init()
        {
            allEvents = new List<EventItem>();
            allEvents.Add(new EventItem
            {
                id = "dummy_event"
            });
            allEvents.Add(new EventItem
            {
                id = "winter2018",
                remoteVarsCollection = "winter",
                targetValue = 10
            });
            allEvents.Add(new EventItem
            {
                id = "valentine2019",
                remoteVarsCollection = "valentine",
                targetValue = 14,
                startTimestamp = 0,
                finishTimestamp = 1551312000,
            });
            allEvents.Add(new EventItem
            {
                id = "easter2019",
                remoteVarsCollection = "easter",
                targetValue = 14,
                startTimestamp = 1555459200,
                finishTimestamp = 1556582400,
            });
            PutArrayToDictionary(allEvents, eventsDict);
        }

        private static void PutArrayToDictionary<T>(List<T> ts, Dictionary<string, T> dict) where T : EventItem
        {
            for (int i = 0; i < ts.Count; ++i)
            {
                // Registers remote defaults before indexing. Ids must be unique, or Add throws
                // partway through.
                ts[i].SetupRemoteVars();
                dict.Add(ts[i].id, ts[i]);
            }
        }

        public static string EventKey(string id)
        {
            return "event_" + id;
        }

        public static float IncrementProgress(string id, string variableName, float progress, bool isMainProgress)
        {
            EventItem eventItem;
            if (eventsDict.TryGetValue(id, out eventItem))
                return eventItem.IncrementProgress(variableName, progress, isMainProgress);
            // An unknown id gives 0 and stores nothing.
            return 0;
        }

        public static float GetProgress(string id, string variableName)
        {
            EventItem eventItem;
            if (eventsDict.TryGetValue(id, out eventItem))
                return eventItem.GetProgress(variableName);
            return 0;
        }

        public static void CompleteEvent(string id)
        {
            EventItem eventItem;
            if (eventsDict.TryGetValue(id, out eventItem))
                eventItem.Complete();
        }

        public static bool IsCompleted(string id)
        {
            EventItem eventItem;
            if (eventsDict.TryGetValue(id, out eventItem))
                return eventItem.IsCompleted();
            return false;
        }

        public static EventItem GetEvent(string id)
        {
            EventItem eventItem;
            if (eventsDict.TryGetValue(id, out eventItem))
                return eventItem;
            // Unknown ids get the dummy event rather than null, so callers need no null check.
            return allEvents[0];
        }
    }
}
