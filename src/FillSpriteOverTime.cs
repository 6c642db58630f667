/*
 * Animates a UISprite's fill amount linearly from a start to an end value over a given duration
 * when the event named eventName fires with those three floats. A new event stops any running fill
 * and restarts from its own start value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FillSpriteOverTime : MonoBehaviour {

    UISprite sprite;
    public string eventName;

    void Start () {
        sprite = GetComponent<UISprite>();
        EvtBase<EvtDelegate<float, float, float>>.Register(eventName, StartFilling);
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate<float, float, float>>.Unregister(eventName, StartFilling);
    }

    void StartFilling(float from, float to, float duration)
    {
        StopAllCoroutines();
        StartCoroutine(Fill(from, to, duration));
    }

    IEnumerator Fill(float from, float to, float duration)
    {
        float timeElapsed = 0f;
        sprite.fillAmount = from;
        // The do-while renders at least one frame even for a zero duration. The last lerp falls
        // short of t=1, so the end value is set afterwards: with a 0.5 s duration and 0.2 s
        // frames, t goes 0, 0.4, 0.8, then the fill snaps to `to`.
        do
        {
            sprite.fillAmount = Mathf.Lerp(from, to, timeElapsed / duration);
            timeElapsed += Time.deltaTime;
            yield return null;
        }
        while (timeElapsed < duration);
        sprite.fillAmount = to;
    }
}
