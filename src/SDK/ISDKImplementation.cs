/*
 * Declares the operations each platform implements behind the SDK facade, the creator that makes
 * and describes one platform, invite receiving, and the enums and delegate they share.
 */
using System;
using System.Collections.Generic;

namespace SDK
{
    /// <summary>
    /// One platform behind the SDK facade.
    /// </summary>
    public interface ISDKImplementation
    {
        bool Init(SDK parent);
        void Update();
        void Focus();
        void Destroy();

        void Auth(Action<AuthValues> onCompleted);
        void CancelAuthTicket();
        bool LockCloudUpdate();

        Dictionary<string, int> Stats { get; }
        int GetStat(string stat);
        void SetStat(string stat, int value);
        void UpdateStats();
        void ResetStats();
        bool GetAchievement(Achievement ach);
        void SetAchievement(Achievement ach);

        FriendInfo[] FriendsInfo();
        FriendInfo FriendsInfo(string id);
        /// <summary>
        /// Friends come back through the out parameter with an SDKFriendsInfo value; the reporter
        /// takes details the platform delivers later.
        /// </summary>
        SDKFriendsInfo RequestFriendsInfo(FriendsReporter reporter, out FriendInfo[] friendsData);
        string FriendName(ulong ID);
        void Invite(string friendID, string connectMessage);
        void AddFriend(string friendID);

        string ID();
        string FriendID();
        string Nickname();
        string FilterWords(string words);
        void QuitSDK();
        void OnLinkedCustomID(string newId);
    }

    /// <summary>
    /// Makes the platform named in SDKSettings.
    /// </summary>
    public interface ISDKImplementationCreator
    {
        string Name { get; }
        bool SupportAddFriends { get; }
        bool SupportFriends { get; }
        bool SupportAchievements { get; }
        ISDKImplementation GetSDK();
        void OnValidate();
    }

    public interface IInviteReciever
    {
        void RecieveInvite(string friendId, string sessionId, bool forceAccept);
    }

    public enum Platform
    {
        /// <summary>
        /// Values follow declaration order from 0: Local 0, Steam 1, up to Ios 6, so reordering
        /// changes any stored or compared number.
        /// </summary>
        Local,
        Steam,
        GoG,
        Kartridge,
        ValdeTro,
        Android,
        Ios
    }

    public enum SDKFriendsInfo
    {
        /// <summary>
        /// NONE is 0 and ACTUAL 1.
        /// </summary>
        NONE,
        ACTUAL
    }

    /// <summary>
    /// Receives friends' details that a platform delivers later.
    /// </summary>
    public delegate void FriendsReporter(FriendInfo[] friends);
}
