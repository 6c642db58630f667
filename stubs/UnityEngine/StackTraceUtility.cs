// Stand-in for the Unity engine (UnityEngine): StackTraceUtility, the current managed stack as text.
using System.Diagnostics;

namespace UnityEngine
{
    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            // Skip this frame, as Unity leaves out its own.
            return new StackTrace(1, true).ToString();
        }
    }
}
