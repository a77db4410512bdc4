/*
 * Checks the log sinks: module configs read from the LogSettings asset, the asset's inspector
 * buttons, the ReleaseLog file writer and the LogglyLogs uploader. LogSettings keeps its loaded
 * asset in a private static field. Tests clear that field by reflection before and after, so the
 * next access loads the asset again. The four nested classes are empty module configs that the
 * tests read and register by their class names.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Logs;
using UnityEngine;
using Xunit;

public class LogSinkTests
{
    public class Listed : LogModuleConfigFromLogSettings<Listed> { }
    public class Unlisted : LogModuleConfigFromLogSettings<Unlisted> { }
    public class Early : LogModuleConfigFromLogSettings<Early> { }
    public class Added : LogModuleConfigFromLogSettings<Added> { }

    /// <summary>Forgets the loaded LogSettings asset, as a new play session does.</summary>
    static void ForgetLogSettings()
    {
        typeof(LogSettings).GetField("logSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// Calls a private parameterless method of LogSettings by name.
    /// </summary>
    static void Press(LogSettings settings, string button)
    {
        typeof(LogSettings).GetMethod(button, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, null);
    }

    [Fact]
    public void ModulesTakeTheirSettingsFromTheAssetOrKeepTheirOwn()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            // Pointing dataPath at the empty folder means no LogSettings.json exists yet.
            Application.dataPath = folder.Path;
            ForgetLogSettings();
            try
            {
                // With no asset, a module is enabled for all levels.
                Assert.True(Early.Instance.Enabled);
                Assert.Equal((LogLevel)~0, Early.Instance.LogLevels);

                Directory.CreateDirectory(Path.Combine(folder.Path, "Resources"));
                // Once the file exists, modules read it on access, even Early, which was read
                // before it existed; an unlisted module stays enabled for all levels.
                folder.File("Resources/LogSettings.json", "{\"LogConfigs\":[{\"Name\":\"Listed\",\"LogEnabled\":true,\"LogLevel\":16}," +
                    "{\"Name\":\"Early\",\"LogEnabled\":false,\"LogLevel\":2}]}");
                Assert.False(Early.Instance.Enabled);
                Assert.True(Listed.Instance.Enabled);
                Assert.Equal(LogLevel.Error, Listed.Instance.LogLevels);
                Assert.True(Unlisted.Instance.Enabled);
                Assert.Equal((LogLevel)~0, Unlisted.Instance.LogLevels);

                // Only the error from Listed gets through: its info is below Listed's level, and
                // Early is disabled.
                int sent = 0;
                LogEventHandler count = (ref LogEvent e) => sent++;
                Logger.OnLogEvent += count;
                LogModule<Listed>.i("not an error");
                LogModule<Early>.e("disabled");
                LogModule<Listed>.e("error");
                Logger.OnLogEvent -= count;
                Assert.Equal(1, sent);
            }
            finally
            {
                ForgetLogSettings();
            }
        }
    }

    [Fact]
    public void InspectorButtonsListEveryModuleOnceAndSwitchThemAll()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            ForgetLogSettings();
            try
            {
                // This is the shipped asset, so only names added beyond its shipped list are
                // compared.
                var settings = LogSettings.Settings;
                var shipped = settings.LogConfigs.Select(l => l.Name).ToList();
                Added.Instance.LogLevels = LogLevel.Error;
                // Pressing twice must not duplicate entries, and the module's own level stays as
                // set.
                Press(settings, "UpdateLogConfigs");
                Press(settings, "UpdateLogConfigs");

                var added = settings.LogConfigs.Select(l => l.Name).Except(shipped).ToList();
                Assert.Equal(new[] { "Added", "Early", "Listed", "Unlisted" }, added.OrderBy(n => n));
                Assert.Equal(settings.LogConfigs.Count, settings.LogConfigs.Select(l => l.Name).Distinct().Count());
                var entry = settings.LogConfigs.Single(l => l.Name == "Added");
                Assert.True(entry.LogEnabled);
                Assert.Equal(LogLevel.Error, Added.Instance.LogLevels);

                // Disable and Enable set LogEnabled on every entry.
                Press(settings, "DisableLogConfigs");
                Assert.All(settings.LogConfigs, l => Assert.False(l.LogEnabled));
                Press(settings, "EnableLogConfigs");
                Assert.All(settings.LogConfigs, l => Assert.True(l.LogEnabled));
            }
            finally
            {
                ForgetLogSettings();
            }
        }
    }

    [Fact]
    public void ReleaseLogWritesEveryEventToItsFile()
    {
        using (var folder = new TempFolder())
        {
            Host.NewSession(folder);
            Application.dataPath = folder.Path;
            Application.isEditor = false;
            var logs = Path.Combine(folder.Path, "logs");
            Directory.CreateDirectory(logs);
            // Three old files are written with pauses so their times differ; with StoredLogCounts
            // 2, the oldest goes when the new log starts, leaving old1, old2 and the new file.
            foreach (var name in new[] { "old0.txt", "old1.txt", "old2.txt" })
            {
                File.WriteAllText(Path.Combine(logs, name), name);
                System.Threading.Thread.Sleep(20);
            }

            var first = new GameObject("Logs");
            first.AddComponent<ReleaseLog>("{\"LogRelativePath\":\"logs\",\"StoredLogCounts\":2,\"stackTraceSource\":\"Native\"}");
            var files = Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(n => n).ToList();
            Assert.Equal(3, files.Count);
            Assert.Equal(new[] { "old1.txt", "old2.txt" }, files.Take(2));
            var file = Path.Combine(logs, files[2]);
            // The new log is named by its start time, from the year down to seconds.
            Assert.Matches(@"^ReleaseLog_\d{4}_\d\d_\d\d_\d\d_\d\d_\d\d\.txt$", files[2]);

            Func<string> extra = () => "EXTRA: score 7";
            // Extra info is written after the message of events logged while it is registered, and
            // not after later ones.
            ReleaseLog.RegisterAdditionalLogsInfo(extra);
            LogModule.e("failed {0}", 1);
            ReleaseLog.UnregisterAdditionalLogsInfo(extra);
            LogModule.i("plain");
            // After these frames the file is expected to hold exactly two memory entries.
            Engine.RunFrame();
            Engine.RunFrame(5);
            Engine.RunFrame(6);
            var text = File.ReadAllText(file);
            Assert.Contains("TYPE: Error" + Environment.NewLine, text);
            Assert.Matches(@"TIME: \d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d\d", text);
            // An error carries a native stack trace, while an info event has an empty one.
            Assert.Contains("MESSAGE: failed 1" + Environment.NewLine + "EXTRA: score 7" + Environment.NewLine + "STACKTRACE: NATIVE:   at ", text);
            Assert.Contains("MESSAGE: plain" + Environment.NewLine + "STACKTRACE: NATIVE: " + Environment.NewLine, text);
            Assert.Equal(2, text.Split(new[] { "MESSAGE: Memory: total: " }, StringSplitOptions.None).Length - 1);

            // On quit, a file matching output_log_*.txt appears in the logs folder.
            File.WriteAllText(Path.Combine(folder.Path, "output_log.txt"), "native log");
            Application.Quit();
            Assert.Single(Directory.GetFiles(logs, "output_log_*.txt"));

            // Adding a second ReleaseLog destroys the first, leaving one instance.
            var second = new GameObject("Logs2").AddComponent<ReleaseLog>("{\"LogRelativePath\":\"logs\",\"StoredLogCounts\":10,\"stackTraceSource\":\"Both\",\"simpleFormat\":true}");
            Assert.False(first);
            Assert.Same(second, UnityEngine.Object.FindObjectOfType<ReleaseLog>());
            ReleaseLog.RegisterAdditionalLogsInfo(extra);
            // CleanUpAdditionalLogsInfo drops all registered extras, so EXTRA never shows in the
            // new file.
            ReleaseLog.CleanUpAdditionalLogsInfo();
            LogModule.i("simple");
            LogModule.e("bad");
            text = File.ReadAllText(Directory.GetFiles(logs, "ReleaseLog_*.txt").OrderBy(n => n).Last());
            // In simple format an info event ends right after its message, and Both writes the
            // native trace followed by a SELFMADE one.
            Assert.Contains("MESSAGE: simple" + Environment.NewLine + Environment.NewLine, text);
            Assert.Contains("MESSAGE: bad" + Environment.NewLine + "STACKTRACE: NATIVE:   at ", text);
            Assert.Contains(Environment.NewLine + "SELFMADE:   at ", text);
            Assert.DoesNotContain("EXTRA", text);
            UnityEngine.Object.Destroy(second.gameObject);
        }
    }

    [Fact]
    public void LogglyLogsPostsTheEnabledLevelsToTheLogInput()
    {
        using (var folder = new TempFolder())
        using (var server = new Servers.LogInputServer())
        {
            Host.NewSession(folder);
            // Requests go through the local LogInputServer as a proxy, and certificate checks use
            // TrustStandIns.
            Environment.SetEnvironmentVariable("http_proxy", server.Url);
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            ServicePointManager.ServerCertificateValidationCallback = Servers.LocalHttpServer.TrustStandIns;
            // OnHandle lets callers add form fields, so Scene shows up in the posted form.
            Action<WWWForm> addField = form => form.AddField("Scene", "test");
            LogglyLogs.OnHandle += addField;
            PhotonNetwork.JoinLocalRoom("room 1", 7);
            try
            {
                // This sink is enabled for release only, and the test expects only the t2 sink to
                // post.
                new GameObject("Release only").AddComponent<LogglyLogs>("{\"EnableInRelease\":true,\"LogLogs\":true,\"LogWarnings\":true,\"Token\":\"t1\"}");
                var sink = new GameObject("Loggly").AddComponent<LogglyLogs>("{\"EnableInDebug\":true,\"LogLogs\":true,\"LogExceptions\":true,\"Token\":\"t2\"}");
                // Only the info message is posted: the t2 sink logs logs and exceptions, but not
                // this error.
                LogModule.e("an error goes out as a warning");
                LogModule.i("hello {0}", "log");
                Assert.True(Engine.RunUntil(() => server.Received.Count > 0));
                // Runs 20 more frames to show that no second post arrives.
                Engine.RunUntil(() => false, 20);

                var form = server.Received.Single();
                Assert.Equal("t2", server.LastToken);
                Assert.True(server.LastSecure);
                Assert.Equal("Log", form["LEVEL"]);
                Assert.Equal("hello log", form["Message"]);
                Assert.Equal(string.Empty, form["Stack_Trace"]);
                Assert.Equal(SystemInfo.deviceModel, form["Device_Model"]);
                Assert.Equal(Application.version, form["Version"]);
                Assert.Equal("room 1", form["Room_Name"]);
                Assert.Equal("7", form["Player_ID"]);
                Assert.Equal("test", form["Scene"]);
                // Log-level posts carry no Memory field.
                Assert.False(form.ContainsKey("Memory"));

                // Raising the event directly lets a Critical event with its own stack trace reach
                // the sink; it posts as Exception and includes Memory.
                var raise = (LogEventHandler)typeof(Logger).GetField("OnLogEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var critical = new LogEvent { logLevel = LogLevel.Critical, message = "crash", stackTrace = "at Game" };
                raise(ref critical);
                Assert.True(Engine.RunUntil(() => server.Received.Count == 2));
                Assert.Equal("Exception", server.Received[1]["LEVEL"]);
                Assert.Equal("at Game", server.Received[1]["Stack_Trace"]);
                Assert.StartsWith("total: ", server.Received[1]["Memory"]);

                // A disabled sink stops posting.
                sink.enabled = false;
                LogModule.i("unhooked");
                Engine.RunUntil(() => false, 20);
                Assert.Equal(2, server.Received.Count);
            }
            finally
            {
                // The proxy, the certificate callback and the room are process-wide, so they are
                // restored in finally.
                LogglyLogs.OnHandle -= addField;
                PhotonNetwork.LeaveLocalRoom();
                Environment.SetEnvironmentVariable("http_proxy", null);
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }
    }
}
