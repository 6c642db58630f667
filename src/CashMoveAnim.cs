/*
 * Exposes one scene object's Animator through static Play and Stop, which set and clear "go"; the
 * static field holds whichever instance woke last.
 */
using UnityEngine;

public class CashMoveAnim : MonoBehaviour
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
        anim.SetTrigger("go");
    }

    public static void Stop()
    {
        anim.SetBool("go", false);
    }
}
