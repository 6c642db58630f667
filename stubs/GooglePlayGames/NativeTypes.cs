// Stand-in for Google Play Games plugin (GooglePlayGames, GooglePlayGames.Native.PInvoke): types only named by the game's own client interface (src/GooglePlayGames/IClientImpl.cs); nothing here calls them.
namespace GooglePlayGames
{
    internal interface TokenClient
    {
    }
}

namespace GooglePlayGames.Native.PInvoke
{
    public abstract class PlatformConfiguration
    {
    }
}
