using UnityEngine;

/// <summary>
/// Provides blocking access from NGUI element.
/// </summary>
public class MenuScreenBlockerAccess : MonoBehaviour
{
    /// <summary>
    /// Instance methods so UI events can call the static blocker.
    /// </summary>
    public void Block()
    {
        MenuScreenBlocker.Block();
    }

    public void Unblock()
    {
        MenuScreenBlocker.Unblock();
    }
}
