using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;




/// <summary>
/// Toggles sound on and off
/// </summary>
public class SoundButton : MonoBehaviour
{
    public const string SOUND_MUTE_KEY = "soundMuteKey";
    
	
    /// <summary>
    /// Toggles sound according to the stored status in PlayerPrefs.
    /// </summary>
    void Awake()
    {
        // A missing key reads as 0, so sound starts on.
        if (ObscuredPrefs.GetInt(SOUND_MUTE_KEY, 0) == 1)
            AudioListener.volume = 0;
        else
            AudioListener.volume = 1;

        UpdateToggle();
    }
   
    /// <summary>
    /// Toggles the status of sound to the opposite and stores it in PlayerPrefs.
    /// </summary>
    void OnClick()
    {
        bool isMuted = (ObscuredPrefs.GetInt(SOUND_MUTE_KEY, 0) == 1);
        // Reads the stored state rather than the listener, so the two cannot drift apart after a
        // toggle.
        AudioListener.volume = (isMuted) ? 1 : 0;
		
        ObscuredPrefs.SetInt(SOUND_MUTE_KEY, (isMuted) ? 0 : 1);
        
        UpdateToggle();

		// Reported on every tap, whichever way the setting moves.
		Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "soundFX", "user_change");
    }
    
	
	
	void UpdateToggle()
	{
        bool muted = (ObscuredPrefs.GetInt(SOUND_MUTE_KEY, 0) == 1);
		GetComponent<Toggle>().On = !muted;
	}
}
