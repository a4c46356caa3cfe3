/*
 * Sends the SDK's log to NLog through an in-memory target. It checks that each message keeps its
 * logger name and that the SDK's levels map to NLog's.
 */
using Melsano.Pki;
using Melsano.Pki.NLogConnector;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Pki.Tests;

/// <summary>
/// 078: the SDK's log goes to NLog with the levels mapped.
/// </summary>
public class NLogConnectorTests
{
    [Fact]
    public void SdkLogReachesNLog()
    {
        var target = new MemoryTarget("pki") { Layout = "${level}|${logger}|${message}" };
        var config = new LoggingConfiguration();
        config.AddRuleForAllLevels(target);
        // The rule covers all levels, so the trace message reaches the target too.
        LogManager.Configuration = config;

        NLogLogger.Configure();
        PkiConfig.Logger.Log(LogLevels.Warning, "a warning", "PkiTests");
        PkiConfig.Logger.Log(LogLevels.Trace, "a trace", "PkiTests");
        PkiConfig.Logger.Flush();

        // Warning becomes NLog's Warn and Trace stays Trace. The third argument of Log becomes the
        // logger name.
        Assert.Contains("Warn|PkiTests|a warning", target.Logs);
        Assert.Contains("Trace|PkiTests|a trace", target.Logs);
    }
}
