/*
 * Runs a story popup that the animator shows and hides, in two modes: a labelled button that runs
 * a callback and then hides, or a tap anywhere to close that can also run a callback first. Show
 * blocks the system back button and activates the object; Hide clears the animator flags, and a
 * coroutine waits for the Hidden state before it unblocks the back button and deactivates the
 * object. PopupLoader can replay a queued call through ShowDequeuedPopup.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Handles storyMonit.prefab.
/// </summary>
public class StoryPopup : AbstractPopup
{
    [SerializeField]
    private UIButtonDelegate _Button;
    [SerializeField]
    private UILabelExt _ButtonText;
    [SerializeField]
    private UIButtonDelegate _CloseButton;
    [SerializeField]
    private UIButtonDelegate _TapToCloseButton;
    [SerializeField]
    private Animator tapToContinueAnimator;
    [SerializeField]
    private UILabelExt _Title;
    [SerializeField]
    private UILabelExt _Description;

	Animator anim;
    /// <summary>
    /// Instance reference
    /// </summary>
	public static StoryPopup Instance;

    int showAnimHash = Animator.StringToHash("Show");
    int showButtonAnimHash = Animator.StringToHash("ShowButton");

    void Awake()
	{
		// Instance holds whichever popup woke last.
		Instance = this;
		anim = GetComponent<Animator>();
		_CloseButton.onClickHandler = Hide;
	}

	/// <summary>
	/// Shows storyMonit popup with given text and optionally button that executes action on click and then closes.
	/// </summary>
	/// <param name="titleKey">Title key.</param>
	/// <param name="descriptionKey">Description key.</param>
	/// <param name="hasButton">If set to <c>true</c> has button.</param>
	/// <param name="onClick">On click.</param>
	/// <param name="buttonTextKey">Button text key.</param>
	/// <param name="titleString">Title string.</param>
	/// <param name="descriptionString">Description string.</param>
	public void Show(string titleKey, string descriptionKey, bool hasButton = false, UIButtonDelegate.UIDelegate onClick = null, string buttonTextKey = "", string titleString = "", string descriptionString = "")
    {
		MenuHubController.BlockSystemBackbutton = true;

        gameObject.SetActive(true);

		// Localized text may hold a {0} placeholder, which is replaced by the matching string;
		// with the default empty strings the placeholder is simply removed.
		_Title.text = Localization.Get(titleKey).Replace("{0}", titleString);
		_Description.text = Localization.Get(descriptionKey).Replace("{0}", descriptionString);
        // Clearing first keeps handlers from an earlier Show from piling up, since the tap branch
        // below appends Hide with +=.
        _TapToCloseButton.onClickHandler = null;

        // With no button, a given callback runs on tap, followed by the Hide added below.
        if (onClick != null && !hasButton)
        {
            _TapToCloseButton.onClickHandler = onClick;
        }

        // A button needs a callback; hasButton with a null onClick falls through to the
        // tap-to-close branch.
        if (hasButton && onClick != null)
        {
            tapToContinueAnimator.SetBool(showAnimHash, false);
            _CloseButton.gameObject.SetActive(true);

            // An empty key keeps whatever text the button label already had.
            if (!string.IsNullOrEmpty(buttonTextKey))
            {
                _ButtonText.text = Localization.Get(buttonTextKey);
            }

            anim.SetBool(showButtonAnimHash, true);
            // The callback runs before Hide starts, so it sees the popup still open.
            _Button.onClickHandler = delegate
            {
                onClick();
                Hide();
            };
        }
        else
        {
            tapToContinueAnimator.SetBool(showAnimHash, true);
            _CloseButton.gameObject.SetActive(false);
            _TapToCloseButton.onClickHandler += Hide;
            anim.SetBool(showAnimHash, true);
        }
	}

	/// <summary>
	/// Hides the storyMonit popup.
	/// </summary>
	public override void Hide()
	{
		tapToContinueAnimator.SetBool(showAnimHash, false);
		anim.SetBool(showAnimHash, false);
        anim.SetBool(showButtonAnimHash, false);
        // The coroutine needs the object to be active, and it keeps running until the animator's
        // base layer reports a state named Hidden.
        StartCoroutine(WaitForAnimToEnd());
	}

	IEnumerator WaitForAnimToEnd()
	{
		while (!anim.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
		{
			yield return null;
		}
		MenuHubController.BlockSystemBackbutton = false;
		gameObject.SetActive(false);
	}


    /// <summary>
    /// Called by PopupLoader after dequeueing popup.
    /// </summary>
    /// <param name="showParams">Show parameters.</param>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        // Only a five-element array is used, so title and description strings cannot be passed
        // this way, and arrays of any other length are ignored. The casts throw if an element has
        // a different type.
        if (showParams != null && showParams.Length == 5)
        { 
            Show(
                (string) showParams[0],
                (string) showParams[1],
                (bool) showParams[2],
                (UIButtonDelegate.UIDelegate) showParams[3],
                (string) showParams[4]
            );
        }
    }
}
