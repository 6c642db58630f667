// Stand-in for the Unity engine (UnityEngine): Handheld; vibration is recorded in the log, nothing shakes.
namespace UnityEngine
{
    public static class Handheld
    {
        public static void Vibrate() { Debug.Log("Handheld.Vibrate"); }
    }
}
