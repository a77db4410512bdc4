/*
 * Drives ValdeTroManager and ValdeTroSDK through ValdeTroApi and, in some tests, a local
 * GameServer. Scene builds the manager's labels and hidden console and writes the server URL to
 * webserver.txt in the working directory. ClosedPortUrl gives a URL where nothing listens, for the
 * failure paths. Engine frames advance the manager's startup, retries and balance requests, so
 * tests run frames or RunUntil before checking label text. CleanUp removes both files and resets
 * the API's shared static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BellaNo;
using SDK;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ValdeTroTests
{
    /// <summary>
    /// Both files hold a URL followed by a newline, which must be dropped when read. They live in
    /// the working directory and CleanUp removes them.
    /// </summary>
    static readonly string WebserverFile = Path.Combine(Environment.CurrentDirectory, "webserver.txt");
    static readonly string OverlayFile = Path.Combine(Environment.CurrentDirectory, "overlay.txt");

    /// <summary>The scene as the game places it: the manager with its labels and the hidden console.</summary>
    static ValdeTroManager Scene(TempFolder folder, string serverUrl)
    {
        Host.NewSession(folder);
        ValdeTroApi.Reset();
        File.WriteAllText(WebserverFile, serverUrl + Environment.NewLine);
        var manager = new GameObject("ValdeTro").AddComponent<ValdeTroManager>();
        manager.ApiStatus = new GameObject("Status").AddComponent<Text>();
        manager.Version = new GameObject("Version").AddComponent<Text>();
        manager.ButtonText = new GameObject("Session").AddComponent<Text>();
        manager.BalanceText = new GameObject("Balance").AddComponent<Text>();
        manager.Console = new GameObject("Console");
        // The console starts hidden; typing the key sequence toggles it.
        manager.Console.SetActive(false);
        return manager;
    }

    static string ClosedPortUrl()
    {
        // Port 0 lets the OS pick a free port. Stopping the listener leaves that port closed, so
        // connections to the URL fail.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        listener.Stop();
        return url;
    }

    static void CleanUp()
    {
        File.Delete(WebserverFile);
        File.Delete(OverlayFile);
        ValdeTroApi.Reset();
    }

    [Fact]
    public void StartAuthenticatesAndShowsTheServerBalance()
    {
        using (var folder = new TempFolder())
        using (var server = new GameServer())
        {
            try
            {
                var manager = Scene(folder, server.Url);
                // One frame lets the manager authenticate and fill the version, session and user
                // labels in ConnectedColor. The balance arrives later, so it is awaited with
                // RunUntil.
                Engine.RunFrame();
                Assert.Equal("\nVersion:1.0.0-local\nAPI:" + server.Url, manager.Version.text);
                Assert.StartsWith("Session: ", manager.ApiStatus.text);
                Assert.Contains(".\nUser: #7001 (ValdeTroPlayer)\nApp 42", manager.ApiStatus.text);
                Assert.Equal(manager.ConnectedColor, manager.ApiStatus.color);
                Assert.Equal(manager.ConnectedColor, manager.Version.color);
                Assert.True(ValdeTroApi.IsInited);
                Assert.Equal("End Session", manager.ButtonText.text);

                Assert.True(Engine.RunUntil(() => manager.BalanceText.text.StartsWith("PLAYER BALANCE")));
                Assert.Equal("PLAYER BALANCE: \n{\"balance\":0}>", manager.BalanceText.text);
                Assert.EndsWith("\nServer-side session validation passed. User is 00000000-0000-1b59-0000-000000000000", manager.ApiStatus.text);
            }
            finally
            {
                CleanUp();
            }
        }
    }

    [Fact]
    public void InitIsRetriedThreeTimesAndAMissingServerIsReported()
    {
        using (var folder = new TempFolder())
        {
            try
            {
                var manager = Scene(folder, ClosedPortUrl());
                // With the client reported down and IsInited preset true, twenty one-second frames
                // yield exactly three init attempts. The status then shows the failure in
                // DisconnectedColor and IsInited is cleared.
                ValdeTroApi.ClientRunning = false;
                ValdeTroApi.IsInited = true;
                var tries = Host.Logged(() =>
                {
                    for (int i = 0; i < 20; i++)
                        Engine.RunFrame(1f);
                }).Count(l => l.Contains("Try init ValdeTroSDK"));
                Assert.Equal(3, tries);
                Assert.StartsWith("Connection failed... : ", manager.ApiStatus.text);
                Assert.Equal(manager.DisconnectedColor, manager.ApiStatus.color);
                Assert.False(ValdeTroApi.IsInited);

                // Once the client runs, ToggleSession starts a session; the server check against
                // the closed port is reported as unavailable. ShowInvoice still triggers a balance
                // refresh.
                ValdeTroApi.ClientRunning = true;
                manager.ToggleSession();
                Assert.True(Engine.RunUntil(() => manager.ApiStatus.text.Contains("Server-side session check unavailable")));
                Assert.Contains("\nServer-side session check unavailable. Run faux game server to enable it.", manager.ApiStatus.text);
                ValdeTroApi.Instance.ShowInvoice(new Uuid64(1), false);
                Assert.True(Engine.RunUntil(() => manager.BalanceText.text.StartsWith("PLAYER BALANCE")));
            }
            finally
            {
                CleanUp();
            }
        }
    }

    [Fact]
    public void TheButtonsDriveTheSessionTokensOverlayAndPurchases()
    {
        using (var folder = new TempFolder())
        using (var server = new GameServer())
        {
            try
            {
                var manager = Scene(folder, server.Url);
                Engine.RunUntil(() => manager.BalanceText.text.StartsWith("PLAYER BALANCE"));

                // ToggleSession alternates between shutting the API down and starting a session,
                // and the button label follows the state.
                manager.ToggleSession();
                Assert.Equal("Api shutdown success", manager.ApiStatus.text);
                Assert.Equal("Begin Session", manager.ButtonText.text);
                manager.ToggleSession();
                Assert.Equal("End Session", manager.ButtonText.text);
                // The SDK token is sdk- followed by 32 hex digits. The OpenID token must have
                // three dot-separated parts with an empty last part.
                manager.GetSdkAuthToken();
                Assert.Matches("^Sdk Auth Token = sdk-[0-9a-f]{32}$", manager.ApiStatus.text);
                manager.GetOpenIdConnectToken();
                Assert.Matches(@"^OpenId JWT Token is [\w+/]+\.[\w+/]+\.$", manager.ApiStatus.text);

                // In the editor, overlay and purchase only report that the overlay runs in the
                // editor and open nothing.
                manager.OpenOverlay();
                manager.IngamePurchase();
                Assert.StartsWith("Running overlay in editor", manager.ApiStatus.text);
                Assert.Empty(ValdeTroApi.OverlaysOpened);

                // Outside the editor the overlay URL comes from overlay.txt without its trailing
                // newline, and an OverlayStatusChanged event is reported.
                Application.isEditor = false;
                File.WriteAllText(OverlayFile, "http://127.0.0.1:1/shop\n");
                manager.OpenOverlay();
                Assert.Equal(new[] { "http://127.0.0.1:1/shop" }, ValdeTroApi.OverlaysOpened);
                Assert.Equal("[Event] OverlayStatusChanged(True)", manager.ApiStatus.text);

                Engine.RunUntil(() => manager.BalanceText.text.StartsWith("PLAYER BALANCE"));
                // A purchase creates one unpaid pack10 order. Showing its invoice reports the id
                // as 16 hex digits and refreshes a balance that stays 0 until the server marks the
                // order paid, then reads 10.
                manager.IngamePurchase();
                Assert.True(Engine.RunUntil(() => server.Orders.Count == 1));
                var order = server.Orders.Single();
                Assert.Equal("pack10", order.Pack);
                Assert.False(order.Paid);
                // Clearing the label makes RunUntil wait for a fresh balance instead of matching
                // the old text.
                manager.BalanceText.text = string.Empty;
                ValdeTroApi.Instance.ShowInvoice(new Uuid64(order.Id), false);
                Assert.Equal("[Event] InvoiceStatusChanged (0000000000000001, False)", manager.ApiStatus.text);
                Assert.True(Engine.RunUntil(() => manager.BalanceText.text.StartsWith("PLAYER BALANCE")));
                Assert.Equal("PLAYER BALANCE: \n{\"balance\":0}>", manager.BalanceText.text);

                server.MarkPaid(order.Id);
                manager.BalanceText.text = string.Empty;
                ValdeTroApi.Instance.ShowInvoice(new Uuid64(order.Id), false);
                Assert.True(Engine.RunUntil(() => manager.BalanceText.text.StartsWith("PLAYER BALANCE")));
                Assert.Equal("PLAYER BALANCE: \n{\"balance\":10}>", manager.BalanceText.text);

                // Fullscreen flips Screen.fullScreen, the second call flips it back, and Close
                // requests quit.
                bool fullScreen = Screen.fullScreen;
                manager.Fullscreen();
                Assert.NotEqual(fullScreen, Screen.fullScreen);
                manager.Fullscreen();
                manager.Close();
                Assert.True(Engine.QuitRequested);
            }
            finally
            {
                CleanUp();
            }
        }
    }

    [Fact]
    public void TheConsolePasswordTogglesTheConsole()
    {
        using (var folder = new TempFolder())
        {
            try
            {
                var manager = Scene(folder, ClosedPortUrl());
                // Each key press is followed by one frame, so every press is seen on its own
                // frame.
                Action<KeyCode[]> type = keys =>
                {
                    foreach (var key in keys)
                    {
                        Input.PressKey(key);
                        Engine.RunFrame();
                    }
                };
                type(new[] { KeyCode.A, KeyCode.B, KeyCode.Y, KeyCode.S, KeyCode.S });
                Assert.True(manager.Console.activeSelf);
                // A stray Q before the sequence does not stop it matching, and each full sequence
                // toggles the console again.
                type(new[] { KeyCode.Q, KeyCode.A, KeyCode.B, KeyCode.Y, KeyCode.S, KeyCode.S });
                Assert.False(manager.Console.activeSelf);
                type(new[] { KeyCode.A, KeyCode.B, KeyCode.Y, KeyCode.S, KeyCode.S });
                Assert.True(manager.Console.activeSelf);
            }
            finally
            {
                CleanUp();
            }
        }
    }

    [Fact]
    public void ValdeTroSdkAuthenticatesWhenTheManagerIsInited()
    {
        using (var folder = new TempFolder())
        {
            try
            {
                Scene(folder, ClosedPortUrl());
                // ValdeTroSDK keeps a private static Instance; clearing it lets this test's SDK
                // initialize even if an earlier test left one set.
                typeof(ValdeTroSDK).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                var sdk = SdkTests.Start(folder, "ValdeTro");
                Assert.Equal("ValdeTroSDK", sdk.PlatfromName());
                // Until the manager has authenticated, NickName shows loading... and Auth holds
                // back its callback. The next frame delivers ValdeTro auth with id ValdeTro7001.
                Assert.Equal("loading...", sdk.NickName());
                AuthValues auth = null;
                sdk.Auth(v => auth = v);
                Assert.Null(auth);

                Engine.RunFrame();
                Assert.Equal(Platform.ValdeTro, auth.Platform);
                Assert.Equal("ValdeTro7001", auth.Id);
                Assert.Equal("ValdeTroPlayer", sdk.NickName());
                // Friend lookups know only the current user: FriendInfo takes the prefixed id,
                // FriendName the bare 7001, and any other id gives null.
                Assert.Equal("ValdeTroPlayer", sdk.FriendInfo("ValdeTro7001").name);
                Assert.Equal("ValdeTroPlayer", sdk.FriendName("7001"));
                Assert.Null(sdk.FriendName("7"));

                // A second SDK from a fresh Creator refuses Init while the first is active,
                // logging Already initialized.
                var second = new ValdeTroSDK.Creator().GetSDK();
                Assert.Contains("Error [ValdeTroSDK] Already initialized", Host.Logged(() => Assert.False(second.Init(sdk))));
            }
            finally
            {
                CleanUp();
            }
        }
    }
}
