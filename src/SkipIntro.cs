/*
 * Looks up the object's own collider in Awake and destroys it at once, so the object stops taking
 * clicks and raycast hits as soon as it wakes.
 */
using UnityEngine;

/// <summary>
/// Handles intro skip button behaviour.
/// </summary>
public class SkipIntro : MonoBehaviour
{
    [SerializeField]
    private GameObject _BriefingObject;

    public static SkipIntro Instance;

    new Collider collider;

    public bool IntroSkipped { get; private set; }

    void Awake()
    {        
		// The collider has to be cached first because DestroySkipIntro destroys whatever this
		// field holds.
		collider = GetComponent<Collider>();

		DestroySkipIntro();
    }

    void OnClick()
    {
    }

    public void DestroySkipIntro()
    {
		Destroy(collider);
    }
}
