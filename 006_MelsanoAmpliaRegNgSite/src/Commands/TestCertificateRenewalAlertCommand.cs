/*
 * Sends the certificate renewal alert for an existing issued order as if its certificate expired a
 * given number of days from now. It loads the order by number and overwrites the validity end date
 * on the loaded entity. It then builds a notification in memory and sends it under the default
 * culture.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Command to test the certificate renewal alert e-mail
/// </summary>
[Command("test-cert-renewal-alert", "Tests the certificate renewal alert email")]
public class TestCertificateRenewalAlertCommand : ICommand
{
    private readonly NotificationService notificationService;
    private readonly OrderRepository orderRepository;
    private readonly ITimeProvider timeProvider;
    private readonly IOptions<GeneralConfig> generalConfig;

    /// <summary>
    /// Creates a new instance of <see cref="TestCertificateRenewalAlertCommand"/>
    /// </summary>
    public TestCertificateRenewalAlertCommand(
        NotificationService notificationService,
        OrderRepository orderRepository,
        ITimeProvider timeProvider,
        IOptions<GeneralConfig> generalConfig)
    {
        this.notificationService = notificationService;
        this.orderRepository = orderRepository;
        this.timeProvider = timeProvider;
        this.generalConfig = generalConfig;
    }

    /// <inheritdoc />
    public async Task RunAsync(List<string> args)
    {
        // At least two arguments are required; any extra ones are ignored.
        if (!args.Any() || args.Count < 2)
        {
            throw new ArgumentException("Invalid arguments. Usage: test-cert-renewal-alert <order number> <simulated days before expiration>");
        }

        // Parsed before the order lookup, so a non-numeric value throws a FormatException before
        // any database access; a negative value simulates an already expired certificate.
        int simulatedDaysBeforeExpiration = Int32.Parse(args[1]);
        string orderNumber = args[0];

        Order order = await orderRepository.RequiredSelectByNumberAsync(orderNumber);

        if (order.Status != OrderStatus.issued)
        {
            throw new ArgumentException($"Order {order.Number} is not issued");
        }

        // For an argument of 30, the end date becomes now plus 30 days; the change exists only on
        // the loaded entity, since this command never calls a save.
        order.CertificateValidityEndDate = timeProvider.Now.AddDays(simulatedDaysBeforeExpiration);

        // Built directly rather than through the notification repository, and not added to any
        // context here.
        var notification = new Notification
        {
            Id = Guid.NewGuid(),
            Type = NotificationTypes.CertificateRenewalAlert,
            Order = order,
            OrderId = order.Id
        };


        // The culture context is disposed after sending, so the default culture is active only
        // while the alert is sent.
        using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
        {
            await this.notificationService.SendCertificationRenewalAlertAsync(notification);
        }
    }
}
