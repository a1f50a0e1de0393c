using System;
using System.Collections.Generic;
using System.Linq;
using GarmeRia.Quavivio.GpProcessor.Common.Client;

namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// Collects the events of an interview (phone, location, recording …) and hands them to the
    /// interview's data when the next question loads.
    /// </summary>
    public class SurveyEventLogger
    {
        /// <summary>
        /// The key of the event list in the interview's client data.
        /// </summary>
        public const string EVENTS_KEY = "Events";

        private readonly List<Dictionary<string, object>> _events = new List<Dictionary<string, object>>();

        /// <summary>
        /// Keeps an event of type with its name, values, time (now when not given) and a readable
        /// text of it when given.
        /// </summary>
        public void AddEvent(string type, string name, IDictionary<string, object> data = null, DateTime? eventAt = null, string text = null)
        {
            var entry = new Dictionary<string, object>
            {
                { "Type", type },
                { "Name", name },
                { "At", eventAt ?? DateTime.UtcNow }
            };
            if (data != null)
            {
                entry["Data"] = data;
            }
            if (text != null)
            {
                entry["Text"] = text;
            }
            lock (_events)
            {
                _events.Add(entry);
            }
        }

        /// <summary>
        /// Keeps how long the wait for LocVox took.
        /// </summary>
        public void AddLocVoxConnectionTimerDuration(long milliseconds)
        {
            AddEvent("LocVox", "ConnectionTimerDuration", new Dictionary<string, object> { { "Milliseconds", milliseconds } },
                text: $"LocVox answered after {milliseconds} ms");
        }

        /// <summary>
        /// Keeps the address LocVox found.
        /// </summary>
        public void AddLocVoxMobileAddressInfo(MobileAddressInfo info)
        {
            AddEvent("LocVox", "MobileAddressInfo", new Dictionary<string, object> { { "Address", info?.Address } },
                text: $"LocVox address: {info?.Address}");
        }

        /// <summary>
        /// The readable texts of the kept events.
        /// </summary>
        public List<string> GetEventTexts()
        {
            lock (_events)
            {
                return _events.Where(e => e.ContainsKey("Text")).Select(e => (string)e["Text"]).ToList();
            }
        }

        /// <summary>
        /// Forgets the kept events.
        /// </summary>
        public void ClearStoredLogs()
        {
            lock (_events)
            {
                _events.Clear();
            }
        }

        /// <summary>
        /// Moves the kept events into the interview's client data (under EVENTS_KEY) as
        /// outMsg's question loads.
        /// </summary>
        public void LoadQuestion(QuavivioSurveyContext context, OutboundQuaviVioMessage outMsg)
        {
            if (context?.UserPollState == null)
            {
                return;
            }
            lock (_events)
            {
                if (!(context.UserPollState.ClientData.TryGetValue(EVENTS_KEY, out var kept) && kept is List<Dictionary<string, object>> list))
                {
                    list = new List<Dictionary<string, object>>();
                    context.UserPollState.ClientData[EVENTS_KEY] = list;
                }
                list.AddRange(_events);
                _events.Clear();
            }
        }
    }
}
