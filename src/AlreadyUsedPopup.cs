/*
 * Popup that fades its UIPanel in over 0.25 seconds on Show and fades out on Hide, deactivating
 * once the fade ends; its button closes it.
 */
using UnityEngine;
using UnityHelpers;

public class AlreadyUsedPopup : MonoBehaviour
{
	public GameObject button;

	private UIPanel panel;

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

		// Without a UIPanel the popup appears at once with no fade.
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
			// Alpha is forced to 1, so the fade-out starts from full visibility even if the
			// fade-in is still running.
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
	}

	private bool UpdateView()
	{
		button.SafeComponent<UIButtonDelegate>().onClickHandler = OnClick;
		return true;
	}

	void OnClick()
	{
		Hide();
	}
}
