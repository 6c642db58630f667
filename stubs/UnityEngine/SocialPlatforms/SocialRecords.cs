// Stand-in for the Unity engine (UnityEngine.SocialPlatforms): what a social platform keeps for its player — the best scores per board, achievement progress and steps, in memory or in a file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine.SocialPlatforms.Impl
{
    /// <summary>Shared by the local platform and the Play Games stand-in. Nothing is sent anywhere; given a
    /// file, the records are read from it and written to it at every change, so they outlive the run.</summary>
    [JsonObject(MemberSerialization.Fields)]
    internal sealed class SocialRecords
    {
        [JsonObject(MemberSerialization.Fields)]
        internal sealed class ScoreEntry
        {
            internal string userId;
            internal long value;
            internal string metadata;
            internal long order;
        }

        [JsonObject(MemberSerialization.Fields)]
        internal sealed class AchievementEntry
        {
            internal string id;
            internal double percent;
            internal int steps;
        }

        private readonly Dictionary<string, Dictionary<string, ScoreEntry>> boards = new Dictionary<string, Dictionary<string, ScoreEntry>>();
        private readonly Dictionary<string, AchievementEntry> achievements = new Dictionary<string, AchievementEntry>();
        private readonly List<string> achievementOrder = new List<string>();
        private long reports;
        [JsonIgnore] private readonly string file;

        internal SocialRecords(string file = null)
        {
            this.file = file;
            if (file != null && File.Exists(file))
                JsonConvert.PopulateObject(File.ReadAllText(file), this);
        }

        /// <summary>Keeps the player's best (highest) score on the board; an equal or lower score changes nothing.</summary>
        internal void ReportScore(string board, string userId, long value, string metadata)
        {
            Dictionary<string, ScoreEntry> entries;
            if (!boards.TryGetValue(board, out entries))
            {
                entries = new Dictionary<string, ScoreEntry>();
                boards[board] = entries;
            }
            ScoreEntry entry;
            if (!entries.TryGetValue(userId, out entry) || value > entry.value)
                entries[userId] = new ScoreEntry { userId = userId, value = value, metadata = metadata, order = ++reports };
            Save();
        }

        /// <summary>The board's entries, best first (an earlier score wins a tie).</summary>
        internal List<ScoreEntry> Ranked(string board)
        {
            var list = new List<ScoreEntry>();
            Dictionary<string, ScoreEntry> entries;
            if (boards.TryGetValue(board, out entries))
                list.AddRange(entries.Values);
            list.Sort((a, b) => a.value != b.value ? b.value.CompareTo(a.value) : a.order.CompareTo(b.order));
            return list;
        }

        /// <summary>0 reveals, 100 or more unlocks, anything between raises the progress; progress never goes down.</summary>
        internal void ReportProgress(string id, double percent)
        {
            var entry = Achievement(id);
            double p = percent >= 100.0 ? 100.0 : percent;
            if (p > entry.percent)
                entry.percent = p;
            Save();
        }

        /// <summary>Adds steps; with the achievement's total steps known, the steps stop at the total and
        /// raise the progress with them, so the total unlocks.</summary>
        internal void Increment(string id, int steps, int total)
        {
            var entry = Achievement(id);
            entry.steps += steps;
            if (total > 0)
            {
                entry.steps = Math.Min(entry.steps, total);
                ReportProgress(id, entry.steps * 100.0 / total);
            }
            Save();
        }

        private void Save()
        {
            if (file != null)
                File.WriteAllText(file, JsonConvert.SerializeObject(this));
        }

        internal List<AchievementEntry> Achievements()
        {
            var list = new List<AchievementEntry>();
            foreach (var id in achievementOrder)
                list.Add(achievements[id]);
            return list;
        }

        private AchievementEntry Achievement(string id)
        {
            AchievementEntry entry;
            if (!achievements.TryGetValue(id, out entry))
            {
                entry = new AchievementEntry { id = id };
                achievements[id] = entry;
                achievementOrder.Add(id);
            }
            return entry;
        }
    }
}
