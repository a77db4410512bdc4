/*
 * Drives game-side components on an engine emulation. Each test opens a Host session in a
 * TempFolder and builds GameObjects with fog areas, a text fallback label, balance and singleton
 * assets, the revision reader, server-error flags or console helpers. It then checks their fields,
 * the log lines and the drawn gizmos. Components receive JSON that sets their serialized fields,
 * and Engine.RunFrame and Engine.DrawGizmos run the engine callbacks. PATH and Debug.isDebugBuild
 * are static, so the tests that change them restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Balance;
using Logs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Singleton asset loaded from Resources/GameConfig.json; Level shows that the JSON fields reach
/// the instance.
/// </summary>
public class GameConfig : SingletonScriptableObject<GameConfig>
{
    public int Level;
}

namespace Configs
{
    /// <summary>
    /// Its asset lives in the Resources/Configs subfolder.
    /// </summary>
    public class PathConfig : SingletonScriptableObject<PathConfig> { }

    /// <summary>
    /// There is no asset for this one, so Instance throws.
    /// </summary>
    public class MissingConfig : SingletonScriptableObject<MissingConfig> { }

    /// <summary>
    /// Its asset file has a different name and is matched through its $type entry.
    /// </summary>
    public class NamedConfig : SingletonScriptableObject<NamedConfig> { }

    /// <summary>
    /// Its type argument is GameConfig rather than itself, so creating it is refused.
    /// </summary>
    public class WrongConfig : SingletonScriptableObject<GameConfig> { }
}

public class GameComponentTests
{

    [Fact]
    public void FogAreasCoverTheirCellsAndDrawTheirBox()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            // A 4 by 3 grid with cell size 2 gives 12 map cells.
            new GameObject("Fog").AddComponent<FogOfWar>("{\"cellSize\":2,\"width\":4,\"height\":3}");
            Assert.Equal(12, FogOfWar.HiddenByPropMapData.Length);

            var corner = new GameObject("Corner");
            corner.transform.position = new Vector3(1.5f, 3, 0.5f);
            // The box around the corner covers cells 0 and 1 of the first row, and Props gives
            // them 0.5.
            var area = corner.AddComponent<FogOfWarHiddenByWallArea>("{\"xMin\":-2,\"xMax\":2,\"zMin\":-2,\"zMax\":0,\"Props\":true}");
            Assert.Equal(new[] { 0, 1 }, area.Coordinates);
            Assert.Equal(0.5f, area.Value);

            var edge = new GameObject("Edge");
            edge.transform.position = new Vector3(7, 0, 5);
            // Worked example: at x 7 and z 5 with cell size 2 the box lands in column 3 of row 2,
            // which is cell 11 in a 4-wide grid. Remove gives 0 even with Props set.
            var far = edge.AddComponent<FogOfWarHiddenByWallArea>("{\"xMin\":0,\"xMax\":2,\"zMin\":0,\"zMax\":0,\"Props\":true,\"Remove\":true}");
            Assert.Equal(new[] { 11 }, far.Coordinates);
            Assert.Equal(0f, far.Value);
            // An area with no flags gives 1.
            Assert.Equal(1f, new GameObject("Walls").AddComponent<FogOfWarHiddenByWallArea>().Value);

            // The destroyed area draws nothing. The remaining red box is centred at the corner's x
            // with y 0 and z -0.5, is 4 by 0.2 by 2, and the earlier gizmo colour is restored
            // afterwards.
            Gizmos.Drawn.Clear();
            Gizmos.color = new Color(0, 1, 0);
            UnityEngine.Object.Destroy(edge);
            Engine.DrawGizmos();
            var box = Gizmos.Drawn.Single(d => d.Value[1].x == 4);
            Assert.Equal(Color.red, box.Key);
            Assert.Equal(new Vector3(1.5f, 0, -0.5f), box.Value[0]);
            Assert.Equal(new Vector3(4, 0.2f, 2), box.Value[1]);
            Assert.Equal(new Color(0, 1, 0), Gizmos.color);
        }
    }

    [Fact]
    public void FogMapTakesItsAreasValuesOnStart()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            new GameObject("Fog").AddComponent<FogOfWar>("{\"width\":4,\"height\":3}");
            var cleared = new GameObject("Cleared");
            cleared.transform.position = new Vector3(1.5f, 0, 0.5f);
            cleared.AddComponent<FogOfWarHiddenByWallArea>("{\"Remove\":true}");
            var walls = new GameObject("Walls");
            walls.transform.position = new Vector3(1.5f, 0, 0.5f);
            walls.AddComponent<FogOfWarHiddenByWallArea>("{\"xMin\":-1,\"xMax\":1}");
            var props = new GameObject("Props");
            props.transform.position = new Vector3(3.5f, 0, 2.5f);
            props.AddComponent<FogOfWarHiddenByWallArea>("{\"Props\":true}");

            // RunFrame runs Start, which writes each area's value into the shared map. Cell 1 is
            // covered by both the walls and the Remove area and ends at 0, while the Props area
            // sets the last cell to 0.5.
            Engine.RunFrame();
            Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0.5f }, FogOfWar.HiddenByPropMapData);
        }
    }

    [Fact]
    public void TextFallsBackToTheUiLabelWhenTheFontLacksCharacters()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            var go = new GameObject("Label");
            var tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            // The font only has H, e, l, o and space; the inactive child Text is the fallback.
            tmp.font.characters = "Helo ";
            var child = new GameObject("Fallback");
            child.transform.SetParent(go.transform);
            child.SetActive(false);
            var ui = child.AddComponent<Text>();
            var label = go.AddComponent<TMProToDefaultTextFallback>();

            // Hello fits the font and goes to TMP. Annyeong needs missing characters, so TMP is
            // cleared and the UI Text takes it, and text reads back whichever one is in use.
            label.text = "Hello";
            Assert.Equal("Hello", tmp.text);
            Assert.Equal(string.Empty, ui.text);
            label.text = "Annyeong";
            Assert.Equal(string.Empty, tmp.text);
            Assert.Equal("Annyeong", ui.text);
            Assert.Equal("Annyeong", label.text);

            // Color and alpha are combined, and the result reaches both text components.
            label.Color = Color.red;
            label.alpha = 0.5f;
            label.raycastTarget = false;
            Assert.Equal(new Color(1, 0, 0, 0.5f), tmp.color);
            Assert.Equal(new Color(1, 0, 0, 0.5f), ui.color);
            Assert.False(tmp.raycastTarget || ui.raycastTarget);
            Assert.Equal(0.5f, label.alpha);

            // With neither text component present, the label reports white, alpha 0 and
            // raycastTarget true.
            var bare = new GameObject("Bare").AddComponent<TMProToDefaultTextFallback>();
            bare.text = "x";
            Assert.Equal(Color.white, bare.Color);
            Assert.Equal(0f, bare.alpha);
            Assert.True(bare.raycastTarget);
        }
    }

    [Fact]
    public void BalanceObjectsAreFoundByGuidNameAndType()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            // Repeated Load calls return the same cached dictionary.
            var dictionary = BalanceObjectsRuntimeDictionary.Load();
            Assert.Same(dictionary, BalanceObjectsRuntimeDictionary.Load());
            var version = dictionary.Get<VersionSettings>().Single();
            var revision = dictionary.Get<RevisionVersion>("b2a4e8f0-5c3d-4f6a-8e1b-7d9c0a2b3f02");
            Assert.Equal("1", version.NetworkProtocolVersion);
            Assert.Equal("6f1d3c1e-0b7a-4a53-9d0e-2f9b8c1d4e01", dictionary.GetGuid(version));
            Assert.Equal("RevisionVersion", dictionary.GetName(revision));
            Assert.Same(version, dictionary.Get("6f1d3c1e-0b7a-4a53-9d0e-2f9b8c1d4e01"));
            Assert.Equal(new BalanceObject[] { version, revision }, dictionary.Get<BalanceObject>());
            Assert.Null(dictionary.GetGuid(null));
            Assert.Null(dictionary.GetName(null));
            Assert.Null(dictionary.Get("missing"));

            VersionSettings wrong = null;
            // A guid that belongs to another type returns null and logs a single error naming the
            // guid and the requested type.
            var lines = Host.Logged(() => wrong = dictionary.Get<VersionSettings>("b2a4e8f0-5c3d-4f6a-8e1b-7d9c0a2b3f02"));
            Assert.Null(wrong);
            Assert.Equal("Error [Global] Failed to find object by guid b2a4e8f0-5c3d-4f6a-8e1b-7d9c0a2b3f02 and type Balance.VersionSettings", lines.Single());
        }
    }

    [Fact]
    public void RevisionsAreUnavailableWithoutCmdAndMarkersAreCut()
    {
        var revision = ScriptableObject.CreateInstance<RevisionVersion>();
        // With no working copy prepared, both revisions read unavailable and two lines are logged.
        var lines = Host.Logged(revision.UpdateRevision);
        Assert.Equal("unavailable", revision.SvnRevision);
        Assert.Equal("unavailable", revision.GitRevision);
        Assert.Equal(2, lines.Count);

        // getBetween returns the text between the two markers, and returns empty when the end
        // marker is absent.
        Assert.Equal(" 812\n", RevisionVersion.getBetween("URL: x\nRevision: 812\nNode Kind: dir", "Revision:", "Node Kind:"));
        Assert.Equal(string.Empty, RevisionVersion.getBetween("Revision: 812", "Revision:", "Node Kind:"));
    }

    /// <summary>
    /// Runs a tool in dir, requires exit code 0 and returns its standard output.
    /// </summary>
    static string Run(string dir, string file, string args)
    {
        var info = new System.Diagnostics.ProcessStartInfo(file, args) { WorkingDirectory = dir, RedirectStandardOutput = true, UseShellExecute = false };
        using (var process = System.Diagnostics.Process.Start(info))
        {
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }

    [Fact]
    public void RevisionsAreReadThroughTheCommandShell()
    {
        using (var folder = new TempFolder())
        {
            // Builds a real svn repository and working copy with one commit, plus a git repository
            // in the same folder, so both revisions exist.
            Run(folder.Path, "svnadmin", "create repo");
            Run(folder.Path, "svn", "checkout file://" + folder.Path + "/repo wc");
            var wc = Path.Combine(folder.Path, "wc");
            File.WriteAllText(Path.Combine(wc, "a.txt"), "a");
            Run(wc, "svn", "add a.txt");
            Run(wc, "svn", "commit -m one");
            Run(wc, "svn", "update");
            Run(wc, "git", "init -q");
            Run(wc, "git", "add a.txt");
            Run(wc, "git", "-c user.name=t -c user.email=t@example.com commit -q -m one");

            var path = Environment.GetEnvironmentVariable("PATH");
            // Prepends the stubs folder beside Host.Assets to PATH while UpdateRevision runs.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Path.GetDirectoryName(Host.Assets), "stubs") + Path.PathSeparator + path);
            try
            {
                Application.dataPath = wc;
                var revision = ScriptableObject.CreateInstance<RevisionVersion>();
                revision.UpdateRevision();
                // The expected values come from svn info and git rev-parse --short; the single
                // commit makes the svn revision 1.
                Assert.Equal(System.Text.RegularExpressions.Regex.Match(Run(wc, "svn", "info"), @"Revision: (\d+)").Groups[1].Value, revision.SvnRevision);
                Assert.Equal("1", revision.SvnRevision);
                Assert.Equal(Run(wc, "git", "rev-parse --short HEAD").Trim(), revision.GitRevision);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }

    [Fact]
    public void ServerErrorsAreEmulatedOnlyInDebugBuildsWithTheAsset()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            Application.dataPath = folder.Path;
            // With no asset present, every flag is false.
            Assert.False(ServerErrorEmulation.LoginSteam);

            Directory.CreateDirectory(Path.Combine(folder.Path, "Resources"));
            // The JSON keys are camelCase, and any key that is absent reads false.
            folder.File("Resources/ServerErrorEmulation.json", "{\"loginSteam\":true,\"getTitleData\":true}");
            Assert.True(ServerErrorEmulation.LoginSteam);
            Assert.True(ServerErrorEmulation.GetTitleData);
            Assert.False(ServerErrorEmulation.LinkCustomId);
            Assert.False(ServerErrorEmulation.ExecuteCloudScripte);
            // Outside a debug build the asset is ignored; the static flag is restored in finally.
            UnityEngine.Debug.isDebugBuild = false;
            try
            {
                Assert.False(ServerErrorEmulation.LoginSteam);
            }
            finally
            {
                UnityEngine.Debug.isDebugBuild = true;
            }
        }
    }

    [Fact]
    public void SingletonAssetsAreFoundByNameOrPathAndMustNameThemselves()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            Application.dataPath = folder.Path;
            Directory.CreateDirectory(Path.Combine(folder.Path, "Resources", "Configs"));
            folder.File("Resources/GameConfig.json", "{\"Level\":3}");
            folder.File("Resources/Configs/PathConfig.json", "{}");

            // GameConfig is found at the Resources root and PathConfig under Configs. Named.json
            // is matched by $type. MissingConfig throws with this message, and WrongConfig's
            // InvalidOperationException arrives wrapped in TargetInvocationException.
            Assert.Equal(3, GameConfig.Instance.Level);
            Assert.Same(GameConfig.Instance, GameConfig.Instance);
            Assert.NotNull(Configs.PathConfig.Instance);
            folder.File("Resources/Configs/Named.json", "{\"$type\":\"Configs.NamedConfig, Tests\"}");
            Assert.NotNull(Configs.NamedConfig.Instance);
            Assert.Equal("Configs.MissingConfig not found in resources", Assert.Throws<Exception>(() => Configs.MissingConfig.Instance).Message);
            var refused = Assert.Throws<TargetInvocationException>(() => ScriptableObject.CreateInstance<Configs.WrongConfig>());
            Assert.IsType<InvalidOperationException>(refused.InnerException);
        }
    }

    [Fact]
    public void ConsoleHelpersWriteTheirLines()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            var lines = Host.Logged(() =>
            {
                // LogToFilter and Watch append a CPAPI command line to their message, and adding
                // the remote server logs the disabled notice.
                ConsoleProDebug.LogToFilter("spawned", "AI");
                ConsoleProDebug.Watch("hp", "10");
                new GameObject("Remote").AddComponent<FlyingWormConsole3.ConsoleProRemoteServer>();
            });
            Assert.Equal(new[]
            {
                "Log spawned\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"AI\"}",
                "Log hp : 10\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"hp\"}",
                "Log Console Pro Remote Server is disabled in release mode, please use a Development build or define DEBUG to use it"
            }, lines);
        }
    }
}
