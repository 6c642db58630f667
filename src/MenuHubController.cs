/*
 * Drives the hub menu. The menu button toggles between showing and hiding it, while the listed
 * buttons, the close button, the close-hub event and Escape hide it; Escape only works while the
 * top bar is visible and back is not blocked. Showing sets the animator's Shown flag, activates
 * the button widget and blocks popups. Hiding clears the flag and unblocks at once, then
 * deactivates the widget after the current animation state's length has elapsed.
 */
using System.Collections;
using UnityEngine;
using UnityHelpers;

public class MenuHubController : MonoBehaviour
{
    public static string CLOSE_HUB_EVENT_NAME = "closeHubEvent";

    public static MenuHubController Instance;

    [SerializeField]
    private UIButtonDelegate menuButton;
    [SerializeField]
    private UIWidget buttonsWidget;
    [SerializeField]
    private UIButtonDelegate[] buttons;
    [SerializeField]
    private UIButtonDelegate closeButton;

    private bool menuShown;
    private Animator anim;

    public static bool BlockSystemBackbutton;

    public static UIButtonDelegate MenuButton
    {
        get { return Instance.menuButton; }
    }

    public static UIButtonDelegate[] MenuButtons
    {
        get { return Instance.buttons; }
    }

    private Coroutine DeactivationCoroutine;

    private void Awake()
    {
        Instance = this;
        anim = GetComponent<Animator>();
        EvtBase<EvtDelegate>.Register(CLOSE_HUB_EVENT_NAME, HideMenu);

        foreach (UIButtonDelegate upperButton in buttons)
        {
            upperButton.onClickHandler = HideMenu;
        }

        menuButton.onClickHandler = () =>
        {
            if (menuShown)
            {
                HideMenu();
            }
            else
            {
                ShowMenu();
            }
        };

        closeButton.onClickHandler = HideMenu;
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister(CLOSE_HUB_EVENT_NAME, HideMenu);
        Instance = null;
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && TopBarAlpha.IsVisible && !BlockSystemBackbutton)
        {
            Instance.HideMenu();
        }
    }

    void ShowMenu()
    {
        // Stopping a pending deactivation keeps a hide that began just before this show from
        // switching the buttons off when its wait ends.
        if (DeactivationCoroutine != null)
            StopCoroutine(DeactivationCoroutine);
        anim.SetBool("Shown", true);
        buttonsWidget.gameObject.SetActive(true);
		if (UserPreferences.FirstUpgradeDone)
			MenuTutorialStep.Instance.HideAll();
        menuShown = true;
        PopupCanvasBlocker.Block();
    }

    void HideMenu()
    {
        anim.SetBool("Shown", false);
		if (UserPreferences.FirstUpgradeDone)
			MenuTutorialStep.Instance.HideAll();
        DeactivationCoroutine = StartCoroutine(DeactivateMenuObjects());
        PopupCanvasBlocker.Unblock();
    }

    IEnumerator DeactivateMenuObjects()
    {
        // menuShown stays true until this point, so pressing the menu button during the hide
        // animation calls HideMenu again rather than ShowMenu.
        yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
        buttonsWidget.gameObject.SetActive(false);
        menuShown = false;
    }
}
