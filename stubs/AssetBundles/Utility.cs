// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles): Utility.GetPlatformName.
namespace AssetBundles
{
    public class Utility
    {
        /// <summary>The game runs as its Android build here.</summary>
        public static string GetPlatformName() { return "Android"; }
    }
}
