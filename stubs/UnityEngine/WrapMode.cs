// Stand-in for the Unity engine (UnityEngine): WrapMode and PlayMode enums of the animation system.
namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

}
