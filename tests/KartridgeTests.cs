/*
 * Checks the Kartridge platform: falling back when the client is missing or fails to initialize,
 * auth through the user event, and shutdown on destroy. Start clears KartridgeSDK's private static
 * Instance by reflection, so each start behaves like a new process. It then sets the
 * KartridgeBindings switches before calling SdkTests.Start.
 */
using System.Reflection;
using Kongregate;
using SDK;
using UnityEngine;
using Xunit;

public class KartridgeTests
{
    /// <summary>A new process: no Kartridge platform has initialized yet.</summary>
    static SDK.SDK Start(TempFolder folder, bool throughClient, bool initializeFails = false)
    {
        Host.NewSession(folder);
        // Without this, a later start in the same process would find an instance already set.
        typeof(KartridgeSDK).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        KartridgeBindings.StartedThroughClient = throughClient;
        KartridgeBindings.InitializeFails = initializeFails;
        return SdkTests.Start(folder, "Kartridge");
    }

    [Fact]
    public void WithoutTheClientTheGameAsksToRelaunchAndFallsBack()
    {
        using (var folder = new TempFolder())
        {
            // When the game was not started through the client, the SDK logs an error, requests a
            // quit and falls back to TempSDK; when initialization fails, it falls back without
            // quitting.
            var lines = Host.Logged(() => Assert.Equal("TempSDK", Start(folder, false).PlatfromName()));
            Assert.Contains("Error [KartridgeSDK] Kartridge not started. Request lauch Kartridge", lines);
            Assert.True(Engine.QuitRequested);

            lines = Host.Logged(() => Assert.Equal("TempSDK", Start(folder, true, initializeFails: true).PlatfromName()));
            Assert.Contains("Error [KartridgeSDK] Could not initialize Kartridge API", lines);
            Assert.False(Engine.QuitRequested);
        }
    }

    [Fact]
    public void AuthCompletesAfterTheUserEvent()
    {
        using (var folder = new TempFolder())
        {
            var sdk = Start(folder, true);
            Assert.Equal("KartridgeSDK", sdk.PlatfromName());
            // Until the user event arrives, the nickname reads loading....
            Assert.Equal("loading...", sdk.NickName());
            AuthValues auth = null;
            sdk.Auth(v => auth = v);
            Assert.Null(auth);

            Engine.RunFrame();
            Assert.Equal(Platform.Kartridge, auth.Platform);
            Assert.Equal("Kartridge1001", auth.Id);
            Assert.Equal("KartridgePlayer", sdk.NickName());
            Assert.Equal("KartridgePlayer", sdk.FriendInfo("Kartridge1001").name);
            Assert.Null(sdk.FriendInfo("Kartridge7"));
            // FriendInfo takes the Kartridge-prefixed id and FriendName the bare number; only the
            // signed-in user is known to either.
            Assert.Equal("KartridgePlayer", sdk.FriendName("1001"));
            Assert.Null(sdk.FriendName("7"));

            // A second SDK instance refuses Init while the first is alive and logs why.
            var second = new KartridgeSDK.Creator().GetSDK();
            Assert.Contains("Error [KartridgeSDK] Already initialized", Host.Logged(() => Assert.False(second.Init(sdk))));
        }
    }

    [Fact]
    public void DestroyShutsTheApiDown()
    {
        using (var folder = new TempFolder())
        {
            var sdk = Start(folder, true);
            Assert.True(KartridgeBindings.KongregateAPI_IsReady());
            // Destroying the SDK's GameObject shuts the API down.
            Object.Destroy(sdk.gameObject);
            Assert.False(KartridgeBindings.KongregateAPI_IsReady());
        }
    }
}
