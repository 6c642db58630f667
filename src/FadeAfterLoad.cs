/*
 * Keeps a splash overlay alive across scene loads. On each load of a scene other than
 * thisLevelName, it waits 0.35 seconds, runs fade actions on its panel and on textureToFade, then
 * destroys itself when the panel sequence ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;
using DeltaDNA;

public class FadeAfterLoad : MonoBehaviour {
	public GameObject textureToFade;
	public string thisLevelName = "MiniSplashScene";

	void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);

		SceneManager.sceneLoaded += LevelLoadedCallback;
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= LevelLoadedCallback;
	}

	private void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
	{
		if(!UnityHelpers.SceneHelpers.IsCurrentScene(thisLevelName))
		{
			Delayed.Call(0.35f, () =>
			{
				new Sequence(new FadeUIPanelTo(0, 1), new Call(() =>
				{
					Destroy(gameObject);
				})).Start(gameObject);
				new FadeUITextureTo(0, 1).Start(textureToFade);
			});  
		}
	}
}
