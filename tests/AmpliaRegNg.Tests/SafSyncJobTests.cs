/*
 * Runs the site's SAF sync jobs inside a live site host that talks to a local SafServer over
 * HTTPS. InitializeAsync creates a client certificate and gives its public part to the server. It
 * then starts the site with that certificate as a password-protected PFX, together with the
 * server's thumbprint. Each test seeds the server's lists and occurrences and runs a job through
 * runAsync. It then reads the results back from AppDbContext in a fresh scope. DisposeAsync stops
 * the site before it disposes the server.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using StandIns;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The SAF sync jobs as the site registers them, against the SAF stand-in over HTTPS: the site's client
/// presents its configured certificate (PfxContent) and pins the stand-in's server certificate by its
/// thumbprint (ServerCertificateThumbprint).
/// </summary>
[Collection(RegNgSite.Collection)]
public class SafSyncJobTests : IAsyncLifetime
{
    /// <summary>
    /// Both fields are set in InitializeAsync. xUnit creates a new instance of this class for each
    /// test, so every test gets its own server and host.
    /// </summary>
    SafServer saf = null!;
    IHost host = null!;

    public async Task InitializeAsync()
    {
        // Backdating the start by five minutes keeps the certificate valid even if the clocks
        // differ slightly. It expires after one day.
        using var key = RSA.Create(2048);
        using var client = new CertificateRequest("CN=AR Teste", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        // The server receives a certificate loaded from RawData alone, so it holds the public
        // certificate without the private key.
        saf = new SafServer(X509CertificateLoader.LoadCertificate(client.RawData));
        // The PFX export carries the private key, encrypted with "pw". The PfxPassword setting
        // must match that password.
        host = await RegNgSite.ServeAsync("--Saf:Enabled=true", $"--Saf:Endpoint={saf.Url}",
            $"--Saf:PfxContent={Convert.ToBase64String(client.Export(X509ContentType.Pfx, "pw"))}", "--Saf:PfxPassword=pw",
            $"--Saf:ServerCertificateThumbprint={saf.ServerCertificateThumbprint}");
    }

    public async Task DisposeAsync()
    {
        // The site is stopped first, so its jobs never run against a disposed server.
        await RegNgSite.StopAsync(host);
        saf.Dispose();
    }

    /// <summary>
    /// A new scope per run gives the job fresh scoped services, which are disposed when the run
    /// ends. JobCancellationToken.Null stands in for the token Hangfire would pass.
    /// </summary>
    async Task runAsync<TJob>(Func<TJob, Hangfire.IJobCancellationToken, Task> run) where TJob : notnull
    {
        using var scope = host.Services.CreateScope();
        await run(scope.ServiceProvider.GetRequiredService<TJob>(), Hangfire.JobCancellationToken.Null);
    }

    [Fact]
    public async Task SafSync_RestoresTheListsFirst_ThenTakesOnlyWhatChanged()
    {
        // Feature option 11 is tied to feature type 10 by its last argument. The assertion on
        // option.Type.Code checks that link.
        saf.WithAuthority(1, "AC UM").WithIssuer(3, "SSP", "Secretaria de Seguranca").WithFeatureType(10, "Olhos").WithFeatureOption(11, "Azuis", 10)
            .WithOccurrence("3001", new DateTime(2026, 1, 2), "Documento falso", "12345678909", "FULANO", "61995555555");
        await runAsync<ISafSyncJob>((j, t) => j.RunAsync(t));
        // The authority is renamed between the two runs, so the second run has exactly one change
        // to take up.
        saf.WithAuthority(1, "AC UM RENOMEADA");
        await runAsync<ISafSyncJob>((j, t) => j.RunAsync(t));

        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // Sorting by Type makes the comparison independent of the order in which the database
        // returns rows.
        var entities = (await db.SafEntities.ToListAsync()).Select(e => (e.Type, e.Code, e.Name)).OrderBy(e => e.Type);
        // The issuer is stored as its name followed by its description in parentheses.
        Assert.Equal([(SafEntityTypes.Autoridades, 1, "AC UM RENOMEADA"), (SafEntityTypes.OrgaosEmissores, 3, "SSP (Secretaria de Seguranca)")], entities);
        var option = await db.SafFeatureValues.Include(v => v.Type).SingleAsync();
        Assert.Equal((11, "Azuis", 10), (option.Code, option.Name, option.Type.Code));
        Assert.True((await db.SafOccurrences.SingleAsync(o => o.Number == "3001")).PendingSync);
        // Two runs produce two calls: the first run restores the lists and the second only
        // synchronises.
        Assert.Equal(["restaura", "sincroniza"], saf.Calls);
    }

    [Fact]
    public async Task SafSync_AnOccurrenceSentAgainIsFlaggedAgain_NotAddedTwice()
    {
        // The number is sent in lower case. The assertion below expects it stored in upper case.
        saf.WithOccurrence("oc3001", new DateTime(2026, 1, 2), "Documento falso", "12345678909", "FULANO", "61995555555");
        await runAsync<ISafSyncJob>((j, t) => j.RunAsync(t));
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await db.SafOccurrences.SingleAsync()).PendingSync = false;
            await db.SaveChangesAsync();
        }
        saf.WithOccurrence("oc3001", new DateTime(2026, 1, 2), "Documento falso", "12345678909", "FULANO", "61995555555");
        await runAsync<ISafSyncJob>((j, t) => j.RunAsync(t));

        using var check = host.Services.CreateScope();
        var occurrence = await check.ServiceProvider.GetRequiredService<AppDbContext>().SafOccurrences.SingleAsync();
        // SingleAsync would throw on a second row, so this also proves that the resend updated the
        // same occurrence.
        Assert.Equal(("OC3001", true), (occurrence.Number, occurrence.PendingSync));
    }

    [Fact]
    public async Task SafOccurrencesSync_StoresTheReplyOfEachPendingOccurrence_AndLeavesAnUnknownOnePending()
    {
        // This occurrence carries one attachment of type 7. The test later reads that attachment
        // back from the stored reply.
        saf.WithOccurrence("3001", new DateTime(2026, 1, 2), "Documento falso", "12345678909", "FULANO", "61995555555", (7, "foto.jpg", [1, 2, 3]));
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // Only 3001 exists on the server. 3002 is the unknown occurrence that must stay
            // pending.
            db.AddRange(new SafOccurrence { Id = Guid.NewGuid(), Number = "3001", PendingSync = true },
                new SafOccurrence { Id = Guid.NewGuid(), Number = "3002", PendingSync = true });
            await db.SaveChangesAsync();
        }

        await runAsync<ISafOccurrencesSyncJob>((j, t) => j.RunAsync(t));

        using var check = host.Services.CreateScope();
        var occurrences = await check.ServiceProvider.GetRequiredService<AppDbContext>().SafOccurrences.OrderBy(o => o.Number).ToListAsync();
        // The rows are ordered by Number. 3001 is synced and moves to PendingProcess, while 3002
        // keeps PendingSync and is not queued for processing.
        Assert.Equal([(false, true), (true, false)], occurrences.Select(o => (o.PendingSync, o.PendingProcess)));
        // The server's reply is stored as JSON in a blob, and its id is kept on the occurrence.
        // Newtonsoft reads it back into the client's reply type.
        var stored = Newtonsoft.Json.JsonConvert.DeserializeObject<Melsano.SafClient.TRespostaSincronizaOcorrencia>(
            await check.ServiceProvider.GetRequiredService<BlobStorage>().GetStringAsync(BlobStorageFolders.SafOccurence, occurrences[0].BlobId!.Value))!;
        // The attachment content is compared in Base64 form, which checks that the bytes survived
        // the JSON round trip.
        Assert.Equal(("12345678909", 7, "AQID"), (stored.ocorrencia.pessoa.cpf, stored.ocorrencia.anexos.Single().tipo, Convert.ToBase64String(stored.ocorrencia.anexos.Single().conteudo)));
        // An occurrence the server does not know gets no blob.
        Assert.Null(occurrences[1].BlobId);
    }
}
