/*
 * Checks the Localization package: lookup and formatting by key, the choice of start-up language,
 * switching at run time, the order in which text sources load, and the editor tool that adds
 * texts. Start reruns Language's static initializer, so each call acts like a new play session.
 * When settings are given, it first writes LocalizationSettings.json, and it also sets
 * Application.isEditor. Tests that write settings or files start with NewSessionOnCopy, so their
 * changes land in a copy and the shipped Assets stay as they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
    /// <summary>Starts the localization as a new play session does, with the given settings.</summary>
    static void Start(TempFolder folder, string settings = null, bool editor = false)
    {
        if (settings != null)
            File.WriteAllText(Path.Combine(Application.dataPath, "Resources", "LocalizationSettings.json"), settings);
        Engine.Reset();
        Application.isEditor = editor;
        // RunClassConstructor runs the initializer only once per process, so the TypeInitializer
        // is also invoked directly to run it again on every start.
        RuntimeHelpers.RunClassConstructor(typeof(Localization.Language).TypeHandle);
        typeof(Localization.Language).TypeInitializer.Invoke(null, null);
    }

    /// <summary>
    /// Builds settings with ENG as the default and ENG and KO available; editor is the in-editor
    /// language, and system turns on using the system language by default.
    /// </summary>
    static string Settings(string editor, bool system)
    {
        return "{\"InEditorLangCode\":\"" + editor + "\",\"DefaultLangCode\":\"ENG\",\"UseSystemLanguagePerDefault\":" + (system ? "true" : "false") +
            ",\"AvailableLanguges\":[\"ENG\",\"KO\"],\"Sre2FilePath\":\"Localization/Strings.sre2\"}";
    }


    [Fact]
    public void TextsAreFoundByKeyAndMissingKeysAreListed()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            Start(folder);
            Assert.Equal("Yes", LC.T("Yes_Button_Text"));
            Assert.True(LC.HasKey("No_Button_Text"));
            Assert.False(LC.HasKey("Missing"));
            // A missing key returns the key itself and is recorded. Extra arguments are appended
            // with spaces, giving Gone 5 x with a trailing space, while a found text with no
            // placeholders ignores them.
            Assert.Equal("Missing", LC.T("Missing"));
            Assert.Equal("Gone 5 x ", LC.T("Gone", 5, "x"));
            Assert.Equal("No", LC.T("No_Button_Text", 5));
            // Missing keys are listed in the order in which T first asked for them.
            Assert.Equal(new[] { "Missing", "Gone" }, Localization.Language.GetMissingLocalization());
        }
    }

    [Fact]
    public void StartUpChoosesEditorThenSystemThenSavedLanguage()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSessionOnCopy(folder);
            // In the editor, InEditorLangCode decides the language.
            Start(folder, Settings("KO", false), editor: true);
            Assert.Equal(LanguageCode.KO, Localization.Language.CurrentLanguage());

            // With no saved choice and UseSystemLanguagePerDefault on, a Korean system language
            // selects KO and is stored under Localization_SystemLastLanguage.
            PlayerPrefs.DeleteAll();
            Application.systemLanguage = SystemLanguage.Korean;
            try
            {
                Start(folder, Settings("KO", true));
                Assert.Equal(LanguageCode.KO, Localization.Language.CurrentLanguage());
                Assert.Equal("KO", PlayerPrefs.GetString("Localization_SystemLastLanguage"));
                // A language switched to at run time is saved and wins at the next start, ahead of
                // the still Korean system language.
                Localization.Language.SwitchLanguage(LanguageCode.ENG);
                Start(folder);
                Assert.Equal(LanguageCode.ENG, Localization.Language.CurrentLanguage());
            }
            finally
            {
                // The system language is static engine state, so it is restored even if an assert
                // fails.
                Application.systemLanguage = SystemLanguage.English;
            }

            // A saved lowercase code is accepted; an unsupported saved code logs an error, and the
            // default ENG is used.
            PlayerPrefs.SetString("Localization_LastLanguage", "ko");
            Start(folder, Settings("KO", false));
            Assert.Equal(LanguageCode.KO, Localization.Language.CurrentLanguage());
            PlayerPrefs.SetString("Localization_LastLanguage", "ZH_CN");
            Assert.Contains("Error [Language] Please check support for this language: ZH_CN", Host.Logged(() => Start(folder)));
            Assert.Equal(LanguageCode.ENG, Localization.Language.CurrentLanguage());
        }
    }

    [Fact]
    public void SwitchingReloadsTextsAndRefreshesTheScene()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            Start(folder);
            var label = new GameObject("Yes");
            var text = label.AddComponent<Text>();
            // LocalizedAsset takes its serialized fields as JSON; after a frame it fills the Text
            // from its key.
            label.AddComponent<LocalizedAsset>("{\"Key\":\"Yes_Button_Text\"}");
            Engine.RunFrame();
            Assert.Equal("Yes", text.text);
            int switched = 0;
            Action count = () => switched++;
            Localization.Language.OnSwitchLangauge += count;

            // Switching by a code string raises OnSwitchLangauge once and refreshes the scene's
            // LocalizedAsset at once, with no extra frame.
            Assert.True(Localization.Language.SwitchLanguage("ko"));
            Localization.Language.OnSwitchLangauge -= count;
            Assert.Equal(1, switched);
            Assert.Equal("예", text.text);
            Assert.Equal("아니요", LC.T("No_Button_Text"));
            Assert.Equal("ko-KR", Localization.Language.CurrentCultureInfo.Name);

            // An unknown code becomes -1 and both errors are logged. ZH_CN, which is not among the
            // available languages, is refused too, and KO stays current.
            var errors = Host.Logged(() => Assert.False(Localization.Language.SwitchLanguage("xx")));
            Assert.Equal(new[] { "Error [Language] Could not switch from language KO to -1", "Error [Language] Please verify that you have the file: /Languages/Texts/-1" }, errors);
            Assert.False(Localization.Language.SwitchLanguage(LanguageCode.ZH_CN));
            Assert.Equal(LanguageCode.KO, Localization.Language.CurrentLanguage());
        }
    }

    [Fact]
    public void PlayersLoadResourcesThenCsvFilesThenTheDelegateAndTheEditorReadsTheSre2File()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSessionOnCopy(folder);
            Start(folder);
            Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Localization"));
            // Rows are id,text. A quoted field may hold commas, doubled quotes and newlines, and
            // the row broken row is logged as an error.
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Localization", "ENG.csv"), "2,Yeah\r\n9,\"Nine, \"\"quoted\"\"\nline\"\nbroken row\n");
            Directory.CreateDirectory(Path.Combine(folder.Path, "Localization"));
            // The persistent folder's CSV overrides streaming assets for the same id, so id 2 ends
            // as Yep, not Yeah.
            File.WriteAllText(Path.Combine(folder.Path, "Localization", "ENG.csv"), "2,Yep\n");
            // The delegate returns texts for each language; its one entry gives id 3 the key
            // No_Button_Text and overrides that key's text.
            Func<LanguageCode, List<LanguageString>> remote = code => new List<LanguageString> { new LanguageString { Id = 3, Key = "No_Button_Text", Value = code + " nope" } };
            Localization.Language.GetStringsDelegate = remote;
            try
            {
                Assert.Contains("Error [Global] broken row", Host.Logged(() => Localization.Language.SwitchLanguage(LanguageCode.ENG)));
            }
            finally
            {
                // GetStringsDelegate is static, so it is cleared even if the assert fails.
                Localization.Language.GetStringsDelegate = null;
            }
            Assert.Equal("Yep", Localization.Language.GetById(2));
            Assert.Equal("Nine, \"quoted\"\nline", Localization.Language.GetById(9));
            Assert.Equal("Yes", LC.T("Yes_Button_Text"));
            Assert.Equal("ENG nope", LC.T("No_Button_Text"));
            Assert.Equal("No_Button_Text", Localization.Language.GetKeyById(3));

            var sre2 = Path.Combine(Application.dataPath, "Localization", "Strings.sre2");
            // Adds two strings to the sre2 group: id 4 linked to id 2, and id 5 with an empty ENG
            // value.
            File.WriteAllText(sre2, File.ReadAllText(sre2).Replace("  </group>", "<string id=\"4\" alias=\"Linked\" link=\"2\"><text language=\"ENG\" value=\"x\" /></string>" +
                "<string id=\"5\" alias=\"Empty\" link=\"\"><text language=\"ENG\" value=\"\" /></string></group>"));
            // The editor reads the sre2 file: the linked string reads as ->2, and the empty one as
            // #id#alias.
            Start(folder, null, editor: true);
            Assert.Equal("Steam is not running. Quit the game?", LC.T("SteamNotRunningMessage"));
            Assert.Equal("->2", Localization.Language.GetById(4));
            Assert.Equal("#5#Empty", LC.T("Empty"));
            Assert.Equal("Linked", Localization.Language.GetKeyById(4));
        }
    }

    [Fact]
    public void SpecificCulturesAreFoundForNeutralSpecificAndUnknownNames()
    {
        // A neutral name yields its first specific culture, a specific name is kept, and an
        // unknown name falls back to the current culture.
        Assert.Equal("ko-KR", CultureInfoHelper.GetFirstSpecificCultureForCulture("KO").Name);
        Assert.Equal("en-GB", CultureInfoHelper.GetFirstSpecificCultureForCulture("en-GB").Name);
        Assert.Equal(System.Globalization.CultureInfo.CurrentCulture, CultureInfoHelper.GetFirstSpecificCultureForCulture("xx-YY"));
    }

    [Fact]
    public void TheEditorButtonAddsATextInEveryLanguageAndSaves()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSessionOnCopy(folder);
            Start(folder, null, editor: true);
            // The new text gets the next free id, 4 here, and the inspector's text gets 5.
            var added = SREHelper.AddNewText("Strings", "Play_Button_Text", "Play");
            Assert.Equal(4, added.Id);

            var inspector = new SREInspector { Key = "Quit_Button_Text" };
            // Text and AddToSre are private, so they are reached by reflection.
            typeof(SREInspector).GetField("Text", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(inspector, "Quit");
            var errors = Host.Logged(() => typeof(SREInspector).GetMethod("AddToSre", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(inspector, null));
            // No group named FromUnityEditor exists, so the text goes to the root and the fallback
            // is logged.
            Assert.Equal(new[] { "Error [Global] Group with name FromUnityEditor not found. Use root" }, errors);
            Assert.Equal(5, inspector.Id);
            Assert.True(inspector.HasText);

            // Reloading the saved file confirms that both texts were written, in KO as well as
            // ENG.
            var saved = new StringResEditor2.Core.Document();
            saved.LoadDocument(Path.Combine(Application.dataPath, "Localization", "Strings.sre2"));
            Assert.Equal("Play", saved.FindItemByID(4).Value["KO"]);
            Assert.Equal("Quit_Button_Text", saved.FindItemByID(5).Alias);
            Assert.Equal("Quit", saved.FindItemByID(5).Value["ENG"]);
            Assert.Same(saved.Root, saved.FindItemByID(5).Parent);
        }
    }
}
