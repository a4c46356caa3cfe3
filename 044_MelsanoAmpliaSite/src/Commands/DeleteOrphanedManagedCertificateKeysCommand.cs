/*
 * Deletes keys whose ManagedCertificateToBeIssuedId refers to a managed certificate id that is no
 * longer present, using KeyService. Candidate keys and all certificate ids are loaded into memory,
 * with the ids held in a hash set so each key is matched by a set lookup. Each deletion is
 * attempted on its own, and changes are saved with one SaveChangesAsync after the loop. The args
 * list is not read.
 */
using System.Linq;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Amplia.Site.Commands;

[Command("delete-orphaned-managed-certificate-keys", "Deletes orphaned managed certificate keys")]
public class DeleteOrphanedManagedCertificateKeysCommand : ICommand
{
    private readonly EntitiesRepository entitiesRepository;
    private readonly KeyService keyService;

    public DeleteOrphanedManagedCertificateKeysCommand(EntitiesRepository entitiesRepository, KeyService keyService)
    {
        this.entitiesRepository = entitiesRepository;
        this.keyService = keyService;
    }

    public async Task RunAsync(List<string> args)
    {
        Console.WriteLine("Fetching managed certificate keys that have not been deleted ...");

        var keys = await entitiesRepository.Keys
            .Where(k => k.ManagedCertificateToBeIssuedId != null)
            .ToListAsync();

        Console.WriteLine($"Fetched {keys.Count} keys");
        Console.WriteLine("Fetching managed certificates ...");

        var managedCertificates = (await entitiesRepository.ManagedCertificates
            .Select(mc => mc.Id)
            .ToListAsync()).ToHashSet();

        Console.WriteLine($"Fetched {managedCertificates.Count} certificates");
        Console.WriteLine("Finding orphaned keys ...");

        // The null-forgiving Value cannot fail, because the query above kept only keys with a
        // non-null ManagedCertificateToBeIssuedId.
        var orphanedKeys = keys.FindAll(k => !managedCertificates.Contains(k.ManagedCertificateToBeIssuedId!.Value));

        if (orphanedKeys.Count == 0)
        {
            Console.WriteLine("No orphaned keys found.");
            return;
        }

        Console.WriteLine($"Deleting {orphanedKeys.Count} orphaned keys ...");

        foreach (var key in orphanedKeys)
        {
            try
            {
                Console.WriteLine($"- {key.Id} ({key.Name})");
                // A failure on one key is logged and the loop continues with the next, so one bad
                // key does not stop the others.
                await keyService.DeleteKeyAsync(key, KeyDeletionReasons.CertificateRenewal, false);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Failed to handle key {key.Id} ({key.Name})");
                Console.WriteLine(e);
            }
        }

        // Persists the loop's changes in a single call. The early return above skips this call
        // when no orphans exist.
        await entitiesRepository.SaveChangesAsync();

        Console.WriteLine("Done.");
    }
}
