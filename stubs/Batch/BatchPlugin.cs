// Stand-in for the Batch Unity plugin (namespace Batch: BatchPlugin, Config, PushModule, UserProfile, and the Offer, Feature, CodeErrorInfo types src/Batch/BatchTypes.cs names): records the calls, sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Batch
{
    /// <summary>The plugin component. Values set on it are kept; StartPlugin is recorded.</summary>
    public class BatchPlugin : MonoBehaviour
    {
        /// <summary>The calls made in this run, oldest first.</summary>
        public static readonly List<string> Recorded = new List<string>();

        public PushModule Push { get; private set; } = new PushModule();
        public UserProfile DefaultUserProfile { get; private set; } = new UserProfile();

        public void StartPlugin(Config config)
        {
            lock (Recorded) Recorded.Add("StartPlugin()");
        }
    }

    public class Config
    {
        public string IOSAPIKey;
        public string AndroidAPIKey;
    }

    public class PushModule
    {
        public string GCMSenderID { get; set; }
    }

    public class UserProfile
    {
        public string CustomUserID { get; set; }
    }

    /// <summary>Named by the game's Batch delegates; nothing here makes one.</summary>
    public class Offer
    {
    }

    /// <summary>Named by the game's Batch delegates; nothing here makes one.</summary>
    public class Feature
    {
    }

    /// <summary>Named by the game's Batch delegates; nothing here makes one.</summary>
    public class CodeErrorInfo
    {
    }
}
