/*
 * Draws a strike-through line over a label, either at once or by widening it over duration seconds
 * to the label's printed width plus margin. crossedOutByDefault is read on enable and is also set
 * by CrossOutInstantly and cleared by Reset, so an instant cross-out is restored when the object
 * is enabled again.
 */
using System.Collections;
using UnityEngine;

public class CrossOutLabel : MonoBehaviour
{
    public UISprite line;
    public UILabel label;
    public int margin;
    public float duration;
    public bool crossedOutByDefault;

    void OnEnable()
    {
        if (crossedOutByDefault)
        {
            CrossOutInstantly();
        }
        else
        {
            line.width = 0;
            line.gameObject.SetActive(false);
        }
    }

    public void CrossOut()
    {
        // Reset hides the line and zeroes its width before the animation starts.
        Reset();
        StartCoroutine(CrossOutCoroutine());
    }

    public void CrossOutInstantly()
    {
        line.gameObject.SetActive(true);
        crossedOutByDefault = true;
        // Free aspect lets the width change without the height following it.
        line.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        line.width = (int)label.printedSize.x + margin;
    }

    public void Reset()
    {
        line.gameObject.SetActive(false);
        crossedOutByDefault = false;
        line.width = 0;
    }

    IEnumerator CrossOutCoroutine()
    {
        // With duration 0.5 at 60 frames per second, timer grows by about 0.033 per frame and
        // reaches 1 after about 30 frames; the do-while runs the body at least once.
        int target = (int)label.printedSize.x + margin;
        float timer = 0;
        do
        {
            timer += Time.deltaTime / duration;
            line.width = (int)Mathf.Lerp(0, target, timer);
            yield return null;
        } 
        while(timer < 1f);
        line.width = target;
    }
}
