// Stand-in for CodeStage Anti-Cheat Toolkit's build integrity check (CodeStage.AntiCheat.Signing.IntegrityChecker).
namespace CodeStage.AntiCheat.Signing
{
    /// <summary>
    /// No signed package is installed here, so the check cannot run: IntegrityCheckAvailable()
    /// answers false, and Valid() answers false too, as a build that cannot be verified cannot be
    /// vouched for. (The game asks Valid() only when the check is available.)
    /// </summary>
    public static class IntegrityChecker
    {
        public static bool IntegrityCheckAvailable() { return false; }
        public static bool Valid() { return false; }
    }
}
