// Stand-in for Unity IAP's generated receipt-key classes (GooglePlayTangle, AppleTangle). The real
// ones are generated from the publisher's store keys; none exists here, so both hold no key at all
// and CrossPlatformValidator refuses every receipt.
namespace UnityEngine.Purchasing.Security
{
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }
}
