/*
 * Replaces the CNPJ identifier of every authority that currently has a given value and records an
 * event for each one. All changes are saved in one call. Only the new value must pass CNPJ
 * validation; the old value is matched exactly as stored.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Validators;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using static Melsano.AmpliaRegNg.Site.Validators.Validations;
using Authority = Melsano.AmpliaRegNg.Site.Entities.Authority;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Command to update certificate authority identifier
/// </summary>
[Command("update-authorities-identifier", "Update identifier of authorities. Usage: update-authorities-identifier <from> <to>")]
public class UpdateAuthoritiesIdentifierCommand : ICommand
{
    private readonly AppDbContext dbContext;
    private readonly EntitiesRepository entitiesRepository;

    /// <summary>
    /// Constructor
    /// </summary>
    public UpdateAuthoritiesIdentifierCommand(
        AppDbContext dbContext,
        EntitiesRepository entitiesRepository)
    {
        this.dbContext = dbContext;
        this.entitiesRepository = entitiesRepository;
    }

    /// <inheritdoc />
    public async Task RunAsync(List<string> args)
    {
        // Exactly two arguments are accepted; one or three both fail here.
        if (args.Count != 2)
        {
            throw new ArgumentException("You must provide initial and final identifiers. Usage: update-authorities-identifier <from> <to>");
        }

        string from = args[0];
        string to = args[1];

        // Only the target is validated, so an old value that isn't a valid CNPJ can still be
        // replaced.
        if (!IsValidCnpj(to, true))
        {
            throw new ArgumentException($"{to} is not a valid identifier");
        }

        // Exact comparison with the stored column, so the old value must be written in the same
        // format as it is stored.
        var authorities = await this.dbContext.Authorities
            .Where(a => a.Cnpj == from).ToListAsync();

        if (!authorities.Any())
        {
            Console.WriteLine($"No authorities found with identifier {from}");
            return;
        }

        foreach (var authority in authorities)
        {
            Console.WriteLine("Updating " + authority.Name);
            authority.Cnpj = to;

            // Each rename is logged with the CreateAuthority event type and a details text naming
            // both identifiers.
            this.entitiesRepository.AddEvent(
                null,
                EventTypes.CreateAuthority,
                authority,
                details: $"Identifier changed from {from} to {to} through command line");
        }

        // A single SaveChangesAsync covers all renamed authorities and their events. On failure
        // only the message is printed and the command returns normally instead of throwing.
        try
        {
            await this.dbContext.SaveChangesAsync();
            Console.WriteLine("Changes applied");
        }
        catch (Exception e)
        {
            Console.WriteLine("Failed to apply changes. " + e.Message);
        }
    }
}
