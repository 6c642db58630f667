/*
 * Loads audio clips by name from one asset bundle, caches them, and assigns them to AudioSources,
 * running an optional callback once a clip is set. The most recently awakened instance is exposed
 * statically. A source passed with a callback is remembered so that PlayOnLoaded can play it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;

public class AudioLoader : MonoBehaviour
{
    public static AudioLoader ActiveInstance { get; private set; }

    public List<string> allSounds;

    public string bundleName;

    AudioSource soundToPlay;

    private void Awake()
    {
        ActiveInstance = this;
    }

    private Dictionary<string, AudioClip> loadedSounds = new Dictionary<string, AudioClip>();


    List<string> loadingSounds = new List<string>();

    IEnumerator LoadSound(string soundName)
    {
        // A name that is already loading or loaded starts no second load. If the asset comes back
        // null, the name stays in loadingSounds and no clip is cached.
        if (loadingSounds.Contains(soundName) || loadedSounds.ContainsKey(soundName))
        {
            yield break;
        }

        loadingSounds.Add(soundName);

        AssetBundleLoadAssetOperation loadAssetOp = AssetBundleManager.LoadAssetAsync(bundleName, soundName, typeof(AudioClip));

        while (!loadAssetOp.IsDone())
            yield return null;

        AudioClip sound = loadAssetOp.GetAsset<AudioClip>();

        if (sound != null)
        {
            loadingSounds.Remove(soundName);
            loadedSounds.Add(soundName, sound);
        }
    }

    public void LoadAndSetSound(AudioSource audioSource, string soundName, Action onLoaded = null)
    {
        // The coroutine runs up to its first yield before SetSound is called. A cached clip is
        // therefore assigned at once, while a new one is waited for.
        StartCoroutine(LoadSound(soundName));
        SetSound(audioSource, soundName, onLoaded);
    }

    public void SetSound(AudioSource audioSource, string soundName, Action onLoaded = null)
    {
        // When the clip is missing, a coroutine polls every frame and calls SetSound again once it
        // arrives. The check below fails on this call, so the callback runs only once.
        if (!loadedSounds.ContainsKey(soundName))
        {
            StartCoroutine(WaitForSoundToBeLoaded(audioSource, soundName, onLoaded));
        }

        if (loadedSounds.ContainsKey(soundName))
        {
            audioSource.clip = loadedSounds[soundName];

            if (onLoaded != null)
            {
                // Only sources set with a callback are remembered, and each such call replaces the
                // previous one.
                soundToPlay = audioSource;
                onLoaded.Invoke();
            }
        }
    }

    IEnumerator WaitForSoundToBeLoaded(AudioSource audioSource, string soundName, Action onLoaded)
    {
        while (!loadedSounds.ContainsKey(soundName))
            yield return null;

        SetSound(audioSource, soundName, onLoaded);
    }

    private void OnDestroy()
    {
        ActiveInstance = null;

        // Cached clips are dropped when this loader is destroyed.
        loadedSounds.Clear();
        loadingSounds.Clear();
    }

    public void PlayOnLoaded()
    {
        PlaySound(soundToPlay);
    }

    void PlaySound(AudioSource audioSource)
    {
        if (audioSource != null)
        {
            audioSource.Play();
        }
    }
}
