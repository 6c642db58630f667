/*
 * Colours the UISprite and the UILabel on the same object, whichever are present, from a shared
 * palette chosen by enum, or from a per-instance override colour. The palette is a static
 * dictionary built by Init on the first CheckInit, which Awake and GetColor both call. Because of
 * ExecuteInEditMode, Awake also runs in the editor, so the palette is filled there too. SetColor
 * stores an override, and SetDefaultColor clears it to return to the palette entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class PredefinedColor : MonoBehaviour
{
    /// <summary>
    /// The members are numbered in order from 0, so inserting one in the middle shifts the meaning
    /// of every value stored by number after it. Every member also needs a matching entry in Init,
    /// or looking it up throws KeyNotFoundException.
    /// </summary>
    public enum COLOR {
        GREEN						= 0,
        YELLOW						    ,
        RED							    ,
        GRAY						    ,
        NAVI						    ,
        NAVI_ACTIVE					    ,
        PANEL_BACKGROUND			    ,
        LABEL_BACKGROUND			    ,
        POPUP_BCKG_LIGHT			    ,
        POPUP_FADE					    ,
        ORANGE						    ,
        LABEL_BUTTON				    ,
        LABEL_HEADER_BRIGHT			    ,
        LABEL_HEADER_DARK			    ,
        LABEL_CONTENT				    ,
        RIGHT_PANEL_BCKG			    ,
        DARK_GREY					    ,
        LABEL_NAVI					    ,
        YELLOW_LITE					    ,
        POPUP_FADE_DARK				    ,
        POPUP_HEADER				    ,
        MISSION_BAR_FRGD			    ,
        MISSION_BUTTON_LABEL		    ,
        MISSION_BUTTON_TEXT			    ,
        WHITE_GLOW_COLOR			    ,
        UPGRADE_STATS_BACKGROUND	    ,
        STEP_INACTIVE				    ,
        NAVI_BUTTONS				    ,
        NAVI_BUTTONS_ACTIVE			    ,
        GREEN_TEXT					    ,
        GREEN_DARK_TEXT				    ,
        WHITE						    ,
        TRANSPARENT                     ,
        SPECIAL_YELLOW
    };

    /// <summary>
    /// Changing this field after Awake has no visible effect until ApplyColor runs again through
    /// SetColor or SetDefaultColor.
    /// </summary>
    public COLOR color;
    COLOR lastColor;

    /// <summary>
    /// null means the palette colour for color is used; any value overrides it.
    /// </summary>
    Nullable<Color> _customColor = null;

    UISprite sprite;
    UILabel label;

    static bool initDone = false;
    /// <summary>
    /// Static, so every instance and every scene shares one palette.
    /// </summary>
    static Dictionary<COLOR, Color> map = new Dictionary<COLOR, Color> ();

    public static void Init() {
        // Clearing first lets Init run again, for example through ForceInit, without Add throwing
        // for keys that already exist.
        map.Clear ();
        map.Add (COLOR.GREEN                     , new Color32 (68, 196, 89, 255));
        map.Add (COLOR.YELLOW                    , new Color32 (248, 149, 1, 255));
        map.Add (COLOR.RED                       , new Color32 (255, 0, 0, 255));
        map.Add (COLOR.GRAY                      , new Color32 (153, 153, 153, 255));
        map.Add (COLOR.NAVI                      , new Color32 (21, 32, 38, 255));    
        map.Add (COLOR.NAVI_ACTIVE               , new Color32 (47, 60, 67, 255));    
        // Color32 components run from 0 to 255 and become 0 to 1 when stored as Color, so an alpha
        // of 112 gives about 0.44 opacity.
        map.Add (COLOR.PANEL_BACKGROUND          , new Color32 (31, 60, 77, 112));
        map.Add (COLOR.LABEL_BACKGROUND          , new Color32 (255, 255, 255, 112));
        map.Add (COLOR.POPUP_BCKG_LIGHT          , new Color32 (19, 32, 36, 255));
        map.Add (COLOR.POPUP_FADE                , new Color32 (2, 20, 25, 200));
        map.Add (COLOR.ORANGE                    , new Color32 (246, 124, 1, 255));
        map.Add (COLOR.LABEL_BUTTON              , new Color32 (255, 255, 255, 255)); 
        map.Add (COLOR.LABEL_HEADER_BRIGHT       , new Color32 (255, 255, 255, 255));
        map.Add (COLOR.LABEL_HEADER_DARK         , new Color32 (0, 0, 0, 255));
        map.Add (COLOR.LABEL_CONTENT             , new Color32 (127, 132, 133, 255));
        map.Add (COLOR.RIGHT_PANEL_BCKG          , new Color32 (21, 32, 38, 242)); 
        map.Add (COLOR.DARK_GREY                 , new Color32 (93, 93, 93, 255));  
        map.Add (COLOR.LABEL_NAVI                , new Color32 (21, 32, 38, 255));  
        map.Add (COLOR.YELLOW_LITE               , new Color32 (231, 176, 8, 255)); 
        map.Add (COLOR.POPUP_FADE_DARK           , new Color32 (0, 16, 20, 246));   
        map.Add (COLOR.POPUP_HEADER              , new Color32 (27, 43, 49, 250));  
        map.Add (COLOR.MISSION_BAR_FRGD          , new Color32 (254, 250, 248, 255));
        map.Add (COLOR.MISSION_BUTTON_LABEL      , new Color32 (139, 160, 171, 255));
        map.Add (COLOR.MISSION_BUTTON_TEXT       , new Color32 (5, 9, 9, 255));      
        map.Add (COLOR.WHITE_GLOW_COLOR          , new Color32 (255, 255, 255, 150));
        map.Add (COLOR.UPGRADE_STATS_BACKGROUND  , new Color32 (27, 43, 49, 230));
        map.Add (COLOR.STEP_INACTIVE             , new Color32 (3, 18, 23, 255));   
        map.Add (COLOR.NAVI_BUTTONS              , new Color32 (44, 59, 66, 255));  
        map.Add (COLOR.NAVI_BUTTONS_ACTIVE       , new Color32 (98, 118, 129, 255));    
        map.Add (COLOR.GREEN_TEXT                , new Color32 (60, 232, 88, 255)); 
        map.Add (COLOR.GREEN_DARK_TEXT           , new Color32 (31, 130, 50, 255)); 
        map.Add (COLOR.WHITE                     , new Color32 (255, 255, 255, 255));
        map.Add (COLOR.TRANSPARENT               , new Color32 (255, 255, 255, 0));
        map.Add (COLOR.SPECIAL_YELLOW            , new Color32 (255, 218, 0, 255)); 
        initDone = true;
    }

    public static void CheckInit() {
        if (!initDone) {
            Init();
        }
    }

    public void SetColor(Color newColor){
        _customColor = newColor;
        ApplyColor();
    }

    public void SetDefaultColor()
    {
        _customColor = null;
        ApplyColor();
    }

    /// <summary>
    /// Reads map without calling CheckInit, so it depends on the palette having been built already,
    /// for example by this instance's Awake.
    /// </summary>
    public Color GetCurrentColor()
    {
        if (_customColor != null)
            return _customColor.Value;
        else
            return map[color];
    }

    /// <summary>
    /// The stored Color is converted back to Color32 on return.
    /// </summary>
    public static Color32 GetColor(COLOR color) {
        CheckInit();
        return map[color];
    }

    void Awake ()
	{
        // The palette must exist before ApplyColor indexes it.
        CheckInit();
		ApplyColor ();
		lastColor = color;
	}

     void ApplyColor ()
    {
        Color usedColor;
        if (_customColor == null)
        {
            usedColor = map [color];
        }
        else usedColor = _customColor.Value;

		// Components are looked up on every call, so a sprite or label added after Awake is still
		// coloured the next time this runs.
		sprite = GetComponent<UISprite> ();
		if (sprite != null) {
			sprite.color = usedColor;
		}

		label = GetComponent<UILabel> ();
		if (label != null) {
			label.color = usedColor;
		}            
    }
    /// <summary>
    /// Exposed in the inspector's context menu to rebuild the palette on demand.
    /// </summary>
    [ContextMenu ("Force Init")]
    public void ForceInit(){
        Init ();
    }
}
