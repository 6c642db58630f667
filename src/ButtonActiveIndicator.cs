using System;
using System.Collections.Generic;
using UnityEngine;

/*  This class darkens the sprites of a button, or conversely
 * makes sprites visually colorful again
 *
 *  IMPORTANT: THIS class does not listen for event from analytics
 *      this will be triggered manually via code
 *
 */

internal class SpriteColor {
    private readonly UISprite sprite;
    private readonly Color startColor;

    /// <summary>
    /// The color at construction is kept so that re-activation restores it exactly, without
    /// dividing the dimmed color back up.
    /// </summary>
    public SpriteColor(UISprite sprite)
    {
        this.sprite = sprite;
        this.startColor = sprite.color;
    }

    public UISprite Sprite
    {
        get
        {
            return sprite;
        }
    }

    public Color StartColor
    {
        get
        {
            return startColor;
        }
    }
}

public class ButtonActiveIndicator : MonoBehaviour
{
    /**
     * @param isDiscovered = visually Activated and deposited in Persistent Data of the app
     */
    private const string IsDiscoveredKey = "isDiscovered";
    private const float _INTENSITY = 0.3f;
    bool _visuallyActive = true;

    [SerializeField]
    bool _DefaultActive = true;

    private readonly List<SpriteColor> sprites = new List<SpriteColor>();
    

    public bool IsDiscovered
    {
        // The key uses the GameObject name, so two buttons with the same name share one discovered
        // flag.
        get { return Galnovia.PersistentData.GetBool(IsDiscoveredKey + gameObject.name); }
        set { Galnovia.PersistentData.SetBool(IsDiscoveredKey + gameObject.name, value); }
    }

    public void Awake()
    {
        foreach (var sprite in GetComponentsInChildren<UISprite>())
        {
            this.sprites.Add(new SpriteColor(sprite));
        }
    }

    void Start()
    {
        // A CurrentPrimary past 4 forces the button active whatever the inspector says.
        if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.CurrentPrimary > 4)
            _DefaultActive = true;

        if (!_DefaultActive && !IsDiscovered)
        {
            SetVisuallyInactive();
            GetComponent<Animator>().enabled = false;
        }
    }

    /// <summary>
    /// Sets the visually active. This is called when user complets the dependent mission for the first time
    /// </summary>
    public  void SetVisuallyActive(ChallengeMission.Type type)
    {
        // Runs only once per button. Later calls return before showing a popup or changing colors.
        if (IsDiscovered) return;

        IsDiscovered = true;

        switch (type)
        {
            case ChallengeMission.Type.specOp:
                ShowPopup("specInfoTitle", "specInfoMessage");
                break;
            case ChallengeMission.Type.survival:
                ShowPopup("survivalInfoTitle", "survivalInfoMessage");
                break;
            case ChallengeMission.Type.boss:
                ShowPopup("bossInfoTitle", "bossInfoMessage");
                break;
            case ChallengeMission.Type.sniper:
            case ChallengeMission.Type.weaponTrial:
            case ChallengeMission.Type.shootingRange:
                break;
            default:
                // Any mission type not listed here throws, after IsDiscovered has already been
                // saved as true.
                throw new ArgumentOutOfRangeException("type", type, null);
        }
        
        if (!_visuallyActive)
        {
            foreach (var sprite in sprites)
            {
                sprite.Sprite.color = sprite.StartColor;
            }

            _visuallyActive = true;
        }
    }


    void ShowPopup(string titleKey, string descriptionKey)
    {
        PopupLoader.PopupDelegate<StoryPopup> callback = (popup) =>
        {
            popup.Show(titleKey, descriptionKey, false, null, string.Empty, string.Empty, string.Empty);
        };

        PopupLoader.Instance.GetPopup<StoryPopup>(callback);
    }

    /// <summary>
    /// Sets the visually inactive. This makes the button sprites darker
    /// </summary>
    public  void SetVisuallyInactive()
    {
        // The guard stops repeated calls from dimming again. Without it, two calls would leave
        // 0.3*0.3 = 0.09 of the color.
        if (!_visuallyActive) return;
        
        _visuallyActive = false;

        foreach (var sprite in sprites)
        {
            sprite.Sprite.color = new Color(sprite.Sprite.color.r*_INTENSITY, sprite.Sprite.color.g * _INTENSITY, sprite.Sprite.color.b * _INTENSITY, sprite.Sprite.color.a);
        }

    }
}
