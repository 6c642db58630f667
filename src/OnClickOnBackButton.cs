/*
 * Makes the most recently enabled instance answer the Escape key by broadcasting "OnClick" to its
 * GameObject, so only the topmost open panel reacts to the back button.
 */
using System.Collections.Generic;

/// <summary>
/// Send message "OnClick" on back hardware button click
/// </summary>
public class OnClickOnBackButton : UnityEngine.MonoBehaviour
{
    void OnEnable()
    {
        instancesStack.Push(this);
    }

    /// <summary>
    /// Pops the top entry, which matches this instance only when instances are disabled in reverse
    /// order of enabling.
    /// </summary>
    void OnDisable()
    {
        instancesStack.Pop();
    }

    void Update()
    {
        // Update runs only while enabled, so the stack holds at least this instance when Peek is
        // called.
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape) && instancesStack.Peek() == this)
        {
            gameObject.BroadcastMessage("OnClick");
        }
    }

    static Stack<OnClickOnBackButton> instancesStack = new Stack<OnClickOnBackButton>();
}
