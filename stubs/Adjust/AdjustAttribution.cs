// Stand-in for the Adjust Unity SDK (com.adjust.sdk.AdjustAttribution): the attribution record the game reads; nothing here produces one.
namespace com.adjust.sdk
{
    public class AdjustAttribution
    {
        public string network { get; set; }
        public string adgroup { get; set; }
        public string campaign { get; set; }
        public string creative { get; set; }
        public string trackerName { get; set; }
        public string trackerToken { get; set; }
    }
}
