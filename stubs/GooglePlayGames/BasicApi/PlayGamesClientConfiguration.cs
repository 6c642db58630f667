// Stand-in for Google Play Games plugin (GooglePlayGames.BasicApi): the client configuration and its builder (whether sign-in asks for a server auth code).
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public bool IsRequestingAuthCode { get; private set; }

        public class Builder
        {
            private bool requestAuthCode;

            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                requestAuthCode = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { IsRequestingAuthCode = requestAuthCode };
            }
        }
    }
}
