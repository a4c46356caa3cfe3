/*
 * Ends a list of Brazil orders in bulk. The first argument holds comma-separated order numbers and
 * the optional second is a description. Orders already declined, completed or revoked are skipped,
 * issued orders have their certificate revoked, and any other order is declined. Each handled
 * order then has its NorletraPSBio TCN cancelled and is saved on its own. A failure undoes that
 * order's pending changes and is listed as an error, so later orders still run. Finally it prints
 * each outcome list, plus the numbers that matched no order.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Commands;
using Hangfire;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("internal-audit-decline-revoke-orders", "Internal audit decline or revoke orders")]
public class InternalAuditDeclineOrRevokeOrders : ICommand
{
    private readonly AppDbContext dbContext;
    private readonly OrderService orderService;
    private readonly IBackgroundJobClient backgroundJobClient;

    public InternalAuditDeclineOrRevokeOrders(
        AppDbContext dbContext,
        OrderService orderService,
        IBackgroundJobClient backgroundJobClient)
    {
        this.dbContext = dbContext;
        this.orderService = orderService;
        this.backgroundJobClient = backgroundJobClient;
    }

    public async Task RunAsync(List<string> args)
    {
        if (!args.Any())
            throw new ArgumentException("You must pass order numbers separated by comma");

        // Entries are trimmed, so "A1, B2" matches A1 and B2. An empty entry, as in "A1,,B2", is
        // kept as "" and ends up in not founds.
        IEnumerable<string> orderNumbers = args.First().Split(',').Select(on => on.Trim());
        // A null description is passed as is to the revoke and decline calls.
        string? description = args.Count >= 2 ? args[1] : null;

        var brazilOrders = await dbContext.BrazilOrders
            .Where(o => orderNumbers.Contains(o.Number))
            .ToListAsync();

        List<string> revokeds = [];
        List<string> declineds = [];
        List<string> skipped = [];
        List<string> errors = [];

        foreach (BrazilOrder order in brazilOrders)
        {
            try
            {
                if (order.Status == OrderStatus.Declined || order.Status == OrderStatus.Completed || order.Status == OrderStatus.Revoked)
                {
                    skipped.Add(order.Number);
                    continue;
                }

                if (order.Status == OrderStatus.Issued)
                {
                    // The number is added before the call, so an order that then fails appears
                    // both here and in errors.
                    revokeds.Add(order.Number);
                    await orderService.RevokeCertificateAsync(
                        order,
                        OrderRevocationReasons.Other,
                        description,
                        backgroundJobClient);
                }
                else
                {
                    declineds.Add(order.Number);
                    await orderService.DeclineOrderAsync(
                        order,
                        OrderDeclineReasons.Other,
                        description);
                }

                // Runs for both revoked and declined orders, before the save that commits them
                // together.
                await orderService.CancelNorletraPSBioTcnAsync(order, null, true);

                await dbContext.SaveChangesAsync();
            }
            catch (Exception)
            {
                // Discards tracked changes from the failed order so the next order's
                // SaveChangesAsync does not write them.
                dbContext.ChangeTracker.UndoPendingChanges();
                errors.Add(order.Number);
            }
        }

        var foundNumbers = brazilOrders.Select(o => o.Number).ToHashSet();
        // Numbers are compared exactly after trimming, and an input number given twice is listed
        // twice if it is not found.
        var notFounds = orderNumbers.Where(n => !foundNumbers.Contains(n)).ToList();

        Console.WriteLine("Declineds: " + string.Join(',', declineds));
        Console.WriteLine("Revokeds: " + string.Join(',', revokeds));
        Console.WriteLine("Not founds: " + string.Join(',', notFounds));
        Console.WriteLine("Skipped: " + string.Join(',', skipped));
        Console.WriteLine("Errors: " + string.Join(',', errors));
    }
}
