/*
 * On Awake, if Target is set, picks showAfterBack or showAtStart according to the back-to-menu
 * preference. When showing, it first calls named methods on components by reflection, then sets
 * Target active or inactive to match.
 */
using UnityEngine;
using System.Security;
using System.Reflection;

public class ActivateAfterBackToMenu : MonoBehaviour
{
	public bool showAfterBack = false;
	public bool showAtStart = false;

	public GameObject Target;

    public GameObject[] targets;
    public string[] messages;
    public string[] components;
    public GameObject[] parameters;

	// Use this for initialization
	void Awake()
	{
		if (Target != null) {
			bool showIt = UserPreferences.backToMenu ? showAfterBack : showAtStart;
			if (showIt) {
				// targets, components and parameters are read at the same index as messages, so
				// each needs at least messages.Length entries.
				for (int i=0; i< messages.Length; i++) {
					string message = messages[i];
					string component = components[i];
					GameObject parameter = parameters[i];
					GameObject target = targets[i];
					Component comp = target.GetComponent(component);
                    MethodInfo theMethod = comp.GetType().GetMethod(message);
                    if (parameter == null) {
						theMethod.Invoke(comp,null);
                    } 
                  else {
						theMethod.Invoke(comp,new object[] {parameter});
                   }
                }
			}
			Target.SetActive(showIt);
        }
    }
}
