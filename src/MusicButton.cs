using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;




/// <summary>
/// Toggles music on and off.
/// </summary>
public class MusicButton : MonoBehaviour 
{

	/// <summary>
	/// The key under which music mute status is stored.
	/// </summary>
	public const string MUSIC_MUTE_KEY = "musicMuteKey";

    private AudioSource musicSource;
	
	private AudioSource gameMusicSource;

	
	/// <summary>
	/// Fetches the music source and sets the audio according to what is stored in PlayerPrefs.
	/// </summary>
	void Awake()
	{
		if (UnityHelpers.MonoSingleton<PlayerManager>.exists == true)
		{
			this.musicSource = PlayerManager.instance.GetComponent<AmbientSoundManager>().menuMusicSource;
            this.gameMusicSource = PlayerManager.instance.GetComponent<AmbientSoundManager>().gameMusicSource;
		}
		else
		{
			GameObject main = GameObject.Find("MainMenu");
			if(main != null)
			{
				 this.musicSource = main.GetComponent<AudioSource>();
				if(this.musicSource != null) {
					// The menu track ignores the listener volume, so the sound toggle, which sets
					// AudioListener.volume, does not silence it; only this mute does.
					this.musicSource.ignoreListenerVolume = true;
				}
			}

		}
		
        // A missing key reads as 0, so music starts unmuted on first run.
        if (ObscuredPrefs.GetInt(MUSIC_MUTE_KEY, 0) == 1)
		{
			if(this.musicSource) {
			    this.musicSource.mute = true;
			}
			if(this.gameMusicSource) {
			    this.gameMusicSource.mute = true;
			}
        }
        else
		{
			if(this.musicSource) {
				this.musicSource.mute = false;
			}
			if(this.gameMusicSource) {
				this.gameMusicSource.mute = false;
			}
        }

        UpdateToggle();   
	}
	
	
	/// <summary>
	/// Toggles music status to the opposite and stores it in PlayerPrefs.
	/// </summary>
	void OnClick()
	{
        if (musicSource) {
            musicSource.mute = !musicSource.mute;
		}
		if (gameMusicSource) {
            gameMusicSource.mute = !gameMusicSource.mute;
		}
        
		// The stored value follows the menu source when there is one, so the two sources are expected
		// to share one mute state.
		bool muted = musicSource ? musicSource.mute : (gameMusicSource ? gameMusicSource.mute : ObscuredPrefs.GetInt(MUSIC_MUTE_KEY, 0) != 1);
		ObscuredPrefs.SetInt(MUSIC_MUTE_KEY, muted ? 1 : 0);

        UpdateToggle();
	}





    void UpdateToggle()
    {
        // The toggle reads the stored value rather than a source, so it still updates when no
        // source was found.
        bool muted = (ObscuredPrefs.GetInt(MUSIC_MUTE_KEY, 0) == 1);
        GetComponent<Toggle>().On = !muted;
    }
}
