using UnityEngine;

/// <summary>
/// Platform-neutral face of a two-player match. Other code reaches the active implementation
/// through Instance and drives it with events.
/// </summary>
public abstract class MultiplayerMatch : MonoBehaviour
{
    /// <summary>
    /// Dispatched once package is received. Package listeners handle their own logic.
    /// </summary>
    public const string EVENT_PACKAGE_RECEIVED = "pvp.packageReceivedEvent";

    /// <summary>
    /// Dispatched once local player is ready to play.
    /// </summary>
    public const string EVENT_LOCAL_PLAYER_IS_READY = "pvp.playerIsReadyToPlay";

    /// <summary>
    /// Dispatched once local player is ready and player recieved replies from all other players.
    /// </summary>
    public const string EVENT_PLAYERS_ARE_READY = "pvp.playersAreReadyToPlay";

    /// <summary>
    /// Dispatched once local player has loaded the level.
    /// </summary>
    public const string EVENT_LEVEL_LOADED = "ChallengeStarted";

    /// <summary>
    /// Dispatched once the start countdown has ended.
    /// </summary>
    public const string EVENT_MATCH_STARTED = "pvp.matchStarted";

    /// <summary>
    /// Dispatched once match connection was established.
    /// </summary>
    public const string EVENT_OPPONENT_FOUND = "pvp.opponentFound";

    /// <summary>
    /// Dispatched on reset when the match had reached ongoing.
    /// </summary>
    public const string EVENT_MATCH_ENDED = "pvp.matchEnded";

    /// <summary>
    /// Dispatched on reset when no match was ongoing, including the reset in Awake.
    /// </summary>
    public const string EVENT_MATCH_CANCELED = "pvp.matchCanceled";

    public static MultiplayerMatch Instance { get; set; }

    public OngoingMatchDetailedStatus OngoingMatchStatus { get; protected set; }

    public Status MatchStatus { get; protected set; }

    public bool IsHost { get; protected set; }

    /// <summary>
    /// Seconds since the match started, counted locally with unscaled time.
    /// </summary>
    public float LocalGameTime { get; protected set; }
    /// <summary>
    /// The host's clock as this device sees it. On the host it equals LocalGameTime, and on the
    /// client it is extrapolated and corrected by sync packages.
    /// </summary>
    public float HostGameTime { get; protected set; }

    public int LocalPlayerId { get; protected set; }
    public int HostPlayerId { get; protected set; }

    public OpponentData Opponent { get; protected set; }

    public abstract void StartQuickPlayGame();

    public abstract void SendDataPackage(MultiplayerDataPackage package, bool isReliable);

    public abstract void LeaveMatch();

    /// <summary>
    /// The lifecycle runs idle, then connecting while a room is requested, then ongoing once
    /// OngoingMatch starts.
    /// </summary>
    public enum Status
    {
        idle,
        connecting,
        ongoing,
    }

    public enum OngoingMatchDetailedStatus
    {
        /// <summary>
        /// Wait for players to send packages and be ready to play
        /// </summary>
        waitForPlayersToReadyUp,
        /// <summary>
        /// Scene loading
        /// </summary>
        waitForPlayersToLoadLevel,
        /// <summary>
        /// Both players exchange pings so the host can size the start delay.
        /// </summary>
        pinging,
        /// <summary>
        /// Host sends the start delay to the client and both wait for the countdown to end
        /// </summary>
        startCountdown,
        playing,
    }

    public class OpponentData
    {
        public string name;
    }
}
