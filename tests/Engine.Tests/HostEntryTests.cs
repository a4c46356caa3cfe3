/*
 * Checks the host entry helpers. The first is the split of process arguments at "--" into a tool
 * part and a web part. The second is the command manager, which finds a command by its name and
 * reports success or failure as an exit code of 0 or 1.
 */
using Melsano.Spa.Engine.Commands;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Engine.Tests;

public class HostEntryTests
{
    [Fact]
    public void SplitWebAndToolArgs_ToolBeforeSeparator_WebAfter()
    {
        // Words before the separator go to the tool and those after it to the web host, without
        // the separator itself.
        new[] { "update-db", "--force", "--", "--urls", "http://127.0.0.1:5000" }.SplitWebAndToolArgs(out var web, out var tool);
        Assert.Equal(new[] { "update-db", "--force" }, tool);
        Assert.Equal(new[] { "--urls", "http://127.0.0.1:5000" }, web);
    }

    [Fact]
    public void SplitWebAndToolArgs_OptionsOnly_RunsWebApp()
    {
        new[] { "--urls", "http://127.0.0.1:5000" }.SplitWebAndToolArgs(out var web, out var tool);
        // With no separator and only options, the tool part stays null and every argument goes to
        // the web host.
        Assert.Null(tool);
        Assert.Equal(2, web.Length);
    }

    [Fact]
    public async Task CommandManager_RunsNamedCommand_AndRefusesUnknown()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddCommandLineTool().AddCommand<GenerateEncryptionKeyCommand>();
        using var provider = services.BuildServiceProvider();
        var manager = provider.GetRequiredService<CommandManager>();

        Assert.Equal(0, await manager.RunAsync(provider, new List<string> { "generate-encryption-key" }));
        Assert.Equal(1, await manager.RunAsync(provider, new List<string> { "no-such-command" }));
        // The name comes from the type: UpdateDBCommand gives update-db even though this type was
        // never registered.
        Assert.Equal("update-db", CommandManager.GetCommandInfo(typeof(UpdateDBCommand)).Name);
    }

    private class UpdateDBCommand : ICommand
    {
        public Task RunAsync(List<string> args) => Task.CompletedTask;
    }
}
