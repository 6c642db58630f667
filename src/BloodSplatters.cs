/*
 * Shows a random blood splatter widget whenever a health value arrives on the
 * "CurrentHealthForBloodSplatter" event, and fades all splatters out every frame.
 */
using UnityEngine;

public class BloodSplatters : MonoBehaviour {

	[SerializeField]
	private UIWidget[] splatters;

	const float fadeSpeed = 0.7f;

	static int showAnimHash = Animator.StringToHash("Show");
	
	void Awake()
	{	
		EvtBase<EvtDelegate<float>>.Register("CurrentHealthForBloodSplatter", Show);
	}
	
	void OnDestroy()
	{
		EvtBase<EvtDelegate<float>>.Unregister("CurrentHealthForBloodSplatter", Show);
	}

	void Show(float health)
	{
		UIWidget widget = splatters[UnityEngine.Random.Range(0, splatters.Length)];
		widget.gameObject.SetActive(true);
		// Lower health gives a stronger splatter, capped at 0.8: health 0.6 gives 0.6 and health
		// 0.3 gives 0.8. Fading at 0.7 per second clears a 0.8 splatter in about 1.1 seconds.
		widget.alpha = Mathf.Min(1.2f - health, 0.8f);
	}

	void Update()
	{
		for(int i = 0; i < splatters.Length; i++)
		{
			if(splatters[i].alpha > 0)
				splatters[i].alpha -= Time.smoothDeltaTime * fadeSpeed;
		}
	}
}
