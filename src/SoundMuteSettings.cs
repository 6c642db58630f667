/*
 * Applies the stored mute settings once at Start. SoundButton's key sets the global listener
 * volume to 0 or 1, and MusicButton's key mutes or unmutes the menu and game music sources. Those
 * sources come from PlayerManager's AmbientSoundManager when a PlayerManager exists, otherwise
 * from an AudioSource on the object named MainMenu. A missing source is skipped.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class SoundMuteSettings : MonoBehaviour 
{
    void Start()
    {
        AudioSource musicSource = null;
        AudioSource gameMusicSource = null;

        if (ObscuredPrefs.GetInt(SoundButton.SOUND_MUTE_KEY, 0) == 1)
            AudioListener.volume = 0;
        else
            AudioListener.volume = 1;
        

        // set music speaker
        if (PlayerManager.exists)
        {
            AmbientSoundManager ambientSound = PlayerManager.instance.GetComponent<AmbientSoundManager>();
            if (ambientSound != null)
            {
                musicSource = ambientSound.menuMusicSource;
                gameMusicSource = ambientSound.gameMusicSource;
            }
            else
                DDebug.LogError("No AmbientSourceManager so mute cannot be done");
        }
        else
        {
            GameObject main = GameObject.Find("MainMenu");
            if (main != null)
            {
                musicSource = main.GetComponent<AudioSource>();
                if (musicSource != null)
                {
                    // With ignoreListenerVolume set, a global volume of 0 from the sound mute does
                    // not silence this menu music; only its own mute flag controls it.
                    musicSource.ignoreListenerVolume = true;
                }
            }
        }

        if (musicSource != null)
        {
            if (ObscuredPrefs.GetInt(MusicButton.MUSIC_MUTE_KEY, 0) == 1)
            {
                musicSource.mute = true;
            }
            else
            {
                musicSource.mute = false;
            }
        }

        if (gameMusicSource != null)
        {
            if (ObscuredPrefs.GetInt(MusicButton.MUSIC_MUTE_KEY, 0) == 1)
            {
                gameMusicSource.mute = true;
            }
            else
            {
                gameMusicSource.mute = false;
            }

        }
    }
}
