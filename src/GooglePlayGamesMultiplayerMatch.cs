/*
 * Runs a two-player real-time match over Google Play Games: it asks for a quick-match room, then
 * drives one coroutine through a fixed sequence of phases (hello, ready-up, ping, level load,
 * synchronized start, play). The platform calls back into the RealTimeMultiplayerListener methods.
 * These choose the host, start the phase coroutine, and decode incoming byte packages by their
 * first byte. A decoded package either sets a flag here directly or is re-dispatched on
 * EVENT_PACKAGE_RECEIVED. The phase coroutines poll flags set by these callbacks and by local game
 * events. Disconnects and failed connections call LeaveMatch, and once the room is reported left,
 * ResetState clears the flags, stops every coroutine and returns to idle.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class GooglePlayGamesMultiplayerMatch : MultiplayerMatch, RealTimeMultiplayerListener
{
    /// <summary>
    /// Set from GetSelf when the room connects and cleared by ResetState; OnPingReceived compares
    /// its hashed participant id with a ping's sender to tell this side's returning pings from the
    /// opponent's.
    /// </summary>
    private Participant localPlayer;

    /// <summary>
    /// Replaced by a fresh instance on each reset. The host waits for its IsValid before the start
    /// countdown and reads Ping.Seconds both for the start delay and for the time sync packages.
    /// </summary>
    private MultiplayerPing ping;

    /// <summary>
    /// Set by the ReadyToPlayPackage event handler; WaitForPlayersToReadyUp leaves its loop only
    /// when this is true and the local ready package has gone out.
    /// </summary>
    private bool opponentIsReady;

    /// <summary>
    /// Set when EVENT_LOCAL_PLAYER_IS_READY fires, which is only listened for while
    /// WaitForPlayersToReadyUp runs.
    /// </summary>
    private bool playerIsReady;

    /// <summary>
    /// Set when EVENT_LEVEL_LOADED fires during WaitForPlayersToLoadLevel.
    /// </summary>
    private bool playerLoadedLevel;

    /// <summary>
    /// Set directly by OnLevelLoadedPackageReceived rather than through an event registration, so
    /// an opponent package that arrives during an earlier phase still counts.
    /// </summary>
    private bool opponentLoadedLevel;

    /// <summary>
    /// Client-only start gate: true after each reset and cleared by OnStartRequested once the
    /// host's start delay has elapsed.
    /// </summary>
    private bool waitForMatchToStart;

    void Awake()
    {
        MatchStatus = MultiplayerMatch.Status.idle;

        // Package constructors read this shared instance to fill in their sender id.
        MultiplayerMatch.Instance = this;

        // Status was just set to idle, so this reset dispatches EVENT_MATCH_CANCELED rather than
        // EVENT_MATCH_ENDED.
        ResetState();
    }

    public override void StartQuickPlayGame()
    {
        // Returns at once; the room request runs in a coroutine that does nothing unless the user
        // is signed in and the status is idle.
        StartCoroutine(CreateQuickPlayRoom());
    }

    public override void SendDataPackage(MultiplayerDataPackage package, bool isReliable)
    {
        // The cast to AvailableDataPackages only makes the log entry readable.
        DDebug.Log("SendDataPackage " + (AvailableDataPackages)package.packageTypeId, LogTags.pvp);
        // Broadcasts to all participants, which in a one-opponent room means just that player.
        // Handshake packages go reliably; ping echoes and time syncs go unreliably.
        PlayGamesPlatform.Instance.RealTime.SendMessageToAll(isReliable, package.Serialize());
    }

    public override void LeaveMatch()
    {
        DDebug.Log("LeaveMatch", LogTags.pvp);
        // Only asks the platform to leave; local state is reset later in OnLeftRoom.
        PlayGamesPlatform.Instance.RealTime.LeaveRoom();
    }

    /// <summary>
    /// Returns the flags, timers and opponent to their pre-match values and announces the outcome:
    /// EVENT_MATCH_ENDED if a match was ongoing, otherwise EVENT_MATCH_CANCELED, for example after
    /// a failed connection attempt.
    /// </summary>
    private void ResetState()
    {
        DDebug.Log("Reset multiplayer match status", LogTags.pvp);

        if (MatchStatus == MultiplayerMatch.Status.ongoing)
        {
            Evt.Dispatch(MultiplayerMatch.EVENT_MATCH_ENDED);
        }
        else
        {
            Evt.Dispatch(MultiplayerMatch.EVENT_MATCH_CANCELED);
        }

        // A new ping object drops any measurement from the previous match.
        ping = new MultiplayerPing();

        opponentIsReady = false;
        playerIsReady = false;
        playerLoadedLevel = false;
        opponentLoadedLevel = false;

        IsHost = false;

        localPlayer = null;

        OngoingMatchStatus = MultiplayerMatch.OngoingMatchDetailedStatus.waitForPlayersToReadyUp;

        MatchStatus = MultiplayerMatch.Status.idle;

        // Re-arms the client's start gate for the next match.
        waitForMatchToStart = true;

        LocalGameTime = 0;
        HostGameTime = 0;

        Opponent = null;

        // Stops all coroutines on this component, including the phase sequence (whose Playing loop
        // never ends by itself) and any CreateQuickPlayRoom retry loop. A stopped phase never
        // reaches its own unregister calls, so the handlers are unregistered here instead.
        this.StopAllCoroutines();
        EvtBase<EvtDelegate>.Unregister(MultiplayerMatch.EVENT_LOCAL_PLAYER_IS_READY, OnPlayerIsReady);
        EvtBase<EvtDelegate<ReadyToPlayPackage>>.Unregister(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, OnReadyToPlayPackageReceived);
        EvtBase<EvtDelegate>.Unregister(MultiplayerMatch.EVENT_LEVEL_LOADED, OnLevelLoaded);
    }

    private IEnumerator CreateQuickPlayRoom()
    {
        if (SocialManager.IsSignedIn && MatchStatus == MultiplayerMatch.Status.idle)
        {
            while (true)
            {
                DDebug.Log("CreateQuickPlayRoom", LogTags.pvp);

                // Each attempt sets connecting, then asks for a quick match with exactly one
                // opponent (minimum and maximum both 1) and variant 0, with this object as the
                // listener.
                MatchStatus = MultiplayerMatch.Status.connecting;

                PlayGamesPlatform.Instance.RealTime.CreateQuickGame(1, 1, 0, this);

                // The listener callbacks move the status off connecting: OngoingMatch sets ongoing
                // on success, and ResetState sets idle once the room has been left.
                yield return new WaitWhile(() => { return MatchStatus == MultiplayerMatch.Status.connecting; });

                // Any status other than ongoing is treated as a failed attempt and retried after
                // one second; an ongoing match ends the loop.
                if (MatchStatus != MultiplayerMatch.Status.ongoing)
                    yield return new WaitForSeconds(1);
                else
                    break;
            }
        }
    }

    /// <summary>
    /// Started by OnRoomConnected. Its first statements run before StartCoroutine returns, so the
    /// status is already ongoing when that callback finishes and incoming packages stop being
    /// ignored. The phases are awaited in turn, and the last one, Playing, never finishes, so the
    /// sequence ends only through ResetState.
    /// </summary>
    private IEnumerator OngoingMatch()
    {
        MatchStatus = MultiplayerMatch.Status.ongoing;

        OngoingMatchStatus = MultiplayerMatch.OngoingMatchDetailedStatus.waitForPlayersToReadyUp;

        Evt.Dispatch(MultiplayerMatch.EVENT_OPPONENT_FOUND);

        // Tells the opponent the local user name, which the opponent stores in its Opponent field.
        SendHelloPackage();

        yield return this.WaitForPlayersToReadyUp();
        yield return this.PingOpponent();
        yield return this.WaitForPlayersToLoadLevel();
        yield return this.WaitForGameToStart();
        yield return this.Playing();
    }

    /// <summary>
    /// Once the local player is ready, each side sends a reliable ReadyToPlayPackage every half
    /// second, and stops only after it has sent one and has received the opponent's. Example: if
    /// the local player is ready at 0.0 s and the opponent's package arrives at 1.2 s, packages go
    /// out at the 0.0, 0.5 and 1.0 s ticks, and the loop exits on the 1.5 s check.
    /// </summary>
    private IEnumerator WaitForPlayersToReadyUp()
    {
        var waitForRefreshTick = new WaitForSeconds(0.5f);

        var readyToPlayPackage = new ReadyToPlayPackage();
        var packageSent = false;

        DDebug.Log("WaitForPlayersToReadyUp", LogTags.pvp);

        OngoingMatchStatus = MultiplayerMatch.OngoingMatchDetailedStatus.waitForPlayersToReadyUp;

        EvtBase<EvtDelegate>.Register(MultiplayerMatch.EVENT_LOCAL_PLAYER_IS_READY, OnPlayerIsReady);
        // Binds the typed ReadyToPlayPackage dispatch made by the byte[] overload of
        // OnReadyToPlayPackageReceived to the handler that sets opponentIsReady.
        EvtBase<EvtDelegate<ReadyToPlayPackage>>.Register(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, OnReadyToPlayPackageReceived);

        while (!(packageSent && opponentIsReady))
        {
            if (playerIsReady)
            {
                packageSent = true;

                SendDataPackage(readyToPlayPackage, true);
            }

            yield return waitForRefreshTick;
        }

        // Announced to the rest of the game before the phase's handlers are removed.
        Evt.Dispatch(MultiplayerMatch.EVENT_PLAYERS_ARE_READY);

        DDebug.Log("WaitForPlayersToReadyUp - players are ready", LogTags.pvp);

        EvtBase<EvtDelegate>.Unregister(MultiplayerMatch.EVENT_LOCAL_PLAYER_IS_READY, OnPlayerIsReady);
        EvtBase<EvtDelegate<ReadyToPlayPackage>>.Unregister(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, OnReadyToPlayPackageReceived);
    }

    /// <summary>
    /// Both sides start a ping check, but only the host waits for IsValid, since only the host
    /// reads the value in WaitForGameToStart; the client moves straight on to loading.
    /// </summary>
    private IEnumerator PingOpponent()
    {
        DDebug.Log("PingOpponent", LogTags.pvp);

        OngoingMatchStatus = MultiplayerMatch.OngoingMatchDetailedStatus.pinging;

        ping.CheckPing(this, null);

        if (IsHost)
        {
            DDebug.Log("PingOpponent - waiting for valid ping", LogTags.pvp);

            yield return new WaitUntil(() => { return ping.IsValid; });

            DDebug.Log("PingOpponent - ping is valid", LogTags.pvp);
        }
    }

    /// <summary>
    /// Same pattern as the ready handshake. After EVENT_LEVEL_LOADED, a LevelLoadedPackage is
    /// resent reliably every half second until the opponent's has arrived.
    /// </summary>
    private IEnumerator WaitForPlayersToLoadLevel()
    {
        var waitForRefreshTick = new WaitForSeconds(0.5f);

        var LevelLoadedPackage = new LevelLoadedPackage();
        var packageSent = false;

        DDebug.Log("WaitForPlayersToLoadLevel", LogTags.pvp);

        OngoingMatchStatus = MultiplayerMatch.OngoingMatchDetailedStatus.waitForPlayersToLoadLevel;

        EvtBase<EvtDelegate>.Register(MultiplayerMatch.EVENT_LEVEL_LOADED, OnLevelLoaded);

        while (!(packageSent && opponentLoadedLevel))
        {
            if (playerLoadedLevel)
            {
                packageSent = true;

                SendDataPackage(LevelLoadedPackage, true);
            }

            yield return waitForRefreshTick;
        }

        DDebug.Log("WaitForPlayersToLoadLevel - players are loaded", LogTags.pvp);

        EvtBase<EvtDelegate>.Unregister(MultiplayerMatch.EVENT_LEVEL_LOADED, OnLevelLoaded);
    }

    private IEnumerator WaitForGameToStart()
    {
        OngoingMatchStatus = MultiplayerMatch.OngoingMatchDetailedStatus.startCountdown;

        // The host sends delay = max(1 - Ping.Seconds, 0), then waits 1 + Ping.Seconds itself.
        // With Ping.Seconds = 0.2 the client is told 0.8 s and the host waits 1.2 s; with 1.5 the
        // delay clamps to 0 and the host waits 2.5 s.
        if (IsHost)
        {
            var package = new StartMatchPackage();

            package.delay = Mathf.Max(1f - ping.Ping.Seconds, 0f);

            SendDataPackage(package, true);

            DDebug.Log("Send match started package with " + package.delay + " delay", LogTags.pvp);

            yield return new WaitForSeconds(1f + ping.Ping.Seconds);

            DDebug.Log("Match started", LogTags.pvp);

            Evt.Dispatch(MultiplayerMatch.EVENT_MATCH_STARTED);
        }
        else
        {
            DDebug.Log("Wait for match started package", LogTags.pvp);

            // The client waits until the coroutine started by OnStartMatchPackageReceived clears
            // the gate after the host's delay.
            yield return new WaitWhile(() => { return waitForMatchToStart; });

            DDebug.Log("Match started", LogTags.pvp);

            Evt.Dispatch(MultiplayerMatch.EVENT_MATCH_STARTED);
        }
    }

    /// <summary>
    /// Runs once per frame until ResetState stops it. LocalGameTime advances by unscaled frame
    /// time, so Time.timeScale does not affect it. The host's HostGameTime simply equals its local
    /// time, while the client advances its own estimate each frame and overwrites it when a sync
    /// package arrives.
    /// </summary>
    private IEnumerator Playing()
    {
        var syncCooldownTimer = 0f;

        var syncGameTimerPackage = new SyncGameTimerPackage();

        OngoingMatchStatus = MultiplayerMatch.OngoingMatchDetailedStatus.playing;

        // Starts a fresh ping measurement for the sync packages sent below.
        ping.CheckPing(this, null);

        while (true)
        {
            LocalGameTime += Time.unscaledDeltaTime;

            if (IsHost)
            {
                HostGameTime = LocalGameTime;

                // The timer starts at 0, so the first sync goes out on the first frame with a
                // finished, valid ping, and later ones at least 5 s apart.
                syncCooldownTimer -= Time.unscaledDeltaTime;

                if (!ping.IsPinging && ping.IsValid && syncCooldownTimer < 0f)
                {
                    syncCooldownTimer = 5f;

                    syncGameTimerPackage.hostGameTime = HostGameTime;
                    syncGameTimerPackage.ping = ping.Ping.Seconds;

                    // Sent unreliably; a lost sync is superseded by the next one.
                    SendDataPackage(syncGameTimerPackage, false);
                }
            }
            else
            {
                HostGameTime += Time.unscaledDeltaTime;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Client side: keeps the start gate closed for the host-supplied delay, e.g. 0.8 s, then opens
    /// it for WaitForGameToStart.
    /// </summary>
    private IEnumerator OnStartRequested(float delay)
    {
        yield return new WaitForSeconds(delay);

        waitForMatchToStart = false;
    }

    /// <summary>
    /// The name goes into the package's opponent field because, on the receiving side, it describes
    /// the opponent.
    /// </summary>
    private void SendHelloPackage()
    {
        var package = new HelloPackage();

        package.opponent.name = Social.localUser.userName;

        SendDataPackage(package, true);
    }

    #region RealTimeMultiplayerListener

    void RealTimeMultiplayerListener.OnLeftRoom()
    {
        DDebug.Log("OnLeftRoom", LogTags.pvp);

        // ResetState clears the match state and stops the match coroutines.
        ResetState();
    }

    void RealTimeMultiplayerListener.OnParticipantLeft(Participant participant)
    {
        DDebug.Log("OnParticipantLeft", LogTags.pvp);

        // With only two players, one leaving leaves nobody to play against, so this side leaves
        // too.
        LeaveMatch();
    }

    void RealTimeMultiplayerListener.OnPeersConnected(string[] participantIds)
    {
        // Only logged; the match flow starts from OnRoomConnected.
        DDebug.Log("OnPeersConnected: " + string.Join(", ", participantIds), LogTags.pvp);
    }

    void RealTimeMultiplayerListener.OnPeersDisconnected(string[] participantIds)
    {
        DDebug.Log("OnPeersDisconnected: " + string.Join(", ", participantIds), LogTags.pvp);

        LeaveMatch();
    }

    void RealTimeMultiplayerListener.OnRoomConnected(bool success)
    {
        DDebug.Log("OnRoomConnected success = " + success, LogTags.pvp);

        if (success)
        {
            var participants = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();

            if (participants != null && participants.Count > 0)
            {
                // Who I am
                localPlayer = PlayGamesPlatform.Instance.RealTime.GetSelf();

                // Stores the first participant's id hashed, the same hashing OnPingReceived
                // applies to the local id.
                HostPlayerId = participants.First().ParticipantId.GetHashCode();

                // With two players playing without party system, game host
                // is always the first participant and the other one is opponent
                IsHost = (localPlayer.ParticipantId == participants.First().ParticipantId);

                DDebug.Log("player is host = " + IsHost, LogTags.pvp);

                // OngoingMatch switches the status to ongoing before this call returns.
                StartCoroutine(OngoingMatch());
            }
            else
            {
                DDebug.Log("Room participants list is empty", LogTags.pvp);

                // A failed connection or an empty participant list leaves the room instead of
                // starting a match.
                LeaveMatch();
            }
        }
        else
        {
            LeaveMatch();
        }
    }

    void RealTimeMultiplayerListener.OnRoomSetupProgress(float percent)
    {
        DDebug.Log("OnRoomSetupProgress percent = " + percent, LogTags.pvp);
    }

    void RealTimeMultiplayerListener.OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
    {
        // Packages are ignored unless a match is ongoing; each handler below decodes its own copy
        // and drops the data if it does not decode.
        if (MatchStatus == MultiplayerMatch.Status.ongoing)
        {
            var packageId = MultiplayerDataPackage.GetPackageType(data);

            switch (packageId)
            {
                case AvailableDataPackages.pingPackage:
                    OnPingReceived(data);
                    break;
                case AvailableDataPackages.playerShootPackage:
                    OnPlayerShootPackageReceived(data);
                    break;
                case AvailableDataPackages.readyToPlayPackage:
                    OnReadyToPlayPackageReceived(data);
                    break;
                case AvailableDataPackages.syncGameTimePackage:
                    OnSyncGameTimePackageReceived(data);
                    break;
                case AvailableDataPackages.startMatchPackage:
                    OnStartMatchPackageReceived(data);
                    break;
                case AvailableDataPackages.helloPackage:
                    OnHelloPackageReceived(data);
                    break;
                case AvailableDataPackages.levelLoadedPackage:
                    OnLevelLoadedPackageReceived(data);
                    break;
                default:
                    // Unknown or empty data is logged with its first byte, or with an empty string
                    // if there is none.
                    DDebug.Log(
                        "OnRealTimeMessageReceived: Invalid package received " + (data != null && data.Length > 0 ? data.First().ToString() : string.Empty),
                        LogTags.pvp);
                    break;
            }
        }
    }

    /// <summary>
    /// A ping carrying another participant's id is echoed back unchanged, keeping its original
    /// sender and timestamp, so it returns to whoever sent it. A ping carrying the local id is this
    /// side's own returning ping and is not echoed again, which keeps pings from bouncing forever.
    /// Both kinds are then dispatched for listeners.
    /// </summary>
    private void OnPingReceived(byte[] data)
    {
        var packge = new PingPackage();

        if (packge.Deserialize(data))
        {
            if (packge.sender != localPlayer.ParticipantId.GetHashCode())
                this.SendDataPackage(packge, false);

            Evt<PingPackage>.Dispatch(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, packge);
        }
    }

    private void OnPlayerShootPackageReceived(byte[] data)
    {
        var package = new PlayerShootPackage();

        if (package.Deserialize(data))
        {
            Evt<PlayerShootPackage>.Dispatch(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, package);
        }
    }

    private void OnReadyToPlayPackageReceived(byte[] data)
    {
        var package = new ReadyToPlayPackage();

        if (package.Deserialize(data))
        {
            Evt<ReadyToPlayPackage>.Dispatch(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, package);
        }
    }

    private void OnSyncGameTimePackageReceived(byte[] data)
    {
        var package = new SyncGameTimerPackage();

        if (package.Deserialize(data))
        {
            // Only the client adopts the host's clock, adding the reported ping: hostGameTime 42.0
            // with ping 0.1 sets HostGameTime to 42.1, which Playing then keeps advancing.
            if (!IsHost)
                HostGameTime = package.hostGameTime + package.ping;

            Evt<SyncGameTimerPackage>.Dispatch(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, package);
        }
    }

    private void OnStartMatchPackageReceived(byte[] data)
    {
        var package = new StartMatchPackage();

        if (package.Deserialize(data))
        {
            // Only the client starts a start-delay timer; the host still dispatches the package.
            if (!IsHost)
                StartCoroutine(OnStartRequested(package.delay));

            Evt<StartMatchPackage>.Dispatch(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, package);
        }
    }

    private void OnHelloPackageReceived(byte[] data)
    {
        var package = new HelloPackage();

        if (package.Deserialize(data))
        {
            // Each hello replaces Opponent with a new object holding only the name.
            Opponent = new MultiplayerMatch.OpponentData();

            Opponent.name = package.opponent.name;

            Evt<HelloPackage>.Dispatch(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, package);
        }
    }

    private void OnLevelLoadedPackageReceived(byte[] data)
    {
        var package = new LevelLoadedPackage();

        if (package.Deserialize(data))
        {
            // Set directly, so WaitForPlayersToLoadLevel sees it even if the package arrives
            // before that phase begins.
            opponentLoadedLevel = true;

            Evt<LevelLoadedPackage>.Dispatch(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, package);
        }
    }

    #endregion RealTimeMultiplayerListener

#region EvtDelegateHandlers

    void OnPlayerIsReady()
    {
        playerIsReady = true;
    }

    void OnLevelLoaded()
    {
        playerLoadedLevel = true;
    }

    /// <summary>
    /// Registered only during WaitForPlayersToReadyUp; the package content is not inspected.
    /// </summary>
    void OnReadyToPlayPackageReceived(ReadyToPlayPackage package)
    {
        opponentIsReady = true;
    }

    #endregion EvtDelegateHandlers
}
