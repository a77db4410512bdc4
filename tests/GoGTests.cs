/*
 * Checks the GoG platform of the SDK: sign-in and the fallback ids, keeping the local id, caching
 * stats and achievements, loading friends, and invitations. Each test opens a session in a
 * temporary folder with Host.NewSession and resets GalaxyClient's static switches. It then sets
 * the switches it needs, starts the SDK through SdkTests.Start, and calls Engine.RunFrame to let
 * pending callbacks arrive. GalaxyClient's state is static and so shared by every test in the
 * process, which is why each test also ends with GalaxyClient.Reset.
 */
using System.Collections.Generic;
using System.Linq;
using Galaxy.Api;
using SDK;
using UnityEngine;
using Xunit;

public class GoGTests
{
    /// <summary>
    /// Starts the SDK for GoG and fails at once if the start fell back to another platform, so the
    /// later asserts always run against the GoG code.
    /// </summary>
    static SDK.SDK Start(TempFolder folder)
    {
        var sdk = SdkTests.Start(folder, "GoG");
        Assert.Equal("GoGSDK", sdk.PlatfromName());
        return sdk;
    }

    /// <summary>
    /// Single throws if the settings list FirstWin zero times or more than once.
    /// </summary>
    static Achievement FirstWin(SDK.SDK sdk)
    {
        return sdk.Settings.Achievements.Single(a => a.name == "FirstWin");
    }

    [Fact]
    public void SignInCompletesAuthAfterProcessDataOrFallsBack()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            GalaxyClient.Reset();
            var sdk = Start(folder);
            AuthValues auth = null;
            // Auth does not call back at once: the values arrive only after the next frame, when
            // sign-in completes.
            sdk.Auth(v => auth = v);
            Assert.Null(auth);
            Engine.RunFrame();
            Assert.Equal(Platform.GoG, auth.Platform);
            // The auth id is the Galaxy id with a GOG prefix, while FriendId returns the bare
            // number.
            Assert.Equal("GOG48000000000000001", auth.Id);
            Assert.Equal("48000000000000001", sdk.FriendId());

            // Second run: sign-in fails, so the SDK is expected to fall back to a generated id
            // starting with GENGOG.
            Host.NewSession(folder);
            GalaxyClient.Reset();
            GalaxyClient.SignInSucceeds = false;
            sdk = Start(folder);
            Engine.RunFrame();
            // Auth is asked for only after the frame has run, so the callback must still fire for
            // a sign-in that has already resolved.
            sdk.Auth(v => auth = v);
            Assert.Equal(Platform.GoG, auth.Platform);
            Assert.StartsWith("GENGOG", auth.Id);

            Host.NewSession(folder);
            GalaxyClient.Reset();
            // Third run: with no Galaxy client running, the GoG SDK does not start and
            // SdkTests.Start yields TempSDK.
            GalaxyClient.Running = false;
            Assert.Equal("TempSDK", SdkTests.Start(folder, "GoG").PlatfromName());
            GalaxyClient.Reset();
        }
    }

    [Fact]
    public void TheLocalIdIsKeptAcrossRunsUntilALinkedIdReplacesIt()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            GalaxyClient.Reset();
            // Sign-in fails, so the SDK must use its locally generated id.
            GalaxyClient.SignInSucceeds = false;
            var id = Start(folder).ID();
            // The id is GENGOG followed by 36 characters of hex digits and dashes.
            Assert.Matches("^GENGOG[0-9a-f-]{36}$", id);
            // The generated id is kept in PlayerPrefs under GOGLIS.
            Assert.Equal(id, PlayerPrefs.GetString("GOGLIS"));

            // Engine.Reset alone models a restart; the same id is expected back, so the saved
            // value must outlive it.
            Engine.Reset();
            var sdk = Start(folder);
            Assert.Equal(id, sdk.ID());
            // Once a linked custom id is reported, the next start returns it in place of the
            // generated id.
            sdk.OnLinkedCustomID("linked-7");
            Engine.Reset();
            Assert.Equal("linked-7", Start(folder).ID());
            GalaxyClient.Reset();
        }
    }

    [Fact]
    public void StatsAreCachedAlwaysAndStoredOnlyWhenSignedIn()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            GalaxyClient.Reset();
            // Stored values that the SDK loads after sign-in.
            GalaxyClient.StoredStats["Wins"] = 0;
            GalaxyClient.StoredStats["Kills"] = 7;
            GalaxyClient.StoredAchievements["FirstWin"] = false;
            GalaxyClient.StoredAchievements["Veteran"] = false;
            var sdk = Start(folder);
            // Before sign-in completes, SetStat only touches the local cache: Wins reads 1 and
            // FirstWin reads as unlocked, but the stored Wins stays 0.
            sdk.SetStat("Wins", 1);
            Assert.Equal(1, sdk.GetStat("Wins"));
            Assert.True(sdk.GetAchievement(FirstWin(sdk)));
            Assert.Equal(0, GalaxyClient.StoredStats["Wins"]);

            // After two frames the cache holds the stored values, Kills 7 and Wins 0, so the
            // earlier local Wins 1 is replaced and FirstWin reads locked again.
            Engine.RunFrame();
            Engine.RunFrame();
            Assert.Equal(7, sdk.GetStat("Kills"));
            Assert.Equal(0, sdk.GetStat("Wins"));
            Assert.False(sdk.GetAchievement(FirstWin(sdk)));
            // Once signed in, a SetStat is written to the store on the next frame, and FirstWin is
            // stored as unlocked.
            sdk.SetStat("Wins", 2);
            Engine.RunFrame();
            Assert.Equal(2, GalaxyClient.StoredStats["Wins"]);
            Assert.True(GalaxyClient.StoredAchievements["FirstWin"]);

            // ResetStats clears the cache at once and the stored values on the next frame;
            // achievements read locked again as well.
            sdk.ResetStats();
            Assert.Equal(0, sdk.GetStat("Kills"));
            Engine.RunFrame();
            Assert.Equal(0, GalaxyClient.StoredStats["Kills"]);
            Assert.False(sdk.GetAchievement(FirstWin(sdk)));
            GalaxyClient.Reset();
        }
    }

    [Fact]
    public void FriendsCarryNamesStatusesAndAvatarsOnceLoaded()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            GalaxyClient.Reset();
            // Eve's avatar is 1 pixel wide and 3 high at four bytes a pixel, so one row each of
            // 1s, 2s and 3s.
            GalaxyClient.Friends.Add(new GalaxyFriend { Id = 5, Name = "Eve", State = PersonaState.PERSONA_STATE_ONLINE, AvatarWidth = 1, AvatarHeight = 3, Avatar = new byte[] { 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3 } });
            GalaxyClient.Friends.Add(new GalaxyFriend { Id = 6, Name = "Fay", State = PersonaState.PERSONA_STATE_OFFLINE });
            var sdk = Start(folder);
            // Before the first frame nothing is known: FriendsInfo is null, and RequestFriendsInfo
            // reports NONE with null details.
            Assert.Null(sdk.FriendsInfo());
            FriendInfo[] details;
            Assert.Equal(SDKFriendsInfo.NONE, sdk.RequestFriendsInfo(null, out details));
            Assert.Null(details);

            Engine.RunFrame();
            var friends = sdk.FriendsInfo();
            Assert.Equal(new[] { "Eve", "Fay" }, friends.Select(f => f.name));
            Assert.Equal(new[] { FriendStatus.ONLINE, FriendStatus.OFFLINE }, friends.Select(f => f.status));
            // Names and statuses arrive on the first frame, avatars only on a later one.
            Assert.Null(friends[0].avatar);
            Engine.RunFrame();
            Assert.Equal(SDKFriendsInfo.ACTUAL, sdk.RequestFriendsInfo(null, out details));
            // The texture holds the rows in reverse order, so the row of 3s, which came last,
            // comes first.
            Assert.Equal(new byte[] { 3, 3, 3, 3, 2, 2, 2, 2, 1, 1, 1, 1 }, details[0].avatar.GetRawTextureData());
            Assert.Equal("6", details[1].friendID);
            // FriendInfo looks friends up by their numeric id as a string, not by name.
            Assert.Equal("Eve", sdk.FriendInfo("5").name);
            Assert.Null(sdk.FriendInfo("Eve"));
            GalaxyClient.Reset();
        }
    }

    [Fact]
    public void InvitationsGoToNumericIdsAndComeToTheReceivers()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            GalaxyClient.Reset();
            GalaxyClient.Friends.Add(new GalaxyFriend { Id = 5, Name = "Eve" });
            var sdk = Start(folder);
            Engine.RunFrame();
            // Only numeric ids are sent: Eve and Zed are dropped for both game and friend
            // invitations.
            sdk.InviteFriend("5", "room 1");
            sdk.InviteFriend("Eve", "room 1");
            sdk.AddFriend("9");
            sdk.AddFriend("Zed");
            // Game invitations are recorded as id:connection string.
            Assert.Equal(new[] { "5:room 1" }, GalaxyClient.SentInvitations);
            Assert.Equal(new[] { "9" }, GalaxyClient.SentFriendInvitations);

            // An incoming invitation reaches subscribers after a frame, recorded as
            // id|connection|flag.
            var receiver = new SdkTests.Receiver();
            SDK.SDK.Subscribe(receiver);
            GalaxyClient.ReceiveInvitation(5, "room 2");
            Engine.RunFrame();
            Assert.Equal(new[] { "5|room 2|False" }, receiver.Invites);

            // Quitting the application shuts the Galaxy client down.
            Application.Quit();
            Assert.False(GalaxyClient.Initialized);
            GalaxyClient.Reset();
        }
    }
}
