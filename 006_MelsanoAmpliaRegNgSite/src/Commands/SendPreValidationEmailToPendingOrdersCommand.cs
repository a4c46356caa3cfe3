/*
 * Batch command that finds orders which never received the holder e-mail validation notification.
 * For each one it creates that notification, records a sending event, saves, and then queues
 * delivery. GetQuery selects the orders and RunEntryAsync handles one order; both override the
 * BatchCommand base. Nothing runs when holder e-mail validation is disabled in the order
 * configuration.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <remarks>
/// comando: send-pre-validation-email-to-pending-orders
/// comando completo: dotnet Melsano.AmpliaRegNg.Site.dll send-pre-validation-email-to-pending-orders
/// --batchsize 1000 --logfrequency 100
/// </remarks>
[Command("send-pre-validation-email-to-pending-orders", "Sends the pre-validation e-mail to orders that never received it." +
                                  "Optional args: --batchsize X --logfrequency Y")]
public class SendPreValidationEmailToPendingOrdersCommand : BatchCommand<Order>
{
    private readonly NotificationRepository notificationRepository;
    private readonly EntitiesRepository entitiesRepository;
    private readonly IJobScheduler jobScheduler;
    private readonly IOptions<OrderConfig> orderConfig;

    /// <summary>
    /// Precomputed as string codes so the query compares against the stored StatusCode column
    /// rather than the enum.
    /// </summary>
    private static readonly List<string> eligibleStatusCodes = new()
    {
        EnumEncoding.GetCode(OrderStatus.pending),
        EnumEncoding.GetCode(OrderStatus.waitingSignature),
        EnumEncoding.GetCode(OrderStatus.identityValidation),
    };

    private static readonly List<string> eligibleIssueTypeCodes = new()
    {
        EnumEncoding.GetCode(IssueTypes.singleSignIcpBrasilA3),
        EnumEncoding.GetCode(IssueTypes.iccSignIcpBrasilA3)
    };

    private static readonly string holderEmailValidationNotificationTypeCode = EnumEncoding.GetCode(NotificationTypes.holderEmailValidation);
    /// <summary>
    /// Bit for the step confirming the validation e-mail was sent; the query tests it with a
    /// bitwise AND against the order's completed-steps flags.
    /// </summary>
    private static readonly int preValidationFlag = OrderValidationSteps.HolderEmailValidationSendingConfirmed.ToFlag();

    public SendPreValidationEmailToPendingOrdersCommand(
        AppDbContext dbContext,
        NotificationRepository notificationRepository,
        EntitiesRepository entitiesRepository,
        IJobScheduler jobScheduler,
        IOptions<OrderConfig> orderConfig) : base(dbContext)
    {
        // Turns off saving by the base command, because RunEntryAsync saves each order itself and
        // must finish that save before enqueuing.
        CommonArgs.SaveChangesStrategy = SaveChangesStrategies.DoNothing;

        this.notificationRepository = notificationRepository;
        this.entitiesRepository = entitiesRepository;
        this.jobScheduler = jobScheduler;
        this.orderConfig = orderConfig;
    }

    public override Task RunAsync(List<string> args)
    {
        // Checked before the base run, so no orders are queried when the feature is off.
        if (!orderConfig.Value.HolderEmailValidationEnabled)
        {
            Console.WriteLine("HolderEmailValidationEnabled is disabled, there is no pre-validation to send. Exiting.");
            return Task.CompletedTask;
        }

        return base.RunAsync(args);
    }

    /// <summary>
    /// An order qualifies only if every filter holds. For example, a pending A3 order lacking the
    /// pre-validation bit, whose holder has a non-empty e-mail, is still skipped if any
    /// holder-e-mail-validation notification already exists for it, whatever that notification's
    /// state.
    /// </summary>
    protected override IQueryable<Order> GetQuery() =>

        DbContext.Orders
            .Include(o => o.Holder)

            .Where(o => eligibleStatusCodes.Contains(o.StatusCode))                 // Orders still pending, waiting signature or identity validation
            .Where(o => eligibleIssueTypeCodes.Contains(o.IssueTypeCode))           // Orders using real certificate
            .Where(o => (o.CompletedValidationStepsFlags & preValidationFlag) == 0) // Pre-validation sending not yet confirmed
            .Where(o => o.Holder.EmailAddress != null && o.Holder.EmailAddress != "") // the e-mail address of the holder is not empty

            // Not already sent
            .Where(o => !DbContext.Notifications.Any(n =>
                n.OrderId == o.Id
                && n.TypeCode == holderEmailValidationNotificationTypeCode));


    protected override async Task RunEntryAsync(Order order)
    {
        Notification notification = notificationRepository.CreateOrderNotification(
            order, NotificationTypes.holderEmailValidation, null);

        entitiesRepository.AddEvent(
            null, EventTypes.HolderEmailValidationSending, order);

        // Saving before Enqueue means the notification row exists when the job is queued; if the
        // save throws, nothing is enqueued for this order.
        await DbContext.SaveChangesAsync();

        notification.Enqueue(jobScheduler);
    }
}
