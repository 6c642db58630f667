/*
 * Swaps the visible weapon for an aim view whenever three flags hold together: the weapon model is
 * active, the player weapon is zooming, and shooting is enabled. Update compares these flags with
 * last frame's copies. It calls EnableAim only on the frame the combined condition turns true and
 * DisableAim only on the frame it turns false, so renderers are not toggled every frame. The
 * "disableAimView" and "enableAimView" events separately hide or show the aim child's MeshRenderer
 * without changing whether it is active.
 */
using UnityEngine;

public class AimLayerController : MonoBehaviour
{
	public GameObject weaponMesh;
	public GameObject child;
	private GameObject go_model;
	private SkinnedMeshRenderer mr_model;
	private GameObject weaponOutline;
	private PlayerWeapon weapon;
	private bool wasEnabled;
	private bool wasZooming;
	private bool shootingWasEnabled;

	void OnEnable ()
	{
		Evt.Register ("disableAimView", DisableAimView);
		Evt.Register ("enableAimView", EnableAimView);
	}
	
	void Ondisable ()
	{
		Evt.Unregister ("disableAimView", DisableAimView);
		Evt.Unregister ("enableAimView", EnableAimView);
	}

	void DisableAimView ()
	{
		if (child != null) {
			var childMesh = child.GetComponent<MeshRenderer> ();
			if (childMesh != null) {
				childMesh.enabled = false;
			}
		}
	}

	void EnableAimView ()
	{
		if (child != null) {
			var childMesh = child.GetComponent<MeshRenderer> ();
			if (childMesh != null) {
				childMesh.enabled = true;
			}
		}
	}

	/// <summary>
	/// Finds the "Player_model" object and takes PlayerWeapon from its parent. The first child of
	/// weaponMesh, if there is one, is treated as the outline. The aim child starts inactive.
	/// </summary>
	void Start ()
	{
		GameObject hand = GameObject.Find ("Player_model");
		weapon = hand.transform.parent.GetComponent<PlayerWeapon> ();
		go_model = weaponMesh;
		mr_model = go_model.GetComponent<SkinnedMeshRenderer> ();
		if (go_model.transform.childCount > 0) {
			weaponOutline = go_model.transform.GetChild (0).gameObject;
		}
		child.SetActive (false);
	}

	void Update ()
	{
		// The previous-frame flags start false, so the first frame where all three hold already
		// counts as a rising edge.
		bool isActive = go_model.activeSelf;
		bool isZooming = weapon.IsInZoomMode;
		bool shootingIsEnabled = weapon.ShootingEnabled;
        if(isActive && isZooming && shootingIsEnabled) {
            if(!wasEnabled || !wasZooming || !shootingWasEnabled) {
                EnableAim();
            }
        }
        if(wasEnabled && wasZooming && shootingWasEnabled) {
            if(!isActive || !isZooming || !shootingIsEnabled) {
                DisableAim();
            }
        }
		wasEnabled = isActive;
		wasZooming = isZooming;
		shootingWasEnabled = shootingIsEnabled;
	}

	/// <summary>
	/// Hides the skinned mesh and the outline and activates the aim child. If Start found no
	/// outline, the first child is looked up again here. DisableAim below is the exact mirror.
	/// </summary>
	void EnableAim ()
	{
		mr_model.enabled = false;
		if (weaponOutline) {
			weaponOutline.SetActive (false);
		} else {
			if (go_model.transform.childCount > 0) {
				weaponOutline = go_model.transform.GetChild (0).gameObject;
			}
			if (weaponOutline) {
				weaponOutline.SetActive (false);
			}
		}
		child.SetActive (true);
	}

	void DisableAim ()
	{
		mr_model.enabled = true;
		if (weaponOutline) {
			weaponOutline.SetActive (true);
		} else {
			if (go_model.transform.childCount > 0) {
				weaponOutline = go_model.transform.GetChild (0).gameObject;
			}
			if (weaponOutline) {
				weaponOutline.SetActive (true);
			}
		}
		child.SetActive (false);
	}
}
