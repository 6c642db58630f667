/*
 * Exposes one scene object's Animator through static Play and Stop, which set and clear "go3"; the
 * static field holds whichever instance woke last.
 */
using UnityEngine;

public class CashMoveAnim3 : MonoBehaviour
{    
    public static Animator anim;

    private void Awake()
    {
        try
        {
            anim = GetComponent<Animator>();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Animator doesen't exist, error: " + e);
        }
    }

    public static void Play()
    {
        anim.SetTrigger("go3");
    }

    public static void Stop()
    {
        anim.SetBool("go3", false);
    }
}
