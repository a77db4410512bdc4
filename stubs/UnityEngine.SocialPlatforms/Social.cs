// Stand-in for the device's social sign-in (Game Center, Google Play Games): the local user is not
// signed in until the host signs one in.
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online,
        OnlineAndAway,
        OnlineAndBusy,
        Offline,
        Playing
    }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        UserState state { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }

    internal class LocalUser : ILocalUser
    {
        public string userName { get; internal set; }
        public string id { get; internal set; }
        public UserState state { get; internal set; }
        public bool authenticated { get; internal set; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static LocalUser user = new LocalUser { state = UserState.Offline };

        public static ILocalUser localUser
        {
            get { return user; }
        }

        /// <summary>The platform's part: a user signs in on the device; null signs out.</summary>
        public static void SignInLocalUser(string id, string userName)
        {
            user = id == null
                ? new LocalUser { state = UserState.Offline }
                : new LocalUser { id = id, userName = userName, state = UserState.Online, authenticated = true };
        }
    }
}
