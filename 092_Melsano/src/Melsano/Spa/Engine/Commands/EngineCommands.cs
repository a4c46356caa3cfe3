/*
 * Console commands, each named and described by its Command attribute, that take their services by
 * constructor injection and do their work in RunAsync. Positional arguments come from the list,
 * and argument errors throw ArgumentException before anything is changed. They cover migrating the
 * database and the Hangfire schema, creating blob storages, sending a test e-mail, storing a local
 * file as a blob, and normalizing data protection keys.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.DataStorage;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Spa.Engine.Commands;

/// <summary>
/// Applies the database migrations and installs or updates the Hangfire schema, as the start does when
/// General:AutoUpdateDatabase is set.
/// </summary>
[Command("update-db", "Applies the database migrations and installs the Hangfire schema. Option: --force-heavy-migrations")]
internal class UpdateDBCommand<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
    TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles> : ICommand
    where TAppDbContext : DbContext
{
    private readonly DatabaseManager<TAppDbContext> databaseManager;
    private readonly IServiceProvider services;

    public UpdateDBCommand(DatabaseManager<TAppDbContext> databaseManager, IServiceProvider services)
    {
        this.databaseManager = databaseManager;
        this.services = services;
    }

    public async Task RunAsync(List<string> args)
    {
        // The context is created by the manager from this command's service provider.
        var dbContext = databaseManager.GetAppDbContext(services);
        Console.WriteLine("Applying database migrations ...");
        // Migrations run first, so the Hangfire schema is installed into a migrated database; if a
        // migration fails, the command stops before the Hangfire step.
        await dbContext.Database.MigrateAsync();
        Console.WriteLine("Installing the Hangfire schema ...");
        // The flag may appear anywhere in args but must match exactly, including case.
        databaseManager.InstallHangfire(dbContext.Database, args.Contains("--force-heavy-migrations"));
        Console.WriteLine("Database updated");
    }
}

/// <summary>
/// Creates the containers or folders of every configured blob storage.
/// </summary>
[Command("init-blob-storage", "Initializes the configured blob storages")]
public class InitBlobStorageCommand : ICommand
{
    private readonly IBlobStorageManager blobStorageManager;

    public InitBlobStorageCommand(IBlobStorageManager blobStorageManager)
    {
        this.blobStorageManager = blobStorageManager;
    }

    public async Task RunAsync(List<string> args)
    {
        // Every configured storage is set up in one call; a failure propagates, and the success
        // line is not printed.
        await blobStorageManager.InitializeAllServicesAsync();
        Console.WriteLine("Blob storages initialized");
    }
}

/// <summary>
/// Sends a test e-mail to the given address.
/// </summary>
[Command("test-email", "Sends a test e-mail. Usage: test-email <address>")]
public class TestEmailCommand : ICommand
{
    private readonly IMailSender mailSender;

    public TestEmailCommand(IMailSender mailSender)
    {
        this.mailSender = mailSender;
    }

    public async Task RunAsync(List<string> args)
    {
        // Only the first argument is used; any further ones are ignored.
        if (args.Count < 1)
        {
            throw new ArgumentException("You must pass the destination address");
        }
        Console.WriteLine($"Sending a test e-mail to {args[0]} ...");
        // The body includes the UTC send time in universal sortable format, so repeated tests can
        // be told apart.
        await mailSender.SendAsync(args[0], "Test e-mail", $"This is a test message, sent on {DateTimeOffset.UtcNow:u}", false);
        Console.WriteLine("E-mail sent");
    }
}

/// <summary>
/// Stores a local file as a blob.
/// </summary>
[Command("put-blob", "Stores a file as a blob. Usage: put-blob <folder> <blob name> <file path>")]
public class PutBlobCommand : ICommand
{
    private readonly IBlobStorage blobStorage;

    public PutBlobCommand(IBlobStorage blobStorage)
    {
        this.blobStorage = blobStorage;
    }

    public async Task RunAsync(List<string> args)
    {
        // Exactly three arguments are required, in order: folder, blob name, local path.
        if (args.Count != 3)
        {
            throw new ArgumentException("Usage: put-blob <folder> <blob name> <file path>");
        }
        // A missing file throws here before anything is stored; the stream stays open until
        // PutAsync finishes and is then disposed asynchronously.
        await using var file = File.OpenRead(args[2]);
        await blobStorage.PutAsync(args[0], args[1], file);
        Console.WriteLine($"Stored {args[2]} as {args[0]}/{args[1]}");
    }
}

/// <summary>
/// Points every stored data protection key at the engine's XML decryptor (see NormalizeDataProtectionKeysAsync).
/// </summary>
[Command("normalize-data-protection-keys", "Rewrites the stored data protection keys to use the engine's key decryptor")]
public class NormalizeDataProtectionKeysCommand<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData,
    TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes,
    TEntityTypes, TRoles, TRootRoles, TPermissions> : ICommand
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
        TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles,
        TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    private readonly TBusinessService businessService;

    public NormalizeDataProtectionKeysCommand(TBusinessService businessService)
    {
        this.businessService = businessService;
    }

    public async Task RunAsync(List<string> args)
    {
        // All the work happens in the business service; this command only starts it and reports
        // when it is done.
        await businessService.NormalizeDataProtectionKeysAsync();
        Console.WriteLine("Data protection keys normalized");
    }
}
