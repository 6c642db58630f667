// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.Local): the default social platform — a local player that authenticates, scores and achievements kept for the run.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine.SocialPlatforms
{
    public class Local : ISocialPlatform
    {
        internal const string PlayerId = "local-player";
        internal const string PlayerName = "Player";

        private readonly SocialRecords records = new SocialRecords();
        private LocalUser user;

        public ILocalUser localUser
        {
            get
            {
                if (user == null)
                    user = new LocalUser(this, PlayerName, PlayerId);
                return user;
            }
        }

        /// <summary>
        /// The user passed in is ignored, and this platform's own local user is marked
        /// authenticated instead. Unity's Local authenticates the user it is given.
        /// </summary>
        public void Authenticate(ILocalUser unused, Action<bool> callback)
        {
            ((LocalUser)localUser).authenticated = true;
            if (callback != null)
                callback(true);
        }

        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            var found = new List<IUserProfile>();
            if (userIDs != null)
                foreach (var id in userIDs)
                    if (id == localUser.id)
                        found.Add(localUser);
            if (callback != null)
                callback(found.ToArray());
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = Signed();
            if (ok)
                records.ReportProgress(achievementID, progress);
            if (callback != null)
                callback(ok);
        }

        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            var list = new List<IAchievementDescription>();
            if (Signed())
                foreach (var a in records.Achievements())
                    list.Add(new AchievementDescription(a.id, string.Empty, string.Empty, string.Empty));
            if (callback != null)
                callback(list.ToArray());
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            var list = new List<IAchievement>();
            if (Signed())
                foreach (var a in records.Achievements())
                    list.Add(new Achievement(a.id, a.percent));
            if (callback != null)
                callback(list.ToArray());
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = Signed();
            if (ok)
                records.ReportScore(board, localUser.id, score, null);
            if (callback != null)
                callback(ok);
        }

        public void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            var list = new List<IScore>();
            if (Signed())
            {
                int rank = 0;
                foreach (var e in records.Ranked(leaderboardID))
                    list.Add(new Score(leaderboardID, e.value, e.userId, ++rank, e.value.ToString(CultureInfo.InvariantCulture)));
            }
            if (callback != null)
                callback(list.ToArray());
        }

        public ILeaderboard CreateLeaderboard()
        {
            return new Leaderboard();
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Social: ShowAchievementsUI (no platform UI here)");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Social: ShowLeaderboardUI (no platform UI here)");
        }

        private bool Signed()
        {
            if (localUser.authenticated)
                return true;
            Debug.LogWarning("Social: the local user is not authenticated");
            return false;
        }
    }
}
