/*
 * Drives a multiplayer test screen through the MultiplayerMatch singleton and "pvp." events. Find
 * Match starts FindMatch, which calls StartQuickPlayGame every second until OnMatchStarted clears
 * isSearching. "pvp.opponentFound" reveals the ready button and decides which of host and guest is
 * the local player. "pvp.matchStarted" runs a 10-second countdown, after which targets appear on a
 * schedule set by the host's game time. While the match status is playing, each click or touch
 * spawns a bullet locally and sends a PlayerShootPackage, and incoming packages spawn the
 * opponent's bullets. ResetUi returns everything to the pre-search state and stops every running
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System;

public class MultiplayerTestUi : MonoBehaviour
{
    public UILabel statusLabel;
    public UILabel messageLabel;
    public UILabel hostTimerLabel;

    public GameObject host;
    public GameObject guest;

    public Animator shootingRange;

    public UIButtonDelegate readyButton;
    public UIButtonDelegate findMatchButton;
    public UIButtonDelegate leaveMatchButton;

    public GameObject bullet;
    public Camera uiCamera;

    GameObject localPlayer;
    GameObject opponent;

    MultiplayerMatch match;

    bool isSearching;

    /// <summary>
    /// Trigger hashes for the four target animations, computed once and fired in this order by
    /// ShowShootingTargets before wrapping back to the first.
    /// </summary>
    int[] showTargetAnimHashes = 
    {
        Animator.StringToHash("ShowTargetA"),
        Animator.StringToHash("ShowTargetB"),
        Animator.StringToHash ("ShowTargetC"),
        Animator.StringToHash ("ShowTargetD"),
    };

    void Start()
    {
        match = MultiplayerMatch.Instance;

        readyButton.onClickHandler = OnReadyButtonClicked;
        findMatchButton.onClickHandler = OnFindMatchButtonClicked;
        leaveMatchButton.onClickHandler = OnLeaveMatchButtonClicked;

        ResetUi();

        EvtBase<EvtDelegate>.Register("pvp.opponentFound", OnOpponentFound);
        EvtBase<EvtDelegate>.Register("pvp.matchStarted", OnMatchStarted);
        EvtBase<EvtDelegate>.Register("pvp.matchCanceled", OnMatchCanceled);
        EvtBase<EvtDelegate>.Register("pvp.matchEnded", OnMatchEnded);
        // Every handler registered here is removed in OnDestroy, so the event bus never calls into
        // a destroyed component.
        EvtBase<EvtDelegate<PlayerShootPackage>>.Register("pvp.packageReceivedEvent", OnPlayerShootPackageReceived);
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister("pvp.opponentFound", OnOpponentFound);
        EvtBase<EvtDelegate>.Unregister("pvp.matchStarted", OnMatchStarted);
        EvtBase<EvtDelegate>.Unregister("pvp.matchCanceled", OnMatchCanceled);
        EvtBase<EvtDelegate>.Unregister("pvp.matchEnded", OnMatchEnded);
        EvtBase<EvtDelegate<PlayerShootPackage>>.Unregister("pvp.packageReceivedEvent", OnPlayerShootPackageReceived);
    }

    void Update()
    {
        PrintMatchStatusLog();

        Shooting();
    }

    void PrintMatchStatusLog()
    {
        // Only connecting and idle are checked on MatchStatus; every other status counts as being
        // in a match and is described by OngoingMatchStatus instead.
        if (match.MatchStatus == MultiplayerMatch.Status.connecting)
        {
            statusLabel.text = "Connecting";
        }
        else if (match.MatchStatus == MultiplayerMatch.Status.idle)
        {
            statusLabel.text = "Idle";
        }
        else
        {
            if (match.OngoingMatchStatus == MultiplayerMatch.OngoingMatchDetailedStatus.playing)
            {
                statusLabel.text = "playing";
            }
            else if (match.OngoingMatchStatus == MultiplayerMatch.OngoingMatchDetailedStatus.pinging)
            {
                statusLabel.text = "Pinging opponent";
            }
            else if (match.OngoingMatchStatus == MultiplayerMatch.OngoingMatchDetailedStatus.startCountdown)
            {
                statusLabel.text = "Start countdown";
            }
            else
            {
                statusLabel.text = "Wait for player to ready up";
            }
        }
    }

    /// <summary>
    /// localPlayer is assigned only in OnOpponentFound, so shooting relies on that event having
    /// fired before the status becomes playing.
    /// </summary>
    void Shooting()
    {
        if (match.OngoingMatchStatus == MultiplayerMatch.OngoingMatchDetailedStatus.playing)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 screenPoint = uiCamera.WorldToScreenPoint(localPlayer.transform.position);
                // Using the local player's screen depth puts the destination in the same plane as
                // the player, so the bullet travels flat across the screen.
                Vector3 destination = uiCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));

                PlayerShootPackage package = new PlayerShootPackage();
                CreateBullet(localPlayer.transform.position, destination);
                package.bulletOrigin = localPlayer.transform.position;
                package.bulletDirection = destination;
                match.SendDataPackage(package, false);
            }

            if (Input.touchCount > 0)
            {
                Touch t = Input.GetTouch(0);
                if (t.phase == TouchPhase.Began)
                {
                    Vector3 screenPoint = uiCamera.WorldToScreenPoint(localPlayer.transform.position);
                    Vector3 destination = uiCamera.ScreenToWorldPoint(new Vector3 (t.position.x, t.position.y, screenPoint.z));
                    PlayerShootPackage package = new PlayerShootPackage();
                    CreateBullet(localPlayer.transform.position, destination);
                    package.bulletOrigin = localPlayer.transform.position;
                    package.bulletDirection = destination;
                    match.SendDataPackage(package, false);
                }
            }
        }
    }

    void ResetUi()
    {
        // Stopping all coroutines here ends the FindMatch retry loop, the countdown and the
        // endless target loop together.
        StopAllCoroutines();
        messageLabel.text = String.Empty;
        hostTimerLabel.text = String.Empty;
        isSearching = false;
        leaveMatchButton.gameObject.SetActive(false);
        readyButton.gameObject.SetActive(false);
        findMatchButton.gameObject.SetActive(true);
        hostTimerLabel.gameObject.SetActive(false);
        host.SetActive(false);
        guest.SetActive(false);
        shootingRange.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clones the bullet template with the template's parent and scale, then activates the copy, so
    /// the template object can stay inactive in the scene.
    /// </summary>
    void CreateBullet(Vector3 origin, Vector3 destination)
    {
        Transform testBulletTransform = GameObject.Instantiate(bullet).GetComponent<MultiplayerTestBullet>().transform;
        testBulletTransform.parent = bullet.transform.parent;
        testBulletTransform.localScale = bullet.transform.localScale;
        testBulletTransform.position = origin;
        testBulletTransform.GetComponent<MultiplayerTestBullet>().destination = destination;
        testBulletTransform.gameObject.SetActive(true);
    }

    void OnPlayerShootPackageReceived(PlayerShootPackage package)
    {
        CreateBullet(package.bulletOrigin, package.bulletDirection);
    }

    void OnMatchEnded()
    {
        ResetUi();
    }

    void OnMatchCanceled()
    {
        // While FindMatch is still retrying, a cancel leaves the search UI and the retry loop
        // running.
        if (!isSearching)
        {
            ResetUi();
        }
    }

    void OnMatchStarted()
    {
        // Clearing the flag lets FindMatch leave its loop at its next wake-up, one second later at
        // most.
        isSearching = false;
        host.SetActive(true);
        guest.SetActive(true);
        leaveMatchButton.gameObject.SetActive(true);
        hostTimerLabel.gameObject.SetActive(true);
        StartCoroutine(PrintStartMessage());
    }

    void OnOpponentFound()
    {
        readyButton.gameObject.SetActive(true);
        // The host controls the host object and the guest controls the guest object; opponent
        // always gets the other one.
        localPlayer = match.IsHost ? host : guest;
        opponent = !match.IsHost ? host : guest;
    }

    void OnReadyButtonClicked()
    {
        readyButton.gameObject.SetActive(false);
        Evt.Dispatch("pvp.playerIsReadyToPlay");
    }

    void OnFindMatchButtonClicked()
    {
        StartCoroutine(FindMatch());
        findMatchButton.gameObject.SetActive(false);
    }

    void OnLeaveMatchButtonClicked()
    {
        match.LeaveMatch();
        ResetUi();
        leaveMatchButton.gameObject.SetActive(false);
    }

    IEnumerator FindMatch()
    {
        WaitForSeconds wait = new WaitForSeconds(1);
        isSearching = true;
        // StartQuickPlayGame is called again every second for as long as isSearching stays true.
        while (isSearching)
        {
            MultiplayerMatch.Instance.StartQuickPlayGame();
            yield return wait;
        }
    }

    IEnumerator PrintStartMessage()
    {
        float counter = 10;
        messageLabel.gameObject.SetActive(true);
        while (counter > 0)
        {
            // The label shows the raw float as it counts down by frame time, so it changes every
            // frame. The last value it shows can be slightly below zero before "Go!" replaces it.
            counter -= Time.deltaTime;
            messageLabel.text = counter.ToString();
            yield return null;
        }
        messageLabel.text = "Go!";
        shootingRange.gameObject.SetActive(true);
        StartCoroutine(ShowShootingTargets());
        yield return new WaitForSeconds(1);
        messageLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// The loop never ends by itself; only ResetUi's StopAllCoroutines, or the object being
    /// disabled, stops it.
    /// </summary>
    IEnumerator ShowShootingTargets()
    {
        int currentTarget = 0;
        float nextTargetTime = 10;
        while (true)
        {
            hostTimerLabel.text = match.HostGameTime.ToString();
            // Targets follow match.HostGameTime rather than local time. The first fires after 10
            // seconds, then one every 3 seconds: A at 10, B at 13, C at 16, D at 19, then A again
            // at 22. If host time is already well past nextTargetTime, one trigger fires per frame
            // until the schedule catches up.
            if (match.HostGameTime > nextTargetTime)
            {
                shootingRange.SetTrigger(showTargetAnimHashes[currentTarget]);
                nextTargetTime += 3;
                currentTarget++;
                if (currentTarget >= showTargetAnimHashes.Length)
                {
                    currentTarget = 0;
                }
            }
            yield return null;
        }
    }
}
