/*
 * Checks what starting the shared test site leaves behind: a migrated database, the Hangfire
 * schema, the blob folder and a working system info endpoint. It also checks that start stops when
 * the SDK licence setting is empty or not Base64.
 */
using Microsoft.AspNetCore.Hosting;
using Npgsql;
using Xunit;

namespace Engine.Tests.Site;

[Collection("site")]
public class StartTests
{
    private readonly TestSiteHost site;
    public StartTests(TestSiteHost site) => this.site = site;

    [Fact]
    public async Task Start_MigratesDatabase_InstallsHangfire_InitializesBlobStorage_RunsInitializers()
    {
        using var conn = new NpgsqlConnection($"{TestSiteHost.PgServer};Database={site.DbName}");
        conn.Open();
        using var cmd = new NpgsqlCommand("select count(*) from information_schema.tables where (table_schema = 'hangfire' and table_name = 'job') or table_name in ('Subscriptions', '__EFMigrationsHistory')", conn);
        // The query matches three tables: the Hangfire job table, Subscriptions and
        // __EFMigrationsHistory. A count of 3 means all of them exist.
        Assert.Equal(3L, (long)cmd.ExecuteScalar()!);
        Assert.True(Directory.Exists(site.BlobPath));

        var info = await site.Client.GetAsync("api/system/info");
        Assert.True(info.IsSuccessStatusCode, await info.Content.ReadAsStringAsync());
        Assert.Contains("Engine Test Site", await info.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("")]
    [InlineData("not base64!")]
    public async Task Start_StopsWithoutABase64PkiSdkLicense(string license)
    {
        var settings = site.Settings();
        settings["PkiSuite:SdkLicense"] = license;
        // A separate host is built from the changed settings, so the shared site keeps its valid
        // licence.
        using var host = site.CreateHostBuilder(settings).Build();
        await Assert.ThrowsAsync<Melsano.Spa.Engine.EngineStartupException>(() => host.StartMelsanoSpaAsync());
    }
}
