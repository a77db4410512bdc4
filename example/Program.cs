/*
 * Main's order matters. A fresh temp folder becomes the current directory and holds the persistent
 * data, and Application.dataPath points at the nearest Assets folder above the binary. Both
 * servers start, and the address file and proxy settings are in place, before the scene is built.
 * Steam is prepared unless --outside-steam is given, then the scene is built and SDK sign-in
 * requested. Frames run with a 5 ms pause each; after a half-second wait, the scene's texts, the
 * release log and what both servers recorded are read, and the folder is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using BellaNo;
using Localization;
using Servers;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Plays the engine's part: data folders, the local servers, one scene built in code, frames
    /// until the game quits or the frame limit, then what the scripts logged and the servers got.
    /// Started with --outside-steam, the game is not started through the Steam client.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// With the 5 ms sleep after each frame, 300 frames spend at least about 1.5 s sleeping.
        /// </summary>
        const int FrameLimit = 300;

        public static int Main(string[] args)
        {
            // The "N" format gives 32 hex digits without dashes, so each run gets its own folder
            // name.
            var work = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            // Relative paths used later, such as webserver.txt and steam_appid.txt, land in the
            // work folder because it is now the current directory.
            Environment.CurrentDirectory = work;
            // FindAssets throws if no Assets/Resources folder is found, before either server is
            // started.
            Application.dataPath = FindAssets();
            Application.persistentDataPath = Path.Combine(work, "persistent");

            using (var gameServer = new GameServer())
            using (var logInput = new LogInputServer())
            {
                File.WriteAllText("webserver.txt", gameServer.Url + Environment.NewLine);
                Environment.SetEnvironmentVariable("http_proxy", logInput.Url);
                Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
                // This comes after the two variables are set, so the proxy taken from the system
                // settings here can reflect them.
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                // From here on every HTTPS certificate check in the process is decided by the
                // LocalHttpServer callback.
                ServicePointManager.ServerCertificateValidationCallback = LocalHttpServer.TrustStandIns;
                if (!args.Contains("--outside-steam"))
                    StartThroughSteam();

                var scene = BuildScene();
                var sdk = SDK.SDK.GetOrCreate();
                SDK.AuthValues auth = null;
                // auth stays null unless the callback runs before the results are printed, and
                // then it prints as empty.
                if (sdk)
                    sdk.Auth(values => auth = values);

                int frames = 0;
                while (!Engine.QuitRequested && frames < FrameLimit)
                {
                    Engine.RunFrame();
                    System.Threading.Thread.Sleep(5);
                    frames++;
                }
                // A quit is asked for here only when the frame limit, not the game, ended the
                // loop.
                if (!Engine.QuitRequested)
                    Application.Quit();
                // Requests still under way reach the servers.
                System.Threading.Thread.Sleep(500);

                Console.WriteLine();
                Console.WriteLine("== after {0} frames ==", frames);
                Console.WriteLine("platform: {0}, auth: {1}", sdk ? sdk.PlatfromName() : "none", auth);
                // Passing true includes inactive objects; the first Text found is the YesLabel's,
                // as that child is attached before the manager's texts.
                Console.WriteLine("localized text: {0}", scene.GetComponentInChildren<Text>(true).text);
                var manager = UnityEngine.Object.FindObjectOfType<ValdeTroManager>();
                // Line breaks are replaced so each status prints on one console line.
                Console.WriteLine("ValdeTro status: {0}", manager.ApiStatus.text.Replace("\n", " | "));
                Console.WriteLine("ValdeTro balance: {0}", manager.BalanceText.text.Replace("\n", " "));
                // Single throws unless exactly one ReleaseLog_*.txt exists in Logs, the
                // LogRelativePath given to ReleaseLog in BuildScene.
                var releaseLog = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Logs"), "ReleaseLog_*.txt").Single();
                var written = File.ReadAllLines(releaseLog).Count(line => line.StartsWith("MESSAGE: "));
                Console.WriteLine("release log: {0} messages written to {1}", written, Path.GetFileName(releaseLog));
                Console.WriteLine("log input received {0} forms, e.g.:", logInput.Received.Count);
                // Only the first three forms are printed, by their LEVEL and Message fields.
                foreach (var form in logInput.Received.Take(3))
                    Console.WriteLine("  {0}: {1}", form["LEVEL"], form["Message"]);
                Console.WriteLine("game server orders: {0}", gameServer.Orders.Count);
            }
            // The current directory is moved out of the work folder before that folder and
            // everything in it is deleted.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(work, true);
            return 0;
        }

        static string FindAssets()
        {
            // Walks from the program's folder up to the file system root.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources")))
                    return Path.Combine(dir.FullName, "Assets");
            }
            throw new DirectoryNotFoundException("Assets");
        }

        /// <summary>The game is launched by the local Steam client, which knows its stats and achievements.</summary>
        static void StartThroughSteam()
        {
            File.WriteAllText("steam_appid.txt", "480");
            SteamClient.DefineStat("Wins", 1000);
            SteamClient.DefineStat("Kills", 100000);
            SteamClient.DefineAchievement("FirstWin");
            SteamClient.DefineAchievement("Veteran");
        }

        /// <summary>The scene as the game places it.</summary>
        static GameObject BuildScene()
        {
            var root = new GameObject("Scene");
            // Each component gets its field values as JSON text; the ReleaseLog writes under Logs
            // in the persistent folder, where Main looks for it.
            Attach(root, "ReleaseLog").AddComponent<ReleaseLog>("{\"LogRelativePath\":\"Logs\",\"StoredLogCounts\":5,\"stackTraceSource\":\"Native\"}");
            Attach(root, "LogglyLogs").AddComponent<LogglyLogs>("{\"EnableInDebug\":true,\"LogLogs\":true,\"LogWarnings\":true,\"LogErrors\":true,\"LogExceptions\":true,\"Token\":\"example-token\"}");

            var label = Attach(root, "YesLabel");
            label.AddComponent<Text>();
            // LocalizedAsset finds its Text with GetComponent, so both must sit on the same
            // object.
            label.AddComponent<LocalizedAsset>("{\"Key\":\"Yes_Button_Text\"}");

            var manager = Attach(root, "ValdeTroManager").AddComponent<ValdeTroManager>();
            manager.ApiStatus = Attach(root, "ApiStatus").AddComponent<Text>();
            manager.Version = Attach(root, "Version").AddComponent<Text>();
            manager.ButtonText = Attach(root, "SessionButton").AddComponent<Text>();
            manager.BalanceText = Attach(root, "Balance").AddComponent<Text>();
            manager.Console = Attach(root, "Console");
            manager.Console.SetActive(false);
            return root;
        }

        static GameObject Attach(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // Every object hangs under the root, so searches from the returned root reach them
            // all.
            child.transform.SetParent(parent.transform);
            return child;
        }
    }
}
