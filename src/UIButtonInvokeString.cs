using UnityEngine;

// This class just wraps UIButtonInvoke to make the T paramater invisible inspector
// This can be added as a component in the Editor
public class UIButtonInvokeString : UIButtonInvoke<string>
{
}
