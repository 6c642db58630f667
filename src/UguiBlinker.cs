/*
 * Makes a UI Image pulse twice toward a brighter, opaque tint and back. It then restores the
 * original color and removes itself. A click on the Button on the same object, or disabling the
 * component, ends the pulse early and also restores the color.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UguiBlinker : MonoBehaviour
{
    public Color color = Color.white;
    public float blinkingSpeed = 15;
    private Color previousColor;
    private Image imageToBlink;
    private Button button;

    void Awake()
    {
        imageToBlink = GetComponent<UnityEngine.UI.Image>();
        button = GetComponent<Button>();
        button.onClick.AddListener(OnDisable);
        previousColor = imageToBlink.color;
        // Multiplying a Color also scales its alpha, so alpha is forced back to 1. For example, an
        // original of (0.5, 0.5, 0.5, 0.8) gives a tint of (0.6, 0.6, 0.6, 1).
        color = previousColor * 1.2f;
        color.a = 1;
        StartCoroutine(Blink());
    }

    /// <summary>
    /// Destroy(this) removes only this component, and the Image and Button stay in place.
    /// </summary>
    void OnDisable()
    {
        imageToBlink.color = previousColor;
        button.onClick.RemoveListener(OnDisable);
        Destroy(this);


    }

    IEnumerator Blink()
    {


        // The loop makes two passes. Each pass waits a frame, eases toward the tint, waits again
        // and eases back.
        for (int i = 2; i > 0; i--)
        {
            yield return null;
            while (imageToBlink.color != color)
            {
                imageToBlink.color = Color.Lerp(imageToBlink.color, color, Time.deltaTime * blinkingSpeed);
                yield return null;
            }

            yield return null;
            while (imageToBlink.color != previousColor)
            {
                imageToBlink.color = Color.Lerp(imageToBlink.color, previousColor, Time.deltaTime * blinkingSpeed);
                yield return null;
            }
        }
        imageToBlink.color = previousColor;
        Destroy(this);



    }
}
