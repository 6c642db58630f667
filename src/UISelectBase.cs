/*
 * Base for components that UIMapButton drives through a selected flag.
 */
using UnityEngine;

public abstract class UISelectBase : MonoBehaviour, IUISelectable<UISelectBase> {
	public abstract bool selected{ get; set;}
}
