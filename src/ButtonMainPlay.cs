/*
 * Until the player has pressed play once, it disables originalComponent and routes clicks to Play.
 * Play stores the first-play flag, resets the score, re-enables originalComponent and loads
 * sceneName if one is set. Once the flag is stored, OnEnable leaves originalComponent on and turns
 * off the message component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

public class ButtonMainPlay : MonoBehaviour 
{
	public MonoBehaviour originalComponent;
	public string sceneName = string.Empty;

	private void OnEnable()
	{
		if (IsPlayed())
		{
			originalComponent.enabled = true;

			if (gameObject.GetComponent<UIButtonMessageParam>() != null)
			{
				gameObject.GetComponent<UIButtonMessageParam>().enabled = false;
			}
		} 
		else 
		{
			originalComponent.enabled = false;

			UIButtonMessageParam onClick = gameObject.SafeComponent<UIButtonMessageParam>();
			onClick.enabled = true;
			
			onClick.target = gameObject;
			// The message target is this component's own type name with the method Play.
			onClick.componentName = GetType().Name;
			onClick.functionName = "Play";
		}
	}

	public void Play()
	{
		SetPlayed();

		if (ScoreManager.Instance != null)
		{
			ScoreManager.Instance.Reset(false);
		}

		originalComponent.enabled = true;

		if (!string.IsNullOrEmpty(sceneName))
		{
			SceneManager.LoadScene(sceneName);
		}
	}
	
	void SetPlayed()
	{
		// Stores 1 under playedFirstTime and saves at once, so the flag outlasts the session.
		Galnovia.PersistentData.SetInt("playedFirstTime", 1, false);
		Galnovia.PersistentData.Save();
	}
	
	bool IsPlayed()
	{
		// Any stored value above 0 counts as played; the default of 0 means first run.
		return Galnovia.PersistentData.GetInt("playedFirstTime", 0, Galnovia.PersistentData.StartTrackMode.notEncrypted) > 0;
	}	
}
