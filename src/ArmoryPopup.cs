/*
 * Popup that fades its UIPanel in over 0.25 seconds on Show and out on Hide, deactivating once the
 * fade ends; the buy button closes it. Each Hide also dispatches the closeArmoryPopup event.
 */
using UnityEngine;
using UnityHelpers;

public class ArmoryPopup : MonoBehaviour
{
	public GameObject buyButton;
	UIPanel panel;

	private void Awake()
	{
		panel = GetComponent<UIPanel>();
	}

	public void Show()
	{
		gameObject.SetActive(true);

		if (UpdateView() == false)
		{
			gameObject.SetActive(false);
			return;
		}

		if (panel)
		{
			panel.alpha = 0.0f;
			FadeUIPanelTo a1 = new FadeUIPanelTo(1.0f, 0.25f);
			a1.Start(gameObject);
		}
	}

	public void Hide()
	{
		if (panel)
		{		
			panel.alpha = 1.0f;
			FadeUIPanelTo a1 = new FadeUIPanelTo(0.0f, 0.25f);
			Call c1 = new Call(() =>
			{
				gameObject.SetActive(false);
            });
			Sequence seq = new Sequence(a1, c1);
			seq.Start(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}

		// The event fires as soon as the fade-out starts, before the object is deactivated.
		Evt.Dispatch("closeArmoryPopup");
	}

	private bool UpdateView()
	{
		// The buy button only closes the popup; no purchase happens in this class.
		buyButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnClickBuy;
		return true;
	}
	
	void OnClickBuy()
	{
		Hide();
	}
}
