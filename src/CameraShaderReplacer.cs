/*
 * Swaps the camera to a replacement shader chosen by GPU name and fog setting, and feeds the fog
 * distances to shaders as globals. The fog distances grow by up to a factor of 1.3 as the camera
 * zooms in. A coroutine polls the field of view each frame and recomputes them when it changes,
 * and weapon initialization triggers one recompute.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraShaderReplacer : MonoBehaviour
{
	new Camera camera;
	
	[SerializeField]
	CameraZoomController zoomController;	
	
	public Shader shader;
	public Shader shaderFog;
	public Shader shaderTegra;
	public Shader shaderTegraFog;

	const float zoomedFogDistanceFactor = 1.3f;
	
	float fogNear;
	float fogFar;

	float fov;
	
	bool started;

	/// <summary>
	/// Caches the scene's base fog distances before anything scales them, then applies OnEnable at
	/// once. The OnEnable call that Unity makes after Awake fails the shader comparison, so a
	/// second coroutine is not started.
	/// </summary>
	void Awake() {
		camera = GetComponent<Camera>();
		
		fogNear = RenderSettings.fogStartDistance;
		fogFar = RenderSettings.fogEndDistance;
		fov = camera.fieldOfView;
		
		started = true;
		
		Shader.SetGlobalColor ("_FogColor", RenderSettings.fogColor);
		
		EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponsLoaded);
		
		OnEnable();
	}
	
	void OnEnable() {
		
		if (!started) {
			return;
		}
		
		// Tegra devices get their own shaders; on other devices without fog, the assigned shader
		// is kept.
		if (SystemInfo.graphicsDeviceName.Contains("Tegra")) {
			if (RenderSettings.fog && shader != shaderTegraFog) {
				shader = shaderTegraFog;
				SetFogShaderParameters();
				StartCoroutine(UpdateFogShaderParameters());
			} else if (!RenderSettings.fog) {
				shader = shaderTegra;
			}
		} else if (RenderSettings.fog && shader != shaderFog) {
			shader = shaderFog;			
			SetFogShaderParameters();
			StartCoroutine(UpdateFogShaderParameters());
		}

		camera.SetReplacementShader (shader, "RenderType");
	}
	
	void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponsLoaded);
	}

	void OnPlayerWeaponsLoaded()
	{
		SetFogShaderParameters();
	}
	
	void SetFogShaderParameters() {
		
		// zoomValue is 0 at the zoomed-in FOV and 1 at ZoomOutFOV. With fogNear at 100, a halfway
		// zoom gives 115 and a full zoom-in gives 130.
		float zoomedIn = zoomController.ZoomInFovCurrent;
		float zoomDifference = zoomController.ZoomOutFOV - zoomedIn;
		float zoomValue = (camera.fieldOfView - zoomedIn) / zoomDifference;
		RenderSettings.fogStartDistance = Mathf.Lerp(fogNear * zoomedFogDistanceFactor, fogNear, zoomValue);
		RenderSettings.fogEndDistance = Mathf.Lerp(fogFar * zoomedFogDistanceFactor, fogFar, zoomValue);
		Shader.SetGlobalFloat("_FogNear", RenderSettings.fogStartDistance);
		Shader.SetGlobalFloat("_FogFar", RenderSettings.fogEndDistance);
	}
	
	IEnumerator UpdateFogShaderParameters() {
		while (true) {
			
			// Recomputes only when the FOV changes; fov holds the last value used.
			if (fov != camera.fieldOfView) {
				
				SetFogShaderParameters();
				fov = camera.fieldOfView;
			}
			yield return null;
		}
	}
}
