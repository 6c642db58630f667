// Stand-in for NGUI (UICamera): the hovered object and Notify, which sends an event message as a touch would.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject;

    public static bool IsHighlighted(GameObject go)
    {
        return go != null && hoveredObject == go;
    }

    /// <summary>Sends funcName (OnClick, OnPress, OnHover...) to the object's components, as NGUI does for a touch.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}
