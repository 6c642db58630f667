// Stand-in for the deltaDNA SDK (DeltaDNA.DDNA): records events (printed to the log) and sends nothing; an engagement is answered at once (status 200) from the campaign file of its decision point in DDNA_CAMPAIGNS_DIR, or with no campaign (an empty parameters response).
using System;
using System.Collections.Generic;
using System.IO;

namespace DeltaDNA
{
    public class DDNA
    {
        private const string USER_ID_KEY = "DDSDK_USER_ID";
        private const string NO_CAMPAIGN_RESPONSE = "{\"parameters\":{}}";

        private static readonly DDNA instance = new DDNA();

        private readonly List<Dictionary<string, object>> recordedEvents = new List<Dictionary<string, object>>();
        private readonly Settings settings = new Settings();
        private readonly IosNotifications iosNotifications = new IosNotifications();
        private string userId;

        private DDNA()
        {
        }

        public static DDNA Instance
        {
            get { return instance; }
        }

        public string ClientVersion { get; set; }

        public Settings Settings
        {
            get { return settings; }
        }

        public IosNotifications IosNotifications
        {
            get { return iosNotifications; }
        }

        public bool HasStarted { get; private set; }

        /// <summary>Made at the first start and kept in PlayerPrefs; null before the first start.</summary>
        public string UserID
        {
            get
            {
                if (userId == null && UnityEngine.PlayerPrefs.HasKey(USER_ID_KEY))
                {
                    userId = UnityEngine.PlayerPrefs.GetString(USER_ID_KEY);
                }
                return userId;
            }
        }

        /// <summary>A new id at every start; null before the start.</summary>
        public string SessionID { get; private set; }

        /// <summary>No push registration happens here.</summary>
        public string PushNotificationToken { get; private set; }

        public string AndroidRegistrationID { get; private set; }

        public void SetLoggingLevel(Logger.Level level)
        {
            Logger.CurrentLevel = level;
        }

        public void StartSDK(string envKey, string collectURL, string engageURL)
        {
            if (UserID == null)
            {
                userId = Guid.NewGuid().ToString();
                UnityEngine.PlayerPrefs.SetString(USER_ID_KEY, userId);
            }
            SessionID = Guid.NewGuid().ToString();
            HasStarted = true;
            Logger.Log(Logger.Level.DEBUG, "Started SDK (no collect or engage server here), user " + userId + ", session " + SessionID);
        }

        /// <summary>Keeps the event in memory; nothing is sent. Events before StartSDK are dropped with a warning.</summary>
        public void RecordEvent(GameEvent gameEvent)
        {
            if (!HasStarted)
            {
                Logger.Log(Logger.Level.WARNING, "Event " + gameEvent.Name + " dropped: the SDK has not been started");
                return;
            }
            Dictionary<string, object> recorded = gameEvent.AsDictionary();
            recordedEvents.Add(recorded);
            UnityEngine.Debug.Log("[DeltaDNA] RecordEvent " + gameEvent.Name + " " + MiniJSON.Json.Serialize(recorded["eventParams"]));
        }

        /// <summary>Nothing is sent; the recorded events stay where they are.</summary>
        public void Upload()
        {
            Logger.Log(Logger.Level.DEBUG, "Upload: " + recordedEvents.Count + " events recorded, none sent");
        }

        /// <summary>
        /// Answers at once, status 200, with the Engage response kept in the file named after the
        /// decision point (DDNA_CAMPAIGNS_DIR/decisionPoint.json); with no such file, with no campaign
        /// (an empty parameters response), so the game's defaults apply. Before StartSDK the error
        /// callback is called instead.
        /// </summary>
        public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
        {
            if (!HasStarted)
            {
                if (onError != null)
                {
                    onError(new Exception("You must first start the SDK via the StartSDK method"));
                }
                return;
            }
            string dir = Environment.GetEnvironmentVariable("DDNA_CAMPAIGNS_DIR");
            string file = string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, engagement.DecisionPoint + ".json");
            bool campaign = file != null && File.Exists(file);
            engagement.SetResponse(campaign ? File.ReadAllText(file) : NO_CAMPAIGN_RESPONSE, 200, null);
            UnityEngine.Debug.Log("[DeltaDNA] Engagement " + engagement.DecisionPoint + (campaign ? ": campaign " + file : ": no campaign"));
            if (onCompleted != null)
            {
                onCompleted(engagement);
            }
        }
    }

    public class Settings
    {
        public bool DebugMode { get; set; }
    }

    /// <summary>iOS push notifications: on this platform nothing registers and nothing arrives.</summary>
    public class IosNotifications
    {
        public event Action<string> OnDidRegisterForPushNotifications;
        public event Action<string> OnDidReceivePushNotification;

        public void RegisterForPushNotifications()
        {
        }
    }
}
