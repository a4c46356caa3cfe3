using System.Net.Http.Headers;
using System.Net.Http.Json;
using Melsano.Commons.EmailSender;
using Melsano.Spa.Engine.DataStorage;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Npgsql;
using Xunit;

// What the Web SDK writes into a site's assembly for its references that hold controllers: the engine's own
// (non-generic) controllers are found through it.
[assembly: Microsoft.AspNetCore.Mvc.ApplicationParts.ApplicationPart("Melsano.Spa.Engine")]

namespace Engine.Tests.Site;

/// <summary>The test site's Startup, as a site's: AddMelsanoSpa with its own types, UseMelsanoSpa.</summary>
public class TestStartup
{
    public TestStartup(IConfiguration configuration) => Configuration = configuration;

    public IConfiguration Configuration { get; }

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddMelsanoSpa<BusinessService, EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper, SubscriptionCache,
            MailFormatter, ModelConverter, ParentIntegrationHelper, PostAuthenticationMiddleware, Subscription, Agent, User, Application,
            SubscriptionAccess, ApplicationKey, SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData,
            SubscriptionAccessModel, SubscriptionAccessDetailedModel, Melsano.Spa.Api.CommonEventTypes, Melsano.Spa.Api.CommonEntityTypes,
            Melsano.Spa.Api.CommonErrorCodes, Roles, RootRoles, Melsano.Spa.Api.CommonPermissions, BlobStorageFolders>(
                Configuration,
                options => options.ProductName = "Engine Test Site",
                null, null, null, null,
                db => db.AddPostgres<PostgresDbContext>(null, null, null, true),
                email => email.AddProviderFactory<OutboxOptions, OutboxProviderFactory>("Outbox"))
            .AddInitializer<SchemaInitializer>();
    }

    public void Configure(IApplicationBuilder app) => app.UseMelsanoSpa();
}

/// <summary>A site controller that names no authorization of its own, as the sites' own controllers often do.</summary>
[Microsoft.AspNetCore.Mvc.Route("api/site-note")]
public class SiteNoteController : Microsoft.AspNetCore.Mvc.ControllerBase
{
    [Microsoft.AspNetCore.Mvc.HttpGet]
    public string Get() => "note";
}

/// <summary>The test site's e-mail provider: keeps what it is given to send (the engine's providers are AWS SES and SendGrid).</summary>
public class OutboxOptions { }

public class OutboxProviderFactory : IEmailSenderProviderFactory<OutboxOptions>
{
    public static readonly List<EmailMessage> Sent = new();

    public IEmailSenderProvider CreateProvider(string name, OutboxOptions options) => new Provider();

    private class Provider : IEmailSenderProvider
    {
        public string Type => "Outbox";

        public Task<EmailSendResult> SendAsync(EmailMessage message, CancellationToken cancellationToken)
        {
            lock (Sent) Sent.Add(message);
            return Task.FromResult(EmailSendResult.Empty);
        }
    }
}

/// <summary>
/// Starts the test site once on a new PostgreSQL database (ENGINE_TEST_PG, else 127.0.0.1:5432 user postgres, as .ci/run starts it), as its
/// Program does: settings, UseMelsanoSpaWebHostBuilderConfiguration, the engine's start, then the web host (here on a test server).
/// </summary>
public class TestSiteHost : IAsyncLifetime
{
    public const string RootPassword = "root-s3cret";
    public static string PgServer => Environment.GetEnvironmentVariable("ENGINE_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres";

    public string DbName { get; } = "engine_site_" + Guid.NewGuid().ToString("N");
    public string BlobPath { get; } = Path.Combine(Path.GetTempPath(), "engine_site_" + Guid.NewGuid().ToString("N"));
    public IHost Host { get; private set; } = null!;
    public HttpClient Client { get; private set; } = null!;

    public Dictionary<string, string?> Settings() => new()
    {
        ["Logging:LogLevel:Default"] = "Warning",
        ["General:DatabaseProvider"] = "Postgres",
        ["General:AutoUpdateDatabase"] = "true",
        ["General:SiteUrl"] = "http://localhost/",
        ["General:RootAuthenticationEnabled"] = "true",
        ["General:RootPasswordHash"] = new PasswordHasher<User>().HashPassword(new User(), RootPassword),
        ["General:EncryptionKey"] = Convert.ToBase64String(new byte[32]),
        ["ConnectionStrings:DefaultConnection"] = $"{PgServer};Database={DbName}",
        ["Oidc:Enabled"] = "false",
        // Decodes, but is no licence: the start logs that it failed to load and goes on, as the code does.
        ["PkiSuite:SdkLicense"] = "AAAA",
        ["BlobStorage:Type"] = "FileSystem",
        ["BlobStorage:Path"] = BlobPath,
        ["Email:Enabled"] = "true",
        ["Email:Type"] = "Outbox",
        ["Email:SenderAddress"] = "site@localhost",
    };

    public IHostBuilder CreateHostBuilder(Dictionary<string, string?> settings, string[]? args = null) =>
        Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args ?? [])
            .ConfigureWebHostDefaults(web => web
                .UseTestServer()
                .ConfigureAppConfiguration(c => c.AddInMemoryCollection(settings))
                .UseMelsanoSpaWebHostBuilderConfiguration()
                .UseStartup<TestStartup>());

    public async Task InitializeAsync()
    {
        Host = CreateHostBuilder(Settings()).Build();
        await Host.StartMelsanoSpaAsync();
        await Host.StartAsync();
        Client = Host.GetTestClient();
    }

    private HttpClient? rootClient;

    /// <summary>A client signed in once with the root password (root-password login, Oidc:Enabled=false; logins are rate limited).</summary>
    public async Task<HttpClient> RootClientAsync()
    {
        if (rootClient != null) return rootClient;
        var login = await Client.PostAsJsonAsync("api/root-auth", new { rootPassword = RootPassword });
        login.EnsureSuccessStatusCode();
        var token = (await login.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>()).GetProperty("rootToken").GetString();
        var client = Host.GetTestClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("RootToken", token);
        return rootClient = client;
    }

    public async Task DisposeAsync()
    {
        if (Host != null)
        {
            await Host.StopAsync();
            Host.Dispose();
        }
        NpgsqlConnection.ClearAllPools();
        using var admin = new NpgsqlConnection($"{PgServer};Database=postgres");
        admin.Open();
        using var drop = new NpgsqlCommand($"drop database if exists {DbName} with (force)", admin);
        drop.ExecuteNonQuery();
        if (Directory.Exists(BlobPath)) Directory.Delete(BlobPath, true);
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<TestSiteHost> { }
