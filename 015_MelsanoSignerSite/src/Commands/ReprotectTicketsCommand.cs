/*
 * Console command that re-protects stored ticket blobs so that the current data protection
 * application discriminator can read them. It first checks that both discriminators are set and
 * differ, and that one argument names an existing file. That file lists one ticket name per line.
 * The command then builds a second host whose data protection uses FromAppDiscriminator and asks
 * for confirmation. Each ticket is unprotected with the old protector, protected again with the
 * current one and written back under the same name. Per-ticket failures are logged and left out of
 * the success count. ReprotectStartup and FromAppDiscriminatorDataProtectionConfigurator supply
 * the second host's setup.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Commands;

[Command("reprotect-tickets", "Recreates ticket data protection that were created with the FromAppDiscriminator to the current AppDiscriminator.")]
public class ReprotectTicketsCommand : ICommand
{
    private const string Syntax = "Syntax:\n\rreprotect-tickets <tickets.txt>";

    private readonly IServiceProvider serviceProvider;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    /// <summary>
    /// The running host's provider; it is the target protection that tickets are converted to.
    /// </summary>
    private readonly IDataProtectionProvider defaultDataProtectionProvider;
    private readonly IBlobStorage<BlobStorageFolders> blobStorage;

    private readonly ILogger<ReprotectTicketsCommand> logger;

    public ReprotectTicketsCommand(
        IServiceProvider serviceProvider,
        IOptions<GeneralConfig> generalConfig,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IDataProtectionProvider defaultDataProtectionProvider,
        IBlobStorage<BlobStorageFolders> blobStorage,
        ILogger<ReprotectTicketsCommand> logger
    )
    {
        this.serviceProvider = serviceProvider;
        this.generalConfig = generalConfig;
        this.appGeneralConfig = appGeneralConfig;
        this.defaultDataProtectionProvider = defaultDataProtectionProvider;
        this.blobStorage = blobStorage;
        this.logger = logger;
    }

    public async Task RunAsync(List<string> args)
    {
        var applicationDiscriminator = generalConfig.Value.AppDiscriminator;

        if (string.IsNullOrEmpty(applicationDiscriminator))
        {
            Console.WriteLine("Current AppDiscriminator is not defined! Aborting");
            return;
        }

        var fromApplicationDiscriminator = appGeneralConfig.Value.FromAppDiscriminator;

        if (string.IsNullOrEmpty(fromApplicationDiscriminator))
        {
            Console.WriteLine("FromAppDiscriminator is not defined! Aborting");
            return;
        }


        // Equal discriminators would make the old and new protectors interchangeable, so there
        // would be nothing to convert.
        if (fromApplicationDiscriminator == applicationDiscriminator)
        {
            Console.WriteLine("AppDiscriminator is the same as FromAppDiscriminator! Aborting");
            return;
        }

        // Exactly one argument, the tickets file path, is accepted. Zero arguments and several
        // arguments both print the same message.
        if (args.Count != 1)
        {
            Console.WriteLine("No tickets file provided! Aborting");
            return;
        }

        var ticketsFile = args[0];

        if (!File.Exists(ticketsFile))
        {
            Console.WriteLine($"The tickets file {ticketsFile} was not found");
            return;
        }

        // A whole separate host is built, but only to obtain a data protection provider configured
        // with FromAppDiscriminator. It is never run.
        var testServiceProvider = Program.CreateTypedHostBuilder<ReprotectStartup>(null).Build().Services;

        var fromDataProtectionProvider = testServiceProvider.GetRequiredService<IDataProtectionProvider>();

        // Lines are trimmed and blank ones dropped. ReadAllLines runs once, but the Select and
        // Where run again on each Any, Count and foreach. A name listed twice is processed twice:
        // the second pass finds it already converted and counts it as a success again.
        var tickets = File.ReadAllLines(ticketsFile)
            .Select(f => f.Trim())
            .Where(f => !string.IsNullOrEmpty(f));

        if (!tickets.Any())
        {
            Console.WriteLine("No tickets found in the tickets file");
            return;
        }

        Console.WriteLine($"\r\nFrom AppDiscriminator: {fromApplicationDiscriminator}");
        Console.WriteLine($"Current AppDiscriminator: {applicationDiscriminator}");
        Console.WriteLine($"Number of tickets found: {tickets.Count()}\r\n");

        // Both protectors use the same purpose string, so they differ only in the discriminator
        // configured on their providers.
        var dataProtector = defaultDataProtectionProvider.CreateProtector(typeof(BaseTicketProvider).FullName);
        var fromDataProtector = fromDataProtectionProvider.CreateProtector(typeof(BaseTicketProvider).FullName);


        string response;
        var quit = false;
        do
        {
            Console.WriteLine("Are you sure you want to reprotect tickets with the current AppDiscriminator? (y/n)");
            response = Console.ReadLine();
            quit = response.Equals("n", StringComparison.InvariantCultureIgnoreCase);
        }
        while (!response.Equals("y", StringComparison.InvariantCultureIgnoreCase) && !quit);

        if (quit)
        {
            return;
        }

        int success = 0;
        foreach (var ticket in tickets)
        {
            try
            {
                // A read failure here skips the rest of this iteration and is logged by the outer
                // handler; the ticket is not counted.
                var protectedTicketBytes = await blobStorage.GetAsync(BlobStorageFolders.Tickets, ticket);

                byte[] originalTicketBytes, reProtectedTicketBytes;
                try
                {
                    // Unprotect with old protection
                    originalTicketBytes = fromDataProtector.Unprotect(protectedTicketBytes);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    // Check if it can be loaded with new protection
                    // If it can, then it is already reprotected
                    try
                    {
                        // If the current protector can already read the bytes, the ticket counts
                        // as a success and is not written. Rerunning the command on the same list
                        // therefore only converts what is left.
                        dataProtector.Unprotect(protectedTicketBytes);
                        logger.LogInformation("Ticket {Ticket} does not need reprotection", ticket);
                        success++;
                        continue;
                    }
                    catch { }

                    // When neither protector can read the bytes, the original
                    // CryptographicException goes to the outer handler, which logs it.
                    throw;
                }


                // Protect with new protection scheme
                reProtectedTicketBytes = dataProtector.Protect(originalTicketBytes);

                // The blob is overwritten under the same name with bytes that the current
                // protector can read.
                await blobStorage.PutAsync(BlobStorageFolders.Tickets, ticket, reProtectedTicketBytes);

                success++;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error reprotecting ticket {Ticket}", ticket);
            }
        }

        // The total is recomputed from the filtered lines, so duplicate lines count in both
        // numbers.
        Console.WriteLine($"Reprotected {success} / {tickets.Count()} tickets.");
    }
}

/// <summary>
/// Wraps the application's Startup, so the second host registers the same services except for data
/// protection options. All existing option configurators are removed and replaced by one that
/// applies FromAppDiscriminator.
/// </summary>
public class ReprotectStartup
{
    private Startup startup;

    public ReprotectStartup(IConfiguration configuration)
    {
        this.startup = new Startup(configuration);

    }

    public void ConfigureServices(IServiceCollection services)
    {
        // This call must come first, so that the removal below sees and drops every
        // DataProtectionOptions configurator it registered.
        startup.ConfigureServices(services);

        // Remove default configurator
        services.RemoveAll<IConfigureOptions<Microsoft.AspNetCore.DataProtection.DataProtectionOptions>>();

        // Configure data protection to use the other application discriminator
        services.AddSingleton<IConfigureOptions<Microsoft.AspNetCore.DataProtection.DataProtectionOptions>, FromAppDiscriminatorDataProtectionConfigurator>();
    }

    public void Configure(IApplicationBuilder app, ILogger<Startup> logger)
    {
        // Forwarded only so the host's Configure still runs the wrapped Startup; the command only
        // reads services from this host.
        startup.Configure(app, logger);
    }
}


/// <summary>
/// Configurator used to set the app discriminator, resulting in isolated data protection keys
/// </summary>
public class FromAppDiscriminatorDataProtectionConfigurator : IConfigureOptions<DataProtectionOptions>
{
    private readonly IOptions<AppGeneralConfig> appConfig;

    public FromAppDiscriminatorDataProtectionConfigurator(IOptions<AppGeneralConfig> appConfig)
    {
        this.appConfig = appConfig;
    }

    /// <summary>
    /// An empty FromAppDiscriminator leaves ApplicationDiscriminator untouched. RunAsync aborts
    /// before building the host in that case, so the command never takes that path.
    /// </summary>
    public void Configure(DataProtectionOptions options)
    {
        if (!string.IsNullOrEmpty(appConfig.Value.FromAppDiscriminator))
        {
            options.ApplicationDiscriminator = appConfig.Value.FromAppDiscriminator;
        }
    }
}
