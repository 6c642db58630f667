// Stand-in for Fabric Answers for Unity (Fabric.Answers.Answers): records the calls (printed to the log), sends nothing.
using System.Collections.Generic;
using System.Globalization;

namespace Fabric.Answers
{
    /// <summary>Every call is appended to Recorded as text, e.g. "LogCustom(Rewarded Ad Loaded)".</summary>
    public class Answers
    {
        /// <summary>The calls made in this run, oldest first.</summary>
        public static readonly List<string> Recorded = new List<string>();

        public static void LogCustom(string eventName) { Record("LogCustom(" + eventName + ")"); }

        public static void LogPurchase(decimal? price = null, string currency = null, bool? success = null,
            string itemName = null, string itemType = null, string itemId = null)
        {
            Record("LogPurchase(" + (price.HasValue ? price.Value.ToString(CultureInfo.InvariantCulture) : "") + ", " + currency + ", "
                + (success.HasValue ? success.Value.ToString() : "") + ", " + itemName + ", " + itemType + ", " + itemId + ")");
        }

        static void Record(string call)
        {
            lock (Recorded) Recorded.Add(call);
            UnityEngine.Debug.Log("[Answers] " + call);
        }
    }
}
