/*
 * Exposes the Animator of the most recently awakened instance through a static field, so Play and
 * Stop can drive it without a reference.
 */
using UnityEngine;

public class cashMoveAnim2 : MonoBehaviour {

    public static Animator anim;
    void Awake()
    {
        try
        {
            anim = this.GetComponent<Animator>();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Animator doesen't exist, error: " + e);
        }
    }
	
	public static void Play () {
        anim.SetTrigger("go2");
	}

    public static void Stop()
    {
        anim.SetBool("go2", false);   
    }
}
