/*
 * Runs engine commands against the shared test site and checks their exit codes and printed
 * output. The run helper splits the arguments and builds a fresh host from the given settings. It
 * then captures console output and reads Environment.ExitCode. Both are process-wide state, so
 * these facts share the site collection, whose tests xUnit never runs in parallel.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Hosting;
using Npgsql;
using Xunit;

namespace Engine.Tests.Site;

/// <summary>The engine's command line tool, run as a site's Main runs it: RunWebAppOrToolWithMelsanoSpa with the tool arguments.</summary>
[Collection("site")]
public class CommandTests
{
    private readonly TestSiteHost site;
    public CommandTests(TestSiteHost site) => this.site = site;

    /// <summary>
    /// Each call builds and disposes its own host, so one fact's settings, such as a different
    /// database or blob path, never leak into another.
    /// </summary>
    private (int exitCode, string output) run(Dictionary<string, string?> settings, params string[] args)
    {
        args.SplitWebAndToolArgs(out var webArgs, out var toolArgs);
        using var host = site.CreateHostBuilder(settings, webArgs).Build();
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // Preset to -1 so that a command which never sets the exit code reads as a failure,
            // not as a leftover 0.
            Environment.ExitCode = -1;
            host.RunWebAppOrToolWithMelsanoSpa(toolArgs);
            return (Environment.ExitCode, output.ToString());
        }
        finally
        {
            // The console and exit code are restored even when the command throws, so later facts
            // and the test process do not inherit them.
            Console.SetOut(console);
            Environment.ExitCode = 0;
        }
    }

    [Fact]
    public void UpdateDB_MigratesANewDatabase_AndInstallsHangfire()
    {
        var settings = site.Settings();
        // A fresh database name per run, so update-db has to create and migrate the database from
        // nothing.
        var dbName = "engine_cli_" + Guid.NewGuid().ToString("N");
        settings["ConnectionStrings:DefaultConnection"] = $"{TestSiteHost.PgServer};Database={dbName}";
        try
        {
            Assert.Equal(0, run(settings, "update-db").exitCode);
            using var conn = new NpgsqlConnection(settings["ConnectionStrings:DefaultConnection"]);
            conn.Open();
            using var cmd = new NpgsqlCommand("select count(*) from information_schema.tables where table_schema = 'hangfire' and table_name = 'job'", conn);
            // The Hangfire job table existing shows the Hangfire schema was installed along with
            // the migrations.
            Assert.Equal(1L, (long)cmd.ExecuteScalar()!);
        }
        finally
        {
            // Pooled connections to the new database are cleared first and the drop uses force, so
            // lingering sessions cannot block it.
            NpgsqlConnection.ClearAllPools();
            using var admin = new NpgsqlConnection($"{TestSiteHost.PgServer};Database=postgres");
            admin.Open();
            new NpgsqlCommand($"drop database if exists {dbName} with (force)", admin).ExecuteNonQuery();
        }
    }

    [Fact]
    public void InitBlobStorage_AndPutBlob_StoreInTheConfiguredFolder()
    {
        var settings = site.Settings();
        settings["BlobStorage:Path"] = Path.Combine(site.BlobPath, "cli");
        // The file system provider makes its folders as it writes: initializing has nothing to do for it.
        Assert.Equal(0, run(settings, "init-blob-storage").exitCode);

        var file = Path.GetTempFileName();
        File.WriteAllText(file, "blob via cli");
        try
        {
            Assert.Equal(0, run(settings, "put-blob", "Assets", "hello.txt", file).exitCode);
            Assert.Contains(Directory.EnumerateFiles(settings["BlobStorage:Path"]!, "*", SearchOption.AllDirectories), f => File.ReadAllText(f) == "blob via cli");
            // put-blob given a folder but no name or file exits with 1.
            Assert.Equal(1, run(settings, "put-blob", "Assets").exitCode);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void HashRootPassword_AndGenerateEncryptionKey_PrintWhatTheSettingsTake()
    {
        var (exitCode, output) = run(site.Settings(), "hash-root-password", "p4ss");
        Assert.Equal(0, exitCode);
        var hasher = new PasswordHasher<User>();
        // Every line long enough to be a hash is verified against the password, so the check does
        // not depend on where the hash appears in the output.
        Assert.Contains(output.Split('\n'), line => line.Trim().Length > 20 && hasher.VerifyHashedPassword(new User(), line.Trim(), "p4ss") != PasswordVerificationResult.Failed);

        (exitCode, output) = run(site.Settings(), "generate-encryption-key");
        Assert.Equal(0, exitCode);
        // A key is recognized as a 44-character line that decodes from Base64 to exactly 32 bytes.
        Assert.Contains(output.Split('\n'), line => line.Trim().Length == 44 && Convert.FromBase64String(line.Trim()).Length == 32);
    }

    [Fact]
    public void TestEmail_SendsThroughTheConfiguredSender_UnknownCommandFails()
    {
        Assert.Equal(0, run(site.Settings(), "test-email", "ops@localhost").exitCode);
        // Sent is shared with the site's mail outbox, so it is read under its lock.
        lock (OutboxProviderFactory.Sent) Assert.Contains(OutboxProviderFactory.Sent, m => m.Subject == "Test e-mail");
        Assert.Equal(1, run(site.Settings(), "no-such-command").exitCode);
    }

    [Fact]
    public void NormalizeDataProtectionKeys_RunsOnTheSiteDatabase()
    {
        Assert.Equal(0, run(site.Settings(), "normalize-data-protection-keys").exitCode);
    }
}
