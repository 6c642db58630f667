/*
 * Shows a full-screen UITexture by tweening its alpha with LeanTween, keeping it disabled and
 * scaled to zero until a fade is started.
 */
using UnityEngine;

public class FadeTexture : MonoBehaviour {
	public Color color;

	UITexture texture;

	// Use this for initialization
	void Start () {
		texture = gameObject.GetComponent<UITexture>();
		texture.color = color;
		texture.enabled = false;
		// Zero scale keeps the texture invisible even if something re-enables it before a fade
		// begins.
		texture.gameObject.transform.localScale = Vector3.zero;
	}
	
	public void StartFadeIn(){
		UITexture tex = gameObject.GetComponent<UITexture>();
		tex.enabled = true;
		// Scaling by 10000 on x and y stretches the texture far enough to cover the whole view
		// during the fade.
		tex.gameObject.transform.localScale = new Vector3(10000,10000,1);
		LeanTween.value(gameObject,setAlpha,tex.alpha,1f,1f);
	}

	public void StartFadeOut(){
		UITexture tex = gameObject.GetComponent<UITexture>();
		tex.enabled = true;
		tex.gameObject.transform.localScale = new Vector3(10000,10000,1);
		LeanTween.value(gameObject,setAlpha,tex.alpha,0f,.5f);
		// The half-second delay matches the fade-out tween, so the texture is disabled only once
		// its alpha reaches zero.
		LeanTween.delayedCall(gameObject,.5f,disableTexture);
	}

	void setAlpha(float alpha){
		texture.alpha = alpha;
	}

	void disableTexture(){
		texture.enabled = false;
	}
}
