// Stand-in for the deltaDNA SDK (DeltaDNA.Logger): the logging level the SDK writes at.
namespace DeltaDNA
{
    public static class Logger
    {
        public enum Level
        {
            DEBUG = 0,
            INFO = 1,
            WARNING = 2,
            ERROR = 3
        }

        internal static Level CurrentLevel = Level.WARNING;

        internal static void Log(Level level, string message)
        {
            if (level < CurrentLevel)
            {
                return;
            }
            string text = "[DDSDK] " + message;
            if (level == Level.ERROR)
            {
                UnityEngine.Debug.LogError(text);
            }
            else if (level == Level.WARNING)
            {
                UnityEngine.Debug.LogWarning(text);
            }
            else
            {
                UnityEngine.Debug.Log(text);
            }
        }
    }
}
