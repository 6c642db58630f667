using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Accesses slot selection module.
/// </summary>
public class MenuPopups : MonoBehaviour
{
    public SlotSelection slotSelection;

    public static SlotSelection SlotSelection { get; private set; }

    /// <summary>
    /// The static property stays null until Start runs.
    /// </summary>
    void Start()
    {
        SlotSelection = slotSelection;
    }
}
