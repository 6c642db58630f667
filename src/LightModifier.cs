/*
 * Runs in edit mode and rescales the intensity and range of every static, non-directional light
 * whenever the matching multiplier changes. It divides out the previously applied factor before
 * multiplying by the new one, so changes replace each other instead of compounding.
 */
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class LightModifier : MonoBehaviour
{
	public float intensityMultiplier = 1.0f;
	/// <summary>
	/// Hidden but serialized, so the last applied factor survives scene reloads.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private float previousIntensity = 1.0f;
	public float rangeMultiplier = 1.0f;
	[HideInInspector][SerializeField] private float previousRange = 1.0f;
	
	void Start()
	{
		// Matching here keeps the first Update from rescaling intensity.
		previousIntensity = intensityMultiplier;
	}
	
	void Update()
	{
		// Zero is skipped because it would later become the divisor. Example: intensity 3 at
		// factor 1, set to 2 gives 6, then set to 0.5 gives 6 / 2 * 0.5 = 1.5.
		if (!Mathf.Approximately(previousIntensity,intensityMultiplier) && !Mathf.Approximately(intensityMultiplier,0.0f)) {
			Light[] lights = FindObjectsOfType<Light>();
			foreach(Light l in lights) {
				if (l.type != LightType.Directional && l.gameObject.isStatic) {
					l.intensity /= previousIntensity;
					l.intensity *= intensityMultiplier;
			 	}
			}
			previousIntensity = intensityMultiplier;
		}
		if (!Mathf.Approximately(previousRange,rangeMultiplier) && !Mathf.Approximately(rangeMultiplier,0.0f)) {
			Light[] lights = FindObjectsOfType<Light>();
			foreach(Light l in lights) {
				if (l.type != LightType.Directional && l.gameObject.isStatic) {
					l.range /= previousRange;
					l.range *= rangeMultiplier;
			 	}
			}
			previousRange = rangeMultiplier;
		}
	}
}
