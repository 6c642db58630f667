// Stand-in for Google Play Games plugin (GooglePlayGames.BasicApi.Multiplayer): real-time rooms; matchmaking here never finds an opponent.
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);
        void OnRoomConnected(bool success);
        void OnLeftRoom();
        void OnParticipantLeft(Participant participant);
        void OnPeersConnected(string[] participantIds);
        void OnPeersDisconnected(string[] participantIds);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    public class Participant
    {
        internal Participant(string participantId, string displayName)
        {
            ParticipantId = participantId;
            DisplayName = displayName;
        }

        public string ParticipantId { get; private set; }
        public string DisplayName { get; private set; }
    }

    public interface IRealTimeMultiplayerClient
    {
        void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener);
        void SendMessageToAll(bool reliable, byte[] data);
        void LeaveRoom();
        List<Participant> GetConnectedParticipants();
        Participant GetSelf();
    }

    /// <summary>
    /// There are no other players to match with: a quick game's room setup fails at once
    /// (OnRoomConnected(false)); leaving that room tells its listener OnLeftRoom, as LeaveRoom does,
    /// and leaving again (no room) does nothing. Messages go nowhere and the room has no participants.
    /// </summary>
    internal sealed class NoOpponentRealTimeClient : IRealTimeMultiplayerClient
    {
        private readonly PlayGamesPlatform platform;
        private RealTimeMultiplayerListener room;

        internal NoOpponentRealTimeClient(PlayGamesPlatform platform)
        {
            this.platform = platform;
        }

        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            if (!platform.IsAuthenticated())
                UnityEngine.Debug.LogError("PlayGames: CreateQuickGame called before authentication");
            UnityEngine.Debug.Log("PlayGames: quick game for " + minOpponents + "-" + maxOpponents + " opponents (variant " + variant + "): no opponent found, room setup failed");
            room = listener;
            if (listener != null)
                listener.OnRoomConnected(false);
        }

        public void SendMessageToAll(bool reliable, byte[] data)
        {
        }

        public void LeaveRoom()
        {
            RealTimeMultiplayerListener left = room;
            room = null;
            if (left != null)
                left.OnLeftRoom();
        }

        public List<Participant> GetConnectedParticipants()
        {
            return new List<Participant>();
        }

        public Participant GetSelf()
        {
            return null;
        }
    }
}
