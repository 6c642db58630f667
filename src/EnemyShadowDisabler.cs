/*
 * Shrinks the projector's field of view to zero at animationScale degrees per second, then
 * deactivates the object.
 */
using System.Collections;
using UnityEngine;

public class EnemyShadowDisabler : MonoBehaviour
{
    public float animationScale;

    private Projector shadow;

    void Awake()
    {
        shadow = GetComponent<Projector>();
    }

    public void Disable()
    {
        StartCoroutine(ScaleDownShadow());
    }

    IEnumerator ScaleDownShadow()
    {
        while (shadow.fieldOfView > Mathf.Epsilon)
        {
            shadow.fieldOfView = Mathf.MoveTowards(shadow.fieldOfView, 0, animationScale * Time.deltaTime);
            yield return null;
        }

        gameObject.SetActive(false);
    }
}
