using UnityEngine;
using UnityHelpers;


public class SimpleMonit : AbstractPopup
{
	#region Fields
	[SerializeField] protected UILabel title;
	[SerializeField] protected UILabel message;
#if UNITY_EDITOR
	[SerializeField] protected UIButton okButton;
#endif
	public AnimationClip animationClip;

	private string _currTitle;
	#endregion

	protected virtual void Awake()
 	{
		DontReport("SimpleMonit");		
		DontReport("ConfirmMonit");
	}


	#region Getter Setters
	public void SetTitle(string text) {
		if (title != null) {
            if (string.IsNullOrEmpty(text))
            {
                SetDefaultTitle();
            }
            else
            {
                title.text = text.ToUpper();
                _currTitle = text;
            }
		}
	}

	public void SetMessage(string text) {
		if (message != null) {
            if (string.IsNullOrEmpty(text))
            {
                SetDefaultMessage();
            }
            else
            {
                message.text = text;
            }
		}
	}
	#endregion

	#region AbstractPopup Implementation
	protected virtual void ShowPopup()
	{
		if (animationClip != null)
		{
			UIClipAnimation clipAnimation = gameObject.SafeComponent<UIClipAnimation>();
			clipAnimation.SetAnimationParams(animationClip, gameObject);
			clipAnimation.OnFinished = delegate()
			{
				gameObject.SetActive(true);
				NGUIHelpers.RefreshPanelForGameObject(gameObject);
				OnIntroFinish();
			};
			clipAnimation.Play();
		}
		else
		{
			gameObject.SetActive(true);
			NGUIHelpers.RefreshPanelForGameObject(gameObject);
			OnIntroFinish();
		}
	}

	public virtual void Show() {
		if (! base.Show()) {
			return;
		}
		ShowPopup();
		SetDefaultTitle();
		SetDefaultMessage();
	}

	public virtual void Show(string title, string message, bool queue = false) {
        if (!base.Show(queue, title, message, queue))
        {
			return;
		}
		ShowPopup();
		SetMessage(message);
		SetTitle(title);
	}

	public override void Hide()
	{
		if (animationClip != null)
		{
			UIClipAnimation clipAnimation = gameObject.SafeComponent<UIClipAnimation>();
			clipAnimation.SetAnimationParams(animationClip, gameObject, 0, 1.2f, false);
			clipAnimation.OnFinished = delegate()
			{
				gameObject.SetActive(false);
				SetDefaultTitle();
				NGUIHelpers.RefreshPanelForGameObject(gameObject);
				OnOutroFinish();
			};
			clipAnimation.Play();
		}
		else
		{
			gameObject.SetActive(false);
			SetDefaultTitle();
			NGUIHelpers.RefreshPanelForGameObject(gameObject);
			OnOutroFinish();
		}
	}

    protected override void OnIntroFinish()
    {
        ReportPopupToAnalytics(_currTitle);
    }

    protected override void OnOutroFinish()
    {
        ReportPopupClosedToAnalytics(_currTitle);

        UnregisterThisPopupDisplayed();
        ShowQueuedPopupIfNeeded();
    }

    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null && showParams.Length == 3)
        {
            Show(showParams[0] as string, showParams[1] as string, (bool)showParams[2]);
        }
    }

    private void SetDefaultTitle()
    {        
        SetTitle(Localization.Get("InfoPopupHeader"));
    }

    private void SetDefaultMessage()
    {
        SetMessage(Localization.Get("operationInProgressDescription"));
    }
	#endregion
}
