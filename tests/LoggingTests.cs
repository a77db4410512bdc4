/*
 * Checks that module messages reach Logger.OnLogEvent subscribers and the console only as the
 * module's config allows. TestModule makes Enabled switchable through On. The finally block
 * restores On and all levels, because Instance is shared by every use of TestModule.
 */
using System.Collections.Generic;
using Logs;
using Xunit;

public class LoggingTests
{
    public class TestModule : LogModuleConfig<TestModule>
    {
        public bool On = true;

        public override bool Enabled
        {
            get { return On; }
        }
    }

    [Fact]
    public void ModuleMessagesReachTheSinksAsTheConfigAllows()
    {
        var events = new List<LogEvent>();
        LogEventHandler handler = (ref LogEvent e) => events.Add(e);
        Logger.OnLogEvent += handler;
        var config = LogModuleConfig<TestModule>.Instance;
        List<string> logged;
        try
        {
            logged = Host.Logged(() =>
            {
                // Two of the four messages pass: info is cut once LogLevels is Error, and nothing
                // passes once On is false.
                LogModule<TestModule>.e("failed {0}", 42);
                LogModule<TestModule>.i("started");
                config.LogLevels = LogLevel.Error;
                LogModule<TestModule>.i("hidden");
                config.On = false;
                LogModule<TestModule>.e("hidden too");
            });
        }
        finally
        {
            Logger.OnLogEvent -= handler;
            config.On = true;
            config.LogLevels = (LogLevel)~0;
        }

        Assert.Equal(2, events.Count);
        Assert.Equal(LogLevel.Error, events[0].logLevel);
        Assert.Equal("failed 42", events[0].message);
        // An error carries a stack trace that includes the calling test, while an info event
        // carries an empty one.
        Assert.Contains("ModuleMessagesReachTheSinks", events[0].stackTrace);
        Assert.Equal(LogLevel.Info, events[1].logLevel);
        Assert.Equal("started", events[1].message);
        Assert.Equal(string.Empty, events[1].stackTrace);
        Assert.Equal(new[] { "Error [TestModule] failed 42", "Log [TestModule] started" }, logged);
    }
}
