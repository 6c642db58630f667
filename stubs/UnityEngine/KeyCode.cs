// Stand-in for the Unity engine (UnityEngine): KeyCode, the keys the game asks Input about.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        BackQuote = 96,
        A = 97,
        B = 98,
        K = 107,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
