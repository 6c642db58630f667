/*
 * Each time the object is enabled while not paused, calls a method, found by name through
 * reflection, on a named component of the target, passing the param object when one is set.
 */
using System.Reflection;
using UnityEngine;

public class MessageOnEnable : MonoBehaviour
{
    public GameObject target;
    public GameObject param;
    public string functionName;
    public string componentName;

    private bool paused = false;

    public void Pause()
    {
        paused = true;
    }

    public void Resume()
    {
        paused = false;
    }

    void OnEnable()
    {
         if (paused)
        {
            return; // ignore OnEnable when game is paused
        }
        if (target == null || string.IsNullOrEmpty(functionName) || string.IsNullOrEmpty(componentName))
        {
            return;
        }
		
		Component component = target.GetComponent(componentName);
		// GetMethod without binding flags finds public methods only.
		MethodInfo method = component.GetType().GetMethod(functionName);
		if (param == null)
		{
			method.Invoke(component, null);
		}
		else
		{
			method.Invoke(component, new GameObject[] { param });
		}
    }
}
