/*
 * Drives the PKI Express command-line program in-process. Each test calls run with the arguments a
 * shell would pass. It points HOME, the config folder and TMPDIR at a fresh per-test folder,
 * invokes Program.Main by reflection, and captures the console output and exit code. Dispose
 * removes the folder afterwards. Because that folder holds no licence, commands that need
 * activation fail, and several tests rely on this.
 */
using System.Reflection;

namespace WebPki.Tests;

/// <summary>
/// Runs the PKI Express program (094) through its own entry point, Program.Main, as the command
/// line does, with its settings and temporary files in a folder of the test's own.
/// </summary>
[Collection("pkie")]
public class PkiExpressTests : IDisposable
{
    /// <summary>
    /// Console.Out and environment variables are process-wide. Runs hold this lock so that one test
    /// never sees another's output or folders.
    /// </summary>
    private static readonly object consoleLock = new();
    // Taken once, before a run points TMPDIR into a test folder that is deleted afterwards.
    private static readonly string tempRoot = Path.GetTempPath();
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder, which Dispose
    /// then removes.
    /// </summary>
    private readonly string home = Directory.CreateDirectory(Path.Combine(tempRoot, "pkie-test-" + Guid.NewGuid().ToString("N"))).FullName;

    private (int code, string output) run(params string[] args)
    {
        lock (consoleLock)
        {
            // These are set again on every run because another test may have changed them. With
            // them set, the program finds its settings and licence only inside this test's folder.
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(home, "tmp")).FullName);
            // Passing true makes GetType throw if the type is missing, instead of returning null.
            var program = Assembly.Load("Melsano.PkiExpress").GetType("Melsano.PkiExpress.Program", true);
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The string array is wrapped as Main's single parameter. Passed bare, it would be
                // read as the list of parameters itself.
                var code = (int)program.GetMethod("Main", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { args });
                return (code, output.ToString());
            }
            finally
            {
                // Output is restored even when Main throws, so later tests and the runner write to
                // the real console.
                Console.SetOut(previous);
            }
        }
    }

    public void Dispose()
    {
        // Errors while deleting are ignored, so cleanup never fails a test.
        try { Directory.Delete(home, true); } catch { }
    }

    [Fact]
    public void HelpListsTheCommands()
    {
        var (code, output) = run("help");
        Assert.Equal(0, code);
        Assert.Contains("sign-cades", output);
        Assert.Contains("start-xml", output);
        Assert.Contains("listtimezones", output);
    }

    [Fact]
    public void HelpOfOneCommandShowsItsSyntax()
    {
        var (code, output) = run("help", "sign-hash");
        Assert.Equal(0, code);
        Assert.Contains("-p12", output);
    }

    [Fact]
    public void UnknownCommandIsBadSyntax()
    {
        var (code, output) = run("no-such-command");
        Assert.Equal(1, code);
        Assert.Contains("Unrecognized command: no-such-command", output);
    }

    [Fact]
    public void NewerMinimumVersionAsksForUpdate()
    {
        // A minimum version above the program's own wins over help and gives exit code 25.
        var (code, output) = run("help", "--min-ver", "999.0");
        Assert.Equal(25, code);
        Assert.Contains("requires PKI Express 999.0", output);
    }

    [Fact]
    public void UnknownOptionIsBadSyntaxAndPrintsTheSyntax()
    {
        // After the error, the command's own syntax is printed, which includes its name.
        var (code, output) = run("sign-hash", "AAAA", "--no-such-option");
        Assert.Equal(1, code);
        Assert.Contains("Invalid option --no-such-option", output);
        Assert.Contains("sign-hash", output);
    }

    [Fact]
    public void OptionWithoutItsValueIsBadSyntax()
    {
        // The message names the option by both its long and short forms, though only -p12 was
        // given.
        var (code, output) = run("sign-hash", "AAAA", "-p12");
        Assert.Equal(1, code);
        Assert.Contains("Expected value for --pkcs12 (-p12)", output);
    }

    [Fact]
    public void TooManyArgumentsIsBadSyntax()
    {
        var (code, output) = run("listtimezones", "extra");
        Assert.Equal(1, code);
        Assert.Contains("Too many arguments for command 'listtimezones'", output);
    }

    /// <summary>
    /// The files and TSA address named here need not exist. Every case is expected to stop at the
    /// missing machine licence with code 17 and the Portuguese message.
    /// </summary>
    [Theory]
    [InlineData("sign-hash", "AAAA", "-p12", "signer.pfx", "-pw", "1234")]
    [InlineData("sign-cades", "data.txt", "data.p7s")]
    [InlineData("listtimezones", "--utc-offset", "-03:00")]
    [InlineData("certificate read", "-f", "cert.cer")]
    [InlineData("importpfx", "signer.pfx", "-pw", "1234")]
    [InlineData("sign-pades", "in.pdf", "out.pdf", "-p12", "signer.pfx", "-pw", "1234", "-p", "pades-t")]
    [InlineData("sign-xml", "doc.xml", "out.xml", "-p12", "signer.pfx", "-pw", "1234")]
    [InlineData("sig-complete", "doc.xml", "transfer.json", "AAAA", "out.xml")]
    [InlineData("start-auth")]
    [InlineData("openpades", "in.pdf", "--validate")]
    [InlineData("timestamp-pdf", "in.pdf", "out.pdf", "--tsa-url", "http://127.0.0.1:9/tsa")]
    [InlineData("mergecms", "a.p7s", "b.p7s", "c.p7s")]
    public void CommandsNeedAnActivatedMachine(params string[] args)
    {
        var (code, output) = run(args);
        Assert.Equal(17, code);
        Assert.Contains("Nenhuma licença foi encontrada para esta máquina", output);
    }

    [Fact]
    public void ActivationCheckReportsNoLicence()
    {
        // The -c check gives the same code 17, but with an English message.
        var (code, output) = run("activate", "-c");
        Assert.Equal(17, code);
        Assert.Contains("No active license was found", output);
    }

    [Fact]
    public void ActivationWithoutLicenceAsksForOne()
    {
        // Activating without a licence argument gives its own code, 20.
        var (code, output) = run("activate");
        Assert.Equal(20, code);
        Assert.Contains("The license was not given", output);
    }
}
