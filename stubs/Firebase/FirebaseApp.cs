// Stand-in for the Firebase SDK (Firebase): the app object, the dependency check and the exception tasks fault with.
using System;

namespace Firebase
{
    // Inside the namespace so that it wins over the game's own global class Task.
    using System.Threading.Tasks;

    public enum DependencyStatus
    {
        Available,
        UnavailableDisabled,
        UnavailableInvalid,
        UnavilableMissing,
        UnavailablePermission,
        UnavailableUpdaterequired,
        UnavailableUpdating,
        UnavailableOther
    }

    /// <summary>The default app. Nothing needs fixing on this host, so the check answers Available.</summary>
    public sealed class FirebaseApp
    {
        private static readonly FirebaseApp defaultApp = new FirebaseApp("__FIRAPP_DEFAULT");

        private FirebaseApp(string name)
        {
            Name = name;
        }

        public static FirebaseApp DefaultInstance
        {
            get { return defaultApp; }
        }

        public string Name { get; private set; }

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }

    /// <summary>What a faulted Firebase task holds; ErrorCode is the module's error enum as an int.</summary>
    public class FirebaseException : Exception
    {
        public FirebaseException()
        {
        }

        public FirebaseException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
