/*
 * Exercises the SDK facade end to end. Start copies the shipped SDKSettings.json into a per-test
 * folder, swaps its Steam:480 entry for another platform name, points Application.dataPath there
 * and calls GetOrCreate, so each test picks its platform. StartTemp does the same with the fake
 * Steam client stopped, which makes the SDK fall back to TempSDK. Tests share static state:
 * PlayerPrefs, the Engine, SteamClient and a steam_appid.txt in the working directory. Each test
 * therefore begins with Host.NewSession and calls Engine.Reset between starts, and finally blocks
 * undo file and client changes. Receiver captures routed invites for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SDK;
using Steamworks;
using UnityEngine;
using Xunit;

public class SdkTests
{
    /// <summary>
    /// Records each invite as friendId|sessionId|forceAccept in arrival order, so tests compare
    /// routed calls as plain strings; friend 7, session "session" and false become 7|session|False.
    /// </summary>
    internal class Receiver : IInviteReciever
    {
        public readonly List<string> Invites = new List<string>();

        public void RecieveInvite(string friendId, string sessionId, bool forceAccept)
        {
            Invites.Add(friendId + "|" + sessionId + "|" + forceAccept);
        }
    }

    /// <summary>
    /// The Steam app id is read from this file in the working directory. Tests write 480 into it
    /// only while starting Steam and delete it in a finally block, so later tests find no file.
    /// </summary>
    static readonly string AppIdFile = Path.Combine(Environment.CurrentDirectory, "steam_appid.txt");

    /// <summary>Starts the SDK as the game's bootstrap does, with the shipped settings naming another platform.</summary>
    internal static SDK.SDK Start(TempFolder folder, string sdkName)
    {
        // Replacing only the quoted "Steam:480" entry keeps the rest of the shipped settings, such
        // as stats and achievements, as shipped. If that exact text is absent, the platform list
        // stays unchanged.
        var settings = File.ReadAllText(Path.Combine(Host.Assets, "Resources", "SDKSettings.json")).Replace("\"Steam:480\"", "\"" + sdkName + "\"");
        Directory.CreateDirectory(Path.Combine(folder.Path, "Resources"));
        folder.File("Resources/SDKSettings.json", settings);
        // Resources are loaded relative to Application.dataPath, so pointing it at the temp folder
        // makes GetOrCreate read the rewritten settings.
        Application.dataPath = folder.Path;
        return SDK.SDK.GetOrCreate();
    }

    /// <summary>Starts with the Steam client stopped, so that the SDK falls back to TempSDK.</summary>
    static SDK.SDK StartTemp(TempFolder folder)
    {
        File.WriteAllText(AppIdFile, "480");
        // With the client reported as not running, Steam cannot start and GetOrCreate falls back
        // to TempSDK. Reset in finally restores the default client for the next test.
        SteamClient.Running = false;
        try
        {
            return Start(folder, "Steam:480");
        }
        finally
        {
            File.Delete(AppIdFile);
            SteamClient.Reset();
        }
    }


    /// <summary>
    /// Looks up a configured achievement by name; Single throws if the settings hold none, or more
    /// than one, with that name.
    /// </summary>
    static Achievement Achievement(SDK.SDK sdk, string name)
    {
        return sdk.Settings.Achievements.Single(a => a.name == name);
    }

    [Fact]
    public void GetOrCreateStartsTheNamedPlatformOrFallsBack()
    {
        using (var folder = new TempFolder())
        {
            // Engine.Reset between starts drops the previous SDK so GetOrCreate builds a new one;
            // otherwise an existing instance is returned, as the placed-component case below
            // shows.
            Host.NewSession(folder);
            Assert.Equal("MobileSDK", Start(folder, "Mobile").PlatfromName());
            Engine.Reset();
            // A stopped Steam client falls back to TempSDK without asking the engine to quit. An
            // unknown name such as Nope also falls back, but leaves QuitRequested set.
            Assert.Equal("TempSDK", StartTemp(folder).PlatfromName());
            Assert.False(Engine.QuitRequested);
            Engine.Reset();
            Assert.Equal("TempSDK", Start(folder, "Nope").PlatfromName());
            Assert.True(Engine.QuitRequested);
            Engine.Reset();
            // An empty name falls back to TempSDK too; QuitRequested is not checked for it.
            Assert.Equal("TempSDK", Start(folder, "").PlatfromName());
            Engine.Reset();
            var shipped = File.ReadAllText(Path.Combine(folder.Path, "Resources", "SDKSettings.json"));
            // Replaces the whole SDKs array with a single null entry, so the fallback must also
            // cope with a null platform entry, not just an unknown name.
            folder.File("Resources/SDKSettings.json", System.Text.RegularExpressions.Regex.Replace(shipped, @"""SDKs"": \[[^\]]*\]", "\"SDKs\": [ null ]"));
            Assert.Equal("TempSDK", SDK.SDK.GetOrCreate().PlatfromName());
            Engine.Reset();
            // A component placed in the scene before GetOrCreate is adopted: its first frame must
            // set it up without a NullReferenceException, GetOrCreate returns that same object,
            // and it ends on TempSDK.
            var placed = new GameObject("SDK").AddComponent<SDK.SDK>();
            Assert.DoesNotContain(Host.Logged(() => Engine.RunFrame()), l => l.Contains("NullReferenceException"));
            Assert.Same(placed, SDK.SDK.GetOrCreate());
            Assert.Equal("TempSDK", placed.PlatfromName());

            Engine.Reset();
            File.Delete(Path.Combine(folder.Path, "Resources", "SDKSettings.json"));
            SDK.SDK missing = null;
            // With no settings file, GetOrCreate logs this error and returns null instead of
            // throwing.
            Assert.Contains("Error [SDK] SDKSettings not found in Resource folder", Host.Logged(() => missing = SDK.SDK.GetOrCreate()));
            Assert.Null(missing);
        }
    }

    [Fact]
    public void TheFacadeFallsBackToLocalValuesAndRoutesInvites()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            var sdk = StartTemp(folder);
            AuthValues auth = null;
            // TempSDK invokes the Auth callback before Auth returns, so auth is already set on the
            // next line.
            sdk.Auth(v => auth = v);
            Assert.Equal(Platform.Local, auth.Platform);
            // The local ID is a fresh GUID kept under the NetworkID PlayerPrefs key and reused as
            // the friend id.
            var id = sdk.ID();
            Assert.True(Guid.TryParse(id, out Guid _));
            Assert.Equal(id, PlayerPrefs.GetString("NetworkID"));
            Assert.Equal(id, sdk.FriendId());
            Assert.Equal(Environment.UserName, sdk.NickName());
            // Unknown friend lookups differ by id: 42 maps to the generic Friend, while guest is
            // echoed back. Friend details and lists come back null, and the request reports NONE.
            Assert.Equal("Friend", sdk.FriendName("42"));
            Assert.Equal("guest", sdk.FriendName("guest"));
            Assert.Null(sdk.FriendInfo("42"));
            Assert.Null(sdk.FriendsInfo());
            FriendInfo[] details;
            Assert.Equal(SDKFriendsInfo.NONE, sdk.RequestFriendsInfo(null, out details));
            // Word filtering leaves the text unchanged here.
            Assert.Equal("bad words", sdk.FilterWords("bad words"));

            var receiver = new Receiver();
            // Subscribe is static; the receiver gets invites delivered to the SDK object through
            // its IInviteReciever interface.
            SDK.SDK.Subscribe(receiver);
            ((IInviteReciever)sdk).RecieveInvite("7", "session", false);
            Assert.Equal(new[] { "7|session|False" }, receiver.Invites);

            // LogStatsMenu writes the stats, then the achievement states, each block as one
            // Error-level line of newline-joined entries. Wins 2 already unlocks FirstWin, while
            // Veteran stays locked with Kills at 0.
            sdk.SetStat("Wins", 2);
            var lines = Host.Logged(SDK.SDK.LogStatsMenu);
            Assert.Contains("Error [SDK] Wins 2\nKills 0\n", lines);
            Assert.Contains("Error [SDK] Achievelents\nFirstWin True\nVeteran False\n", lines);
        }
    }

    [Fact]
    public void AchievementsAreSetOnceWhenAllTheirStatConditionsAreMet()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            var sdk = Start(folder, "Mobile");
            var firstWin = Achievement(sdk, "FirstWin");
            var veteran = Achievement(sdk, "Veteran");
            // The session starts from empty PlayerPrefs, so Mobile has no achievement set yet.
            Assert.False(sdk.GetAchievement(firstWin));

            var lines = Host.Logged(() =>
            {
                // Wins goes to 1 and then 10, meeting FirstWin's condition both times, yet the
                // achievement is logged only once. Kills at 99 still falls short of Veteran.
                sdk.SetStat("Wins", 1);
                sdk.SetStat("Wins", 10);
                sdk.SetStat("Kills", 99);
            });
            Assert.Single(lines, "Log [SDK] Achieved FirstWin!");
            Assert.True(sdk.GetAchievement(firstWin));
            Assert.False(sdk.GetAchievement(veteran));
            // Reaching 100 kills meets Veteran's condition.
            sdk.SetStat("Kills", 100);
            Assert.True(sdk.GetAchievement(veteran));

            // ResetStats zeroes the stats and clears the achievements again.
            sdk.ResetStats();
            Assert.Equal(0, sdk.GetStat("Wins"));
            Assert.False(sdk.GetAchievement(firstWin));
        }
    }

    [Fact]
    public void SteamSdkRunsOnTheLocalSteamClient()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            // The fake client gets both stats and achievements defined, a stored Wins of 3 and two
            // friends. Ann is busy in game 480 with a 1x2 avatar, 4 bytes per pixel; Bob is
            // offline with no avatar.
            SteamClient.Reset();
            SteamClient.DefineStat("Wins", 100);
            SteamClient.DefineStat("Kills", 1000);
            SteamClient.DefineAchievement("FirstWin");
            SteamClient.DefineAchievement("Veteran");
            SteamClient.StoredStats["Wins"] = 3;
            SteamClient.Friends.Add(new SteamFriend { Id = 11, Name = "Ann", State = EPersonaState.k_EPersonaStateBusy, GamePlayed = 480, AvatarWidth = 1, AvatarHeight = 2, Avatar = new byte[] { 1, 1, 1, 1, 2, 2, 2, 2 } });
            SteamClient.Friends.Add(new SteamFriend { Id = 12, Name = "Bob", State = EPersonaState.k_EPersonaStateOffline });
            File.WriteAllText(AppIdFile, "480");
            try
            {
                var sdk = Start(folder, "Steam:480");
                Assert.Equal("SteamSDK", sdk.PlatfromName());
                Assert.True(sdk.GetComponent<SteamManager>());
                // Stats arrive from the client asynchronously, so frames are run until the stored
                // 3 shows up.
                Assert.True(Engine.RunUntil(() => sdk.GetStat("Wins") == 3, 10));

                AuthValues auth = null;
                sdk.Auth(v => auth = v);
                Assert.Equal(Platform.Steam, auth.Platform);
                // Steam auth reports the client's user id and a ticket written as lowercase hex
                // byte pairs.
                Assert.Equal(SteamClient.UserId.ToString(), auth.Id);
                Assert.Matches("^([0-9a-f]{2})+$", auth.Ticket);
                Assert.Equal("Player", sdk.NickName());

                sdk.SetStat("Wins", 5);
                // Wins of 5 reaches the client after frames. Since 5 meets FirstWin's condition,
                // the achievement is stored there as well.
                Assert.True(Engine.RunUntil(() => SteamClient.StoredStats["Wins"] == 5 && SteamClient.StoredAchievements["FirstWin"], 10));
                Assert.True(sdk.GetAchievement(Achievement(sdk, "FirstWin")));
                // A Wins of 500, above the 100 given when Wins was defined, reads back at once.
                // After further frames it reverts to the 5 the client kept.
                sdk.SetStat("Wins", 500);
                Assert.Equal(500, sdk.GetStat("Wins"));
                Assert.True(Engine.RunUntil(() => sdk.GetStat("Wins") == 5, 10));

                var receiver = new Receiver();
                SDK.SDK.Subscribe(receiver);
                // A join request arrives with forceAccept true. A plain chat message is ignored,
                // and a chat flagged as an invite arrives with forceAccept false, in arrival
                // order.
                SteamClient.RequestJoin(11, "+connect room");
                SteamClient.SendChat(12, "hello", false);
                SteamClient.SendChat(12, "join me", true);
                Engine.RunUntil(() => receiver.Invites.Count == 2, 5);
                Assert.Equal(new[] { "11|+connect room|True", "12|join me|False" }, receiver.Invites);

                var friends = sdk.FriendsInfo();
                Assert.Equal(new[] { "Ann", "Bob" }, friends.Select(f => f.name));
                // Busy counts as ONLINE. The avatar's two 4-byte rows come back swapped,
                // 1,1,1,1,2,2,2,2 becoming 2,2,2,2,1,1,1,1, so rows are stored bottom first. Bob,
                // with no avatar, gets null.
                Assert.Equal(new[] { FriendStatus.ONLINE, FriendStatus.OFFLINE }, friends.Select(f => f.status));
                Assert.Equal(new byte[] { 2, 2, 2, 2, 1, 1, 1, 1 }, friends[0].avatar.GetRawTextureData());
                Assert.Null(friends[1].avatar);
                // Ann, playing game 480, counts as in game.
                Assert.True(sdk.FriendInfo("11").inGame);
                Assert.Equal("Bob", sdk.FriendName("12"));
                FriendInfo[] details;
                // With the client running, the friend request returns ACTUAL and fills details in
                // list order.
                Assert.Equal(SDKFriendsInfo.ACTUAL, sdk.RequestFriendsInfo(null, out details));
                Assert.Equal("11", details[0].friendID);
                // An invite goes through the client as id:connect text. Adding a friend only opens
                // the friendadd overlay for that id.
                sdk.InviteFriend("12", "+connect room");
                sdk.AddFriend("13");
                Assert.Equal(new[] { "12:+connect room" }, SteamClient.SentInvites);
                Assert.Equal(new[] { "friendadd:13" }, SteamClient.OverlaysOpened);

                // Once the client stops, Auth calls back with null. The next frame destroys the
                // SDK component and its SteamManager and shows the not-running message.
                SteamClient.Running = false;
                sdk.Auth(v => auth = v);
                Assert.Null(auth);
                var box = sdk.gameObject;
                Engine.RunFrame();
                Assert.False(sdk);
                Assert.Null(box.GetComponent<SteamManager>());
                Assert.Equal(LC.T("SteamNotRunningMessage"), UnityEngine.Object.FindObjectOfType<MessageBoxUI>().Message.text);
            }
            finally
            {
                File.Delete(AppIdFile);
                SteamClient.Reset();
            }
        }
    }

    [Fact]
    public void TempSdkKeepsLocalValuesAndAsksOnceToQuit()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            var sdk = StartTemp(folder);
            Assert.False(Engine.QuitRequested);
            // TempSDK keeps stats and achievements locally: a set value reads straight back.
            sdk.SetStat("Kills", 4);
            Assert.Equal(4, sdk.GetStat("Kills"));
            sdk.SetAchievement(Achievement(sdk, "Veteran"));
            Assert.True(sdk.GetAchievement(Achievement(sdk, "Veteran")));

            Engine.Reset();
            // A second start with Steam still stopped prompts after frames, and two frames leave
            // exactly one message box, so the prompt is not repeated per frame.
            sdk = StartTemp(folder);
            Engine.RunFrame();
            Engine.RunFrame();
            var boxes = UnityEngine.Object.FindObjectsOfType(typeof(MessageBoxUI)).Cast<MessageBoxUI>().ToList();
            Assert.Single(boxes);
            Assert.Equal(LC.T("Yes_Button_Text"), boxes[0].YesText.text);
            // Answering No closes the box and keeps the game running; a fresh start answered Yes
            // requests quit.
            boxes[0].OnNoButton();
            Assert.False(Engine.QuitRequested);
            Assert.Null(UnityEngine.Object.FindObjectOfType<MessageBoxUI>());

            Engine.Reset();
            StartTemp(folder);
            Engine.RunFrame();
            UnityEngine.Object.FindObjectOfType<MessageBoxUI>().OnYesButton();
            Assert.True(Engine.QuitRequested);
        }
    }

    [Fact]
    public void MobileSdkKeepsStatsInPlayerPrefsAndUsesTheDevice()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            // Values already in PlayerPrefs are read at start: Wins 3, and FirstWin stored as 1,
            // which counts as unlocked.
            PlayerPrefs.SetInt("Wins", 3);
            PlayerPrefs.SetInt("FirstWin", 1);
            var sdk = Start(folder, "Mobile");
            Assert.Equal(3, sdk.GetStat("Wins"));
            Assert.True(sdk.GetAchievement(Achievement(sdk, "FirstWin")));
            // Stats and unlocked achievements are written back under their own names. Kills 100
            // unlocks Veteran, which is stored as 1.
            sdk.SetStat("Kills", 100);
            sdk.SetStat("Wins", 10);
            Assert.Equal(100, PlayerPrefs.GetInt("Kills"));
            Assert.Equal(1, PlayerPrefs.GetInt("Veteran"));
            // ResetStats deletes the keys rather than writing zeros.
            sdk.ResetStats();
            Assert.False(PlayerPrefs.HasKey("Wins") || PlayerPrefs.HasKey("Veteran"));

            AuthValues auth = null;
            sdk.Auth(v => auth = v);
            // Mobile auth carries the device id and model. It reports Ios on the host's platform
            // and Android once Application.platform is Android; the platform is set back to
            // LinuxEditor before the assert.
            Assert.Equal(Platform.Ios, auth.Platform);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, auth.DeviceId);
            Assert.Equal(SystemInfo.deviceModel, auth.DeviceModel);
            Application.platform = RuntimePlatform.Android;
            sdk.Auth(v => auth = v);
            Application.platform = RuntimePlatform.LinuxEditor;
            Assert.Equal(Platform.Android, auth.Platform);

            // ID is the device id until a Social local user signs in, then that user's id. Signing
            // out in finally keeps later tests on the device id.
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, sdk.ID());
            Social.SignInLocalUser("G:123", "Gamer");
            try
            {
                Assert.Equal("G:123", sdk.ID());
            }
            finally
            {
                Social.SignInLocalUser(null, null);
            }
        }
    }

    [Fact]
    public void LocalSettingsKeepAnIdAndSendManualInvites()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            var sdk = StartTemp(folder);
            // LocalSDKSettings is read from the temp Resources folder. With an empty Ids list,
            // ActiveId produces an em:-prefixed id and returns the same one on the next read.
            folder.File("Resources/LocalSDKSettings.json", "{\"Ids\":[],\"InviteMessage\":\"room 5\"}");
            var local = Resources.Load<LocalSDKSettings>("LocalSDKSettings");
            var id = local.ActiveId;
            Assert.StartsWith("em:", id);
            Assert.Equal(id, local.ActiveId);

            var receiver = new Receiver();
            SDK.SDK.Subscribe(receiver);
            // The private RecieveInvite is invoked by reflection. It routes a ManualInvite invite
            // carrying InviteMessage, with forceAccept true, to subscribers.
            typeof(LocalSDKSettings).GetMethod("RecieveInvite", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(local, null);
            Assert.Equal(new[] { "ManualInvite|room 5|True" }, receiver.Invites);
        }
    }

    [Fact]
    public void FriendComparersAndTokenPlatforms()
    {
        var friends = new[]
        {
            new FriendInfo { name = "bob", status = FriendStatus.OFFLINE },
            new FriendInfo { name = "Cid", status = FriendStatus.ONLINE },
            new FriendInfo { name = "amy", status = FriendStatus.ONLINE },
            new FriendInfo { name = "Dan", status = FriendStatus.ONLINE, inGame = true },
        };
        Func<System.Collections.IComparer, string> sorted = comparer =>
        {
            // Sorting a clone keeps the shared array in its original order for the next comparer.
            var copy = (FriendInfo[])friends.Clone();
            Array.Sort(copy, comparer);
            return string.Join(",", copy.Select(f => f.name));
        };
        // Offline bob sorts first under SortStatusAlphabet and last under
        // SortStatusReverseAlphabet. ByStatusReverseThenName puts in-game Dan first, then amy
        // ahead of Cid, so names are not compared by plain ordinal, where uppercase C precedes a.
        Assert.Equal("bob", sorted(FriendInfo.SortStatusAlphabet()).Split(',')[0]);
        Assert.Equal("bob", sorted(FriendInfo.SortStatusReverseAlphabet()).Split(',')[3]);
        Assert.Equal("Dan,amy,Cid,bob", sorted(FriendInfo.ByStatusReverseThenName));

        foreach (Platform platform in Enum.GetValues(typeof(Platform)))
        {
            // Only GoG, Kartridge and ValdeTro use the id as token; every other Platform value
            // must report false.
            bool idIsToken = platform == Platform.GoG || platform == Platform.Kartridge || platform == Platform.ValdeTro;
            Assert.Equal(idIsToken, new AuthValues { Platform = platform }.UseIdAsToken());
        }
    }
}
