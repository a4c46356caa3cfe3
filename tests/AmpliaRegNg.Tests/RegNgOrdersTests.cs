/*
 * Runs order, certificate-type, customer-account, export, lock, event-data, query-result and
 * suspect code by calling services and controllers from the container of a host whose start stops
 * at the PKI SDK licence, so no HTTP server is involved. InitializeAsync seeds one registration
 * authority, its certificate type and a user. Each test opens scopes through scopeOfAna, which
 * fakes the HttpContext that authentication would leave, so services reading IHttpContextAccessor
 * see that user as the agent, plus a subscription and role when given. Orders are created in their
 * own scope and then reloaded by number in new scopes, so assertions read saved rows rather than
 * tracked entities. DisposeAsync drops the per-host database before disposing the host.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// Order and anti-fraud jobs through the site's OrderService and repositories from the host's container, as
/// its controllers call them, on a certification and registration authority and a certificate type recorded
/// as the init-data command records them (order creation and declination through the controllers:
/// RegNgAgentJobsTests).
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgOrdersTests : IAsyncLifetime
{
    /// <summary>
    /// Set from RegNgSite.StartAsync. The startup exception it also returns is discarded, because
    /// the container is used behind that stop anyway.
    /// </summary>
    IHost host = null!;
    /// <summary>
    /// Ids of the seeded registration authority and its A1 certificate type. Tests use them to load
    /// the authority and to reference the type when creating orders.
    /// </summary>
    Guid raId;
    Guid typeId;
    /// <summary>
    /// The user every scopeOfAna request runs as. It is saved once here and re-read by id in each
    /// scope.
    /// </summary>
    User ana = null!;

    public async Task InitializeAsync()
    {
        (host, _) = await RegNgSite.StartAsync("--Otp:VideoIdentification:DeliveryMethods=Email");
        // Seeding and the user insert share this scope's AppDbContext, so both are written by the
        // same context.
        using var scope = host.Services.CreateScope();
        (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
        // Saved before any test runs. Otherwise scopeOfAna's Users.Find would return null for this
        // id, and that null would be handed to SetAgent.
        ana = new User { Id = Guid.NewGuid(), Name = "Ana", Subject = "sub-ana", EmailAddress = "ana@example.com" };
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        db.Add(ana);
        await db.SaveChangesAsync();
    }

    public async Task DisposeAsync()
    {
        // The database is dropped through a fresh scope before the host is disposed. Disposing
        // first would leave no container to resolve AppDbContext from.
        using (var scope = scopeOfAna())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureDeletedAsync();
        host.Dispose();
    }

    /// <summary>A scope whose request is Ana's, as the engine's authentication leaves it.</summary>
    IServiceScope scopeOfAna(Guid? subscription = null, Roles? role = null)
    {
        // Each call opens a new scope, so each request gets its own AppDbContext and its own
        // HttpContext. The caller owns the scope and disposes it.
        var scope = host.Services.CreateScope();
        // The identity is given an authentication type ("tests"), which makes it count as
        // authenticated. The role claim is added to this same principal below.
        var context = new Microsoft.AspNetCore.Http.DefaultHttpContext { RequestServices = scope.ServiceProvider, User = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity("tests")) };
        // A role requires a subscription. subscription!.Value throws InvalidOperationException
        // when subscription is null, so every caller that passes a role also passes a
        // subscription.
        if (role != null) Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(context.User, subscription!.Value, role.Value);
        // The request subscription is set only when one is given. Order creation and lookups by id
        // or number run without one.
        if (subscription != null) Melsano.Spa.Engine.EngineHttpContextExtensions.SetRequestSubscription(context, new Melsano.Spa.Engine.SubscriptionSpecifier(subscription.Value));
        // The agent is loaded through this scope's own context, so services that compare or save
        // the agent get an entity tracked by the context they save with.
        Melsano.Spa.Engine.EngineHttpContextExtensions.SetAgent(context, scope.ServiceProvider.GetRequiredService<AppDbContext>().Users.Find(ana.Id)!);
        // Services resolved from this scope that read IHttpContextAccessor get this faked context,
        // as they would get the real request's context.
        scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext = context;
        return scope;
    }

    /// <summary>
    /// Creates a presential Brazil order through OrderService, as the orders controller does, and
    /// returns only its number, so callers reload the order in their own scopes. Most tests use the
    /// default CPF; a test needing a second holder passes another CPF.
    /// </summary>
    async Task<string> createOrderAsync(string cpf = "12345678909")
    {
        using var scope = scopeOfAna();
        // The authority is loaded in the same scope as OrderService, so the service receives an
        // entity tracked by the context it saves with.
        var ra = await scope.ServiceProvider.GetRequiredService<RegistrationAuthorityRepository>().SelectRequiredByIdAsync(raId);
        var created = await scope.ServiceProvider.GetRequiredService<OrderService>().CreateAsync(ra, Melsano.Amplia.Api.CertificateFormats.BrazilStandardV2, new OrderCreateRequest<BrazilOrderCreateParameters>
        {
            CertificateType = new CertificateTypeReference { Id = typeId }, IssueType = IssueTypes.Presential, Validity = new PeriodModel { Years = 1 },
            Parameters = new BrazilOrderCreateParameters { Cpf = cpf, Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
            Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
        });
        return created.Number;
    }

    [Fact]
    public async Task OrderOtp_TheIssuedCodeValidates_AWrongOneFails()
    {
        var number = await createOrderAsync();
        using var scope = scopeOfAna();
        var order = await scope.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number);
        var otps = scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.IOrderOtpService>();

        // Issues a code meant for email. The host was started with Email as the only delivery
        // method for video identification codes.
        var issued = await otps.CreateForEmailAsync(order, OtpPurposes.VideoIdentification);
        // The wrong code is picked so it can never equal the issued one: if the issued code is 1
        // it sends 2, otherwise it sends 1.
        var wrong = await otps.ValidateAsync(order, OtpPurposes.VideoIdentification, issued!.Code == 1 ? 2 : 1);
        // The right code is checked after one failed attempt. The test therefore also shows that a
        // single wrong try does not block the correct code.
        var right = await otps.ValidateAsync(order, OtpPurposes.VideoIdentification, issued.Code);

        Assert.NotNull(wrong.Failure);
        Assert.Null(right.Failure);
    }

    /// <summary>The controller as MVC makes it for Ana's request in the scope.</summary>
    static T controller<T>(IServiceScope scope) where T : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        // ActivatorUtilities fills the controller's constructor parameters from the scope's
        // services. ControllerContext is set by hand because MVC is not building the controller,
        // so User and HttpContext inside it are the faked ones.
        var controller = ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);
        controller.ControllerContext = new Microsoft.AspNetCore.Mvc.ControllerContext { HttpContext = scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext! };
        return controller;
    }

    [Fact]
    public async Task CustomerAccounts_TheCertificationAuthoritysCoordinatorCreatesAndRenames_ARegistrationAuthoritysIsRefused()
    {
        Guid caId, id;
        // The certification authority's id is read from the seeded registration authority, because
        // seeding returns only the registration authority and type ids.
        using (var scope = scopeOfAna())
            caId = (await scope.ServiceProvider.GetRequiredService<RegistrationAuthorityRepository>().SelectRequiredByIdAsync(raId)).CertificationAuthorityId;
        // Coordinator on the certification authority: both creating and renaming the account
        // succeed in this scope.
        using (var scope = scopeOfAna(caId, Roles.Coordinator))
        {
            var accounts = controller<Melsano.AmpliaRegNg.Site.Controllers.CustomerAccountsController>(scope);
            id = (await accounts.Create(new Melsano.AmpliaRegNg.Api.CustomerAccounts.CustomerAccountBaseRequest { Name = "Acme" })).Id;
            await accounts.Update(id, new Melsano.AmpliaRegNg.Api.CustomerAccounts.CustomerAccountBaseRequest { Name = "Acme Brasil" });
        }
        // The same role held on the registration authority is refused with ForbiddenException when
        // updating the certification authority's account.
        using (var scope = scopeOfAna(raId, Roles.Coordinator))
            await Assert.ThrowsAsync<Melsano.Spa.Engine.Authorization.ForbiddenException>(() => controller<Melsano.AmpliaRegNg.Site.Controllers.CustomerAccountsController>(scope)
                .Update(id, new Melsano.AmpliaRegNg.Api.CustomerAccounts.CustomerAccountBaseRequest { Name = "Other" }));

        // A new scope reads the database. Exactly one account exists and it carries the rename, so
        // the refused update changed nothing.
        using var check = scopeOfAna();
        Assert.Equal("Acme Brasil", (await check.ServiceProvider.GetRequiredService<AppDbContext>().Set<CustomerAccount>().SingleAsync()).Name);
    }

    [Fact]
    public async Task CertificateTypes_OfTheRequestsAuthority_FilteredByKeyMedia()
    {
        // The request's subscription is the registration authority, and ListFromRequestAsync lists
        // the types available to the request's authority.
        using var scope = scopeOfAna(raId);
        var service = scope.ServiceProvider.GetRequiredService<CertificateTypeService>();

        // Both calls differ only in the key media filter, so the difference between the two
        // results comes from that filter alone.
        var a1 = await service.ListFromRequestAsync(new Melsano.AmpliaRegNg.Api.CertificateTypes.CertificateTypeListParameters { KeyMediaType = KeyMediaTypes.A1 });
        var a3 = await service.ListFromRequestAsync(new Melsano.AmpliaRegNg.Api.CertificateTypes.CertificateTypeListParameters { KeyMediaType = KeyMediaTypes.A3 });

        // The seeded type is A1, so the A1 list holds exactly that type and the A3 list is empty.
        Assert.Equal(typeId, Assert.Single(a1).Id);
        Assert.Empty(a3);
    }

    [Fact]
    public async Task OrderList_ExportsACsvWithTheOrder_ReadBackByItsTicket()
    {
        var number = await createOrderAsync();
        using var scope = scopeOfAna(raId);
        var ra = await scope.ServiceProvider.GetRequiredService<RegistrationAuthorityRepository>().SelectRequiredByIdAsync(raId);

        // ExportListAsync returns a URL carrying a ticket parameter. The test takes everything
        // after the first "ticket=" and unescapes it, so a URL ending in ?ticket=a%2Bb passes the
        // ticket a+b to FileExportService.
        var url = await scope.ServiceProvider.GetRequiredService<OrderService>().ExportListAsync(new OrderListParameters(), ra);
        // The stream is read back through the export service using only the ticket, the same
        // lookup a download link goes through.
        var (stream, contentType, fileName) = await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.FileExportService>()
            .GetFileStreamAsync(Uri.UnescapeDataString(url.Split("ticket=")[1]));

        Assert.Equal("text/csv", contentType);
        Assert.EndsWith(".csv", fileName);
        Assert.Contains(number, await new StreamReader(stream).ReadToEndAsync());
    }

    [Fact]
    public async Task LockedOrder_IsUnlockedByTheCoordinator_WithTheReasonInItsEvent()
    {
        var number = await createOrderAsync();
        using (var scope = scopeOfAna())
        {
            var order = await scope.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number);
            // A lock one hour ahead makes the lock active. Unlocking must then move LockedUntil
            // into the past.
            order.SubjectLock.LockedUntil = DateTimeOffset.UtcNow.AddHours(1);
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
        }
        // The first value of OrderUnlockReasons is used, so the test holds whatever reasons the
        // enum defines.
        using (var scope = scopeOfAna(raId, Roles.Coordinator))
            await controller<Melsano.AmpliaRegNg.Site.Controllers.OrdersController>(scope).Unlock(number, new OrderUnlockRequest { Reason = Enum.GetValues<OrderUnlockReasons>()[0], Description = "called the holder" });
        using (var scope = scopeOfAna())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var order = await scope.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number);
            Assert.True(order.SubjectLock.LockedUntil < DateTimeOffset.UtcNow);
            // Exactly one event data row carries an unlock reason code, and that code reads back
            // as the reason given.
            Assert.Equal(Enum.GetValues<OrderUnlockReasons>()[0], (await db.Set<EventData>().SingleAsync(d => d.OrderUnlockReasonCode != null)).OrderUnlockReason);
        }
    }

    [Fact]
    public async Task DeadlineExpiredList_HoldsOnlyTheOrdersOfTheGivenAuthority()
    {
        var number = await createOrderAsync();
        using (var scope = scopeOfAna())
        {
            var order = await scope.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number);
            // A confirmation deadline one day in the past makes the order deadline-expired.
            order.MaxConfirmationDateUtc = DateTime.UtcNow.AddDays(-1);
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
        }
        using var check = scopeOfAna();
        var orders = check.ServiceProvider.GetRequiredService<OrderRepository>();
        var ra = await check.ServiceProvider.GetRequiredService<RegistrationAuthorityRepository>().SelectRequiredByIdAsync(raId);

        var own = await orders.ListDeadlineExpiredAsync(new Melsano.Spa.Api.PaginatedSearchParams { Limit = 10 }, ra);
        // An unsaved authority with a fresh id matches no order, so its list is empty while the
        // seeded authority's list holds the order. This shows the listing is bounded by the
        // authority passed in.
        var other = await orders.ListDeadlineExpiredAsync(new Melsano.Spa.Api.PaginatedSearchParams { Limit = 10 }, new RegistrationAuthority { Id = Guid.NewGuid() });

        Assert.Equal(number, Assert.Single(own.Items).Number);
        Assert.Empty(other.Items);
    }

    [Fact]
    public async Task EventDataReadWithoutItsEvent_TheNextSaveGoesThrough()
    {
        var number = await createOrderAsync();
        using (var scope = scopeOfAna())
        {
            var order = await scope.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number);
            // The event is added with null as its first argument and then saved, which writes its
            // EventData row along with it.
            scope.ServiceProvider.GetRequiredService<EntitiesRepository>().AddEvent(null!, EventTypes.OrderDocumentValidationCompleted, order, "done", new EventData());
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
        }
        using (var scope = scopeOfAna())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The EventData rows are loaded on their own, without their events, so the context
            // tracks them before the order is changed. The next save must still succeed with them
            // tracked.
            Assert.NotEmpty(await db.Set<EventData>().ToListAsync());
            var order = await scope.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number);
            order.SaleNumber = "S-1";
            // This save runs with the event data already tracked in the same context.
            await db.SaveChangesAsync();
        }
        using var check = scopeOfAna();
        // The sale number is read in a new scope, so it comes from the database.
        Assert.Equal("S-1", (await check.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number)).SaleNumber);
    }

    /// <summary>A query result file of the order's holder, its source (the query's raw response) stored.</summary>
    async Task addQueryResultFileAsync(string number, HolderFileTypes type, string source)
    {
        using var scope = scopeOfAna();
        var order = await scope.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number);
        // The raw response is stored as a blob under a new id, and the holder file points to it
        // through SourceStorageId.
        var sourceId = Guid.NewGuid();
        await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.BlobStorage>().PutStringAsync(Melsano.AmpliaRegNg.Site.Classes.BlobStorageFolders.HolderFileSources, sourceId, source);
        // The holder gets the same CNPJ as the stored result's "ni" field. The signature storage
        // id points at no blob.
        order.Holder.OrganizationIdentifier = "11444777000161";
        scope.ServiceProvider.GetRequiredService<AppDbContext>().HolderFiles.Add(new HolderFile
        {
            Id = Guid.NewGuid(), HolderId = order.HolderId, FileName = "query", MimeType = "application/pdf", Type = type.ToString(),
            CreationDate = DateTimeOffset.UtcNow, SourceStorageId = sourceId, SourceSignatureStorageId = Guid.NewGuid(),
        });
        // The CNPJ change and the new file are saved together through this scope's context.
        await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
    }

    [Fact]
    public async Task CnpjEnterpriseQuery_TheHoldersStoredResultIsRead_NotQueriedAgain()
    {
        var number = await createOrderAsync();
        // The stored result carries the enterprise name that is checked after the query.
        await addQueryResultFileAsync(number, HolderFileTypes.CnpjEnterpriseQueryResult, "{\"ni\":\"11444777000161\",\"nomeEmpresarial\":\"EMPRESA LTDA\"}");
        using var scope = scopeOfAna();
        var order = await scope.ServiceProvider.GetRequiredService<OrderRepository>().RequiredSelectByNumberAsync(number);

        // The call returns both the response and the parsed result. The expected name can only
        // come from the stored source, because no query service is set up on this host.
        var (response, result) = await scope.ServiceProvider.GetRequiredService<OrderService>().QueryCnpjEnterpriseAsync(order);

        Assert.True(response.Success);
        Assert.Equal("EMPRESA LTDA", result.NomeEmpresarial);
    }

    [Fact]
    public async Task SerproSignatureValidationCommand_AnotherHoldersQueryResultIsNotTheOrders()
    {
        var number = await createOrderAsync();
        // The query result file is added to a second order's holder, who has another CPF, so the
        // first order's holder has none.
        await addQueryResultFileAsync(await createOrderAsync("52998224725"), HolderFileTypes.ICPBQueryResult, "{}");
        using var scope = scopeOfAna();
        var command = ActivatorUtilities.CreateInstance<Melsano.AmpliaRegNg.Site.Commands.GetSerproSignatureValidationCommand>(scope.ServiceProvider);

        // The command runs on the first order only and fails with the message asserted below.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => command.RunAsync([number]));

        Assert.Equal($"Order {number} does not have any serpro validation signature", error.Message);
    }

    [Fact]
    public void IssuedOrder_IsOperativeOnceItsValidityHasStarted()
    {
        // Both dates come from the host's time provider, one day before and one day after the same
        // "now".
        var timeProvider = host.Services.GetRequiredService<Melsano.Abstractions.ITimeProvider>();
        // Issued status is the same for both orders, so only the validity start date decides the
        // outcome.
        var started = new BrazilOrder { Status = OrderStatus.Issued, CertificateValidityStartDate = timeProvider.Now.AddDays(-1) };
        var notYet = new BrazilOrder { Status = OrderStatus.Issued, CertificateValidityStartDate = timeProvider.Now.AddDays(1) };

        Assert.True(started.IsOperative(timeProvider));
        Assert.False(notYet.IsOperative(timeProvider));
    }

    [Fact]
    public async Task Suspects_RegisteredFromAnUpload_TopListHoldsOnlyTopOnes()
    {
        using var scope = scopeOfAna();
        var blobs = scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.BlobStorage>();
        var suspects = scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.ISuspectService>();
        // Each suspect gets its own upload blob of the same four bytes, referenced through an
        // upload model with its id and content type.
        async Task<Suspect> registerAsync(bool top)
        {
            var upload = Guid.NewGuid();
            await blobs.PutAsync(Melsano.AmpliaRegNg.Site.Classes.BlobStorageFolders.Uploads, upload.ToString(), new byte[] { 0xFF, 0xD8, 1, 2 });
            return await suspects.CreateAsync(new Melsano.AmpliaRegNg.Api.Suspects.SuspectRegisterRequest
            {
                IsTop = top, FaceBiometrics = new Melsano.Spa.Api.UploadModel { Id = upload, ContentType = "image/jpeg" },
            });
        }

        // Only the first suspect is registered as top, and the second is not.
        var topOne = await registerAsync(true);
        await registerAsync(false);

        // The full list counts both suspects; the topOnly list holds only the one registered as
        // top.
        Assert.Equal(2, (await suspects.ListAsync(new Melsano.Spa.Api.PaginatedSearchParams { Limit = 10 })).TotalCount);
        Assert.Equal(topOne.Id, Assert.Single((await suspects.ListAsync(new Melsano.Spa.Api.PaginatedSearchParams { Limit = 10 }, topOnly: true)).Items).Id);
        // The face biometrics read back keep the upload's content type and exactly the bytes that
        // were uploaded.
        var (face, _, mimeType) = await suspects.GetFaceBiometrics(topOne);
        Assert.Equal("image/jpeg", mimeType);
        using var stored = new MemoryStream();
        await face.CopyToAsync(stored);
        Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2 }, stored.ToArray());
    }
}
