// Stand-in for Google Play Games plugin's Java bindings (Com.Google.Android.Gms.*): types only named by the game's own fragments in src/Com; no Java runs here.
namespace Com.Google.Android.Gms.Common.Api
{
    public class Status
    {
    }

    public class GoogleApiClient
    {
    }

    public class PendingResult<R> where R : Result
    {
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public interface PlayerStats
    {
    }

    public class Stats_LoadPlayerStatsResultObject : Stats_LoadPlayerStatsResult
    {
        private readonly Com.Google.Android.Gms.Common.Api.Status status;
        private readonly PlayerStats stats;

        public Stats_LoadPlayerStatsResultObject(Com.Google.Android.Gms.Common.Api.Status status, PlayerStats stats)
        {
            this.status = status;
            this.stats = stats;
        }

        public Com.Google.Android.Gms.Common.Api.Status getStatus()
        {
            return status;
        }

        public PlayerStats getPlayerStats()
        {
            return stats;
        }
    }
}
