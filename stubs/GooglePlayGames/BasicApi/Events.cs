// Stand-in for Google Play Games plugin (GooglePlayGames.BasicApi.Events): event counters, kept for the run.
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEventsClient
    {
        void IncrementEvent(string eventId, uint stepsToIncrement);
    }

    internal sealed class LocalEventsClient : IEventsClient
    {
        private readonly Dictionary<string, ulong> counts = new Dictionary<string, ulong>();

        public void IncrementEvent(string eventId, uint stepsToIncrement)
        {
            ulong current;
            counts.TryGetValue(eventId, out current);
            counts[eventId] = current + stepsToIncrement;
        }
    }
}
