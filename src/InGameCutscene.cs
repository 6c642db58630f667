/*
 * Plays a camera-path cutscene driven by event names set on the component. On the start event it
 * plays the path animator, activates the cutscene camera, hides the HUD, stops continuous shooting
 * and deactivates every sibling of the object named "Camera - Main", the main camera included. On
 * the stop event it reverses these steps, reactivating only siblings that were active before, and
 * dispatches "EnableNavigation". The pause event only stops the path animator, leaving cameras and
 * HUD in cutscene state.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections.Generic;

public class InGameCutscene : MonoBehaviour
{
    public string startEvent;
    public string stopEvent;

    public const string PAUSE_EVENT = "InGameCutscene.MoviePause";

    public GameObject cutsceneCamera;
    public CameraPathAnimator cameraAnimator;

    GameObject originalCamera; 
    /// <summary>
    /// Children of the main camera's parent that were already inactive when the cutscene began;
    /// filled by StartCutscene and read by StopCutscene so they stay inactive.
    /// </summary>
    List<Transform> disabledCameras;

    private void Start() 
    {
        // startEvent and stopEvent are read once here, so changing them after Start has no effect
        // on the subscriptions.
        EvtBase<EvtDelegate>.Register(startEvent, StartCutscene);
        EvtBase<EvtDelegate>.Register(stopEvent, StopCutscene);
        EvtBase<EvtDelegate>.Register(PAUSE_EVENT, PauseCutscene);
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister(startEvent, StartCutscene);
        EvtBase<EvtDelegate>.Unregister(stopEvent, StopCutscene);
        EvtBase<EvtDelegate>.Unregister(PAUSE_EVENT, PauseCutscene);
    }

    void StartCutscene()
    {
        cameraAnimator.Play();
        cutsceneCamera.SetActive(true);
        UIManager.Instance.HideHUD();
        CameraAnimations.anyIsPlaying = true;
		// Stops continuous fire from the weapon on the camera controller owner before the view
		// switches away.
		PlayerWeapon pw = MonoSingleton<PlayerManager>.instance.CameraControllerOwner.GetComponent<PlayerWeapon>();
		if (pw.ContinousShooting) 
		{
			pw.ShootStop();
		}

        originalCamera = GameObject.Find("Camera - Main");
        // A fresh list is assigned on each start, so a second start without a stop replaces the
        // earlier record.
        EnableChildren(originalCamera.transform.parent.gameObject, false, disabledCameras = new List<Transform>());

		Evt.Dispatch("OnCutsceneStart");
    }

    void StopCutscene()
    {
        cameraAnimator.Stop();
        cutsceneCamera.SetActive(false);
        CameraAnimations.anyIsPlaying = false;
        UIManager.Instance.ShowHUD();

        // Uses the camera and list saved by the last StartCutscene, so a start must come first.
        EnableChildren(originalCamera.transform.parent.gameObject, true, disabledCameras);
        Evt.Dispatch("EnableNavigation");
    }

    void PauseCutscene()
    {
        cameraAnimator.Stop();
    }

    void OnCutsceneEnded()
    {
        StopCutscene();
    }

    /// <summary>
    /// Acts on direct children only. Example: children A active and B inactive; disabling records B
    /// and deactivates both, and enabling with that list reactivates A only.
    /// </summary>
    void EnableChildren(GameObject obj, bool enable, List<Transform> objectsAlreadyDisabled)
    {
        if (!enable && objectsAlreadyDisabled == null) objectsAlreadyDisabled = new List<Transform>();        
        
        foreach (Transform child in obj.transform)
        {
            if (!enable && !child.gameObject.activeSelf) objectsAlreadyDisabled.Add(child); 
            else if (enable && objectsAlreadyDisabled != null && objectsAlreadyDisabled.Contains(child)) continue;     
            child.gameObject.SetActive(enable);  	   
        }        
    }
}
