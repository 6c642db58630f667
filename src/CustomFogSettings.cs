/*
 * Overrides the global fog for one camera's render. OnPreRender saves the current fog state and
 * applies this component's values, and OnPostRender puts the saved values back.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CustomFogSettings : MonoBehaviour
{
	public bool ScriptActive = true;
	public bool FogActive = true;
	public Color FogColor = Color.black;
	public float FogDensity;

	private float orgFogDensity;
	private Color orgFogColor;
	private bool orgFogEnabled;

	void OnPreRender()
	{
		if (ScriptActive)
		{
			orgFogEnabled = RenderSettings.fog;
			RenderSettings.fog = FogActive;
			if (FogActive)
			{
				orgFogDensity = RenderSettings.fogDensity;
				orgFogColor = RenderSettings.fogColor;
				RenderSettings.fogDensity = FogDensity;
				RenderSettings.fogColor = FogColor;
			}
		}
	}

	void OnPostRender()
	{
		if (ScriptActive)
		{
			RenderSettings.fog = orgFogEnabled;
			// Density and color were saved only under FogActive, so they are restored under the
			// same check.
			if (FogActive)
			{
				RenderSettings.fogDensity = orgFogDensity;
				RenderSettings.fogColor = orgFogColor;
			}
		}
	}
}
