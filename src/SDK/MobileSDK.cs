/*
 * Mobile implementation of the SDK interface. It keeps stats and achievements in dictionaries
 * mirrored to PlayerPrefs, and takes identity from the Social local user or the device. Init
 * stores the parent SDK, builds the dictionaries with CreateCache from the parent's settings, then
 * overwrites each entry with its stored PlayerPrefs value. SetStat and SetAchievement write to the
 * dictionary and to PlayerPrefs together. The creator reports no friends, adding friends or
 * achievements support, and the friend methods return null, NONE or only log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace SDK
{
    class MobileSDK : ILocalCache, ISDKImplementation
    {
        /// <summary>
        /// Inspector-selectable factory listed under the name "Mobile". Each GetSDK call returns a
        /// new MobileSDK; its Init is left to the caller, which SDK.GetOrCreate does.
        /// </summary>
        [FullInspector.InspectorDropdownName("Mobile")]
        public class Creator : ISDKImplementationCreator
        {
            public string Name
            {
                get { return "Mobile"; }
            }
            public bool SupportAddFriends
            {
                get { return false; }
            }
            public bool SupportFriends
            {
                get { return false; }
            }
            public bool SupportAchievements
            {
                get { return false; }
            }
            public ISDKImplementation GetSDK()
            {
                var sdk = new MobileSDK();
                return sdk;
            }
            public void OnValidate()
            {
            }
        }

        /// <summary>
        /// Returning false makes the SDK wrapper report cloud updates as not locked.
        /// </summary>
        public bool LockCloudUpdate()
        {
            return false;
        }

        /// <summary>
        /// Completes at once: the callback runs before Auth returns. Any runtime platform other
        /// than Android is reported as Ios. The device unique identifier serves as both Id and
        /// DeviceId.
        /// </summary>
        public void Auth(Action<AuthValues> onCompleted)
        {
            onCompleted.SafeInvoke(
                    new AuthValues()
                    {
                        Platform = Application.platform == RuntimePlatform.Android ? Platform.Android : Platform.Ios,
                        Id = SystemInfo.deviceUniqueIdentifier,
                        DeviceId = SystemInfo.deviceUniqueIdentifier,
                        DeviceModel = SystemInfo.deviceModel,
                        OS = SystemInfo.operatingSystem,
                    }
                    );
        }

        public void CancelAuthTicket()
        { }

        SDK ParentSDK;

        /// <summary>
        /// True once the Social platform has signed in the local user. ID reads this to choose its
        /// source.
        /// </summary>
        bool Authenticated { get { return Social.localUser.authenticated; } }

        /// <summary>
        /// Must run before any stat, achievement or ResetStats call, because it sets ParentSDK and
        /// builds the dictionaries those calls index.
        /// </summary>
        public bool Init(SDK parent)
        {
            ParentSDK = parent;
            CreateCache(ParentSDK.Settings);

            // The keys are copied to a list first, because assigning through the indexer while
            // enumerating the dictionary's own keys would invalidate the enumerator. A stat with
            // no stored PlayerPrefs key reads as 0.
            stats.Keys.ToList().ForEach(
                (key) =>
                {
                    stats[key] = PlayerPrefs.GetInt(key);
                }
                );

            achievements.Keys.ToList().ForEach(
                (key) =>
                {
                    // Achievements are stored under their name, with 1 meaning achieved. Any other
                    // stored value, including a missing key, reads as false.
                    achievements[key] = PlayerPrefs.GetInt(key.name) == 1;
                }
                );

            return true;
        }

        /// <summary>
        /// Knows only the local player. It returns a FriendInfo with the nickname when the id
        /// equals ID(), and null for any other id.
        /// </summary>
        public FriendInfo FriendsInfo(string id)
        {
            string myId = ID();
            if (string.Equals(id, myId))
            {
                FriendInfo friend = new FriendInfo();
                friend.name = Nickname();
                friend.friendID = id;
                return friend;
            }
            return null;
        }

        /// <summary>
        /// Maps the Social user state to a status key. Online, away, busy and playing all map to
        /// the Online key; a state not listed yields an empty string.
        /// </summary>
        string Status(IUserProfile friend)
        {
            UserState userState = friend.state;
            string status = string.Empty;
            switch (userState)
            {
                case UserState.Offline:
                    status = "Coop_PlayerStatus_Offline";
                    break;
                case UserState.Online:
                    status = "Coop_PlayerStatus_Online";
                    break;
                case UserState.OnlineAndAway:
                    status = "Coop_PlayerStatus_Online";
                    break;
                case UserState.OnlineAndBusy:
                    status = "Coop_PlayerStatus_Online";
                    break;
                case UserState.Playing:
                    status = "Coop_PlayerStatus_Online";
                    break;
            }
            return status;
        }

        public void Update()
        {
        }

        public void Focus()
        {
        }

        /// <summary>
        /// Dictionary indexing throws KeyNotFoundException for an achievement that CreateCache did
        /// not add.
        /// </summary>
        public bool GetAchievement(Achievement ach)
        {
            return achievements[ach];
        }

        /// <summary>
        /// The PlayerPrefs write makes the achievement survive a restart without a separate save.
        /// Only ResetStats clears it again.
        /// </summary>
        public void SetAchievement(Achievement ach)
        {
            achievements[ach] = true;
            PlayerPrefs.SetInt(ach.name, 1);
        }

        public int GetStat(string stat)
        {
            // Throws KeyNotFoundException for an unknown stat name, whereas SetStat adds one.
            return stats[stat];
        }

        public Dictionary<string, int> Stats
        {
            get { return stats; }
        }

        public void SetStat(string stat, int value)
        {
            stats[stat] = value;
            PlayerPrefs.SetInt(stat, value);
        }

        /// <summary>
        /// Rewrites every cached stat to PlayerPrefs. Achievements need no pass here because
        /// SetAchievement already stored them.
        /// </summary>
        public void UpdateStats()
        {
            stats.ForEach(pair => { PlayerPrefs.SetInt(pair.Key, pair.Value); });
        }

        /// <summary>
        /// Stored keys are deleted before the cache is rebuilt. Values therefore return to whatever
        /// CreateCache sets, not to earlier PlayerPrefs data.
        /// </summary>
        public void ResetStats()
        {
            stats.ForEach(pair => { PlayerPrefs.DeleteKey(pair.Key); });
            achievements.ForEach(pair => { PlayerPrefs.DeleteKey(pair.Key.name); });
            CreateCache(ParentSDK.Settings);
        }

        public void Destroy()
        {
        }

        public void Invite(string friendID, string connectMessage)
        {
            Log.e(
                    "Use LocalSDKSettings for manual accept invitation. InvitationID: {0}",
                    connectMessage
                    );
        }

        public void AddFriend(string friendID)
        {
            Log.e(

                    "Use MobileSDK for request friendship.");
        }

        /// <summary>
        /// Returns the operating system user name, not a platform profile name.
        /// </summary>
        public string Nickname()
        {
            return Environment.UserName;
        }

        /// <summary>
        /// Friend lookup is unsupported, so this returns a placeholder; for example, 42 gives
        /// "NotFoundFriend 42".
        /// </summary>
        public string FriendName(ulong ID)
        {
            return "NotFoundFriend " + ID;
        }

        /// <summary>
        /// The Social id is used once the user is signed in and the device id before that, so the
        /// value can change after sign-in.
        /// </summary>
        public string ID()
        {
            return Authenticated ? Social.localUser.id : SystemInfo.deviceUniqueIdentifier;
        }

        public string FriendID()
        {
            return ID();
        }

        public FriendInfo[] FriendsInfo()
        {
            return null;
        }

        public string FilterWords(string words)
        {
            return words;
        }

        public void QuitSDK()
        {
        }

        /// <summary>
        /// Fills in no data and always reports NONE.
        /// </summary>
        public SDKFriendsInfo RequestFriendsInfo(FriendsReporter reporter, out FriendInfo[] friendsData)
        {
            friendsData = null;
            return SDKFriendsInfo.NONE;
        }

        public void OnLinkedCustomID(string newId)
        {
        }
    }
}
