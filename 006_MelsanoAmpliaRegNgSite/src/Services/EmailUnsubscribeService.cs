/*
 * Builds a masked summary of an unsubscribe session for display, and records unsubscribe requests
 * keyed by normalized address and notification type code. UnsubscribeAsync looks up a matching row
 * first and adds one only when none exists, then saves in both cases.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Services;

public class EmailUnsubscribeService
{
  private readonly AppDbContext dbContext;
  private readonly ITimeProvider timeProvider;

  public EmailUnsubscribeService(AppDbContext dbContext, ITimeProvider timeProvider)
  {
    this.dbContext = dbContext;
    this.timeProvider = timeProvider;
  }

  public EmailUnsubscribeInfoModel GetInfo(EmailUnsubscribeSession session)
  {
    return new EmailUnsubscribeInfoModel
    {
      HolderFirstName = session.HolderFirstName,
      MaskedEmailAddress = maskEmailAddress(session.EmailAddress),
      NotificationType = session.NotificationType,
    };
  }
  
  /// <summary>
  /// Repeating a request for the same address and type adds nothing, so Date keeps the time of
  /// the first request.
  /// </summary>
  public async Task UnsubscribeAsync(string emailAddress, NotificationTypes notificationType)
  {
    var normalizedEmailAddress = emailAddress.DbNormalizeEmail();
    var typeCode = notificationType.GetCode();
    // The lookup compares the normalized address and the type code, the same two values set on a
    // new row below, so a later call with the same inputs finds this row.
    var request = await dbContext.EmailUnsubscribeRequests.FirstOrDefaultAsync(r => r.NormalizedEmailAddress == normalizedEmailAddress && r.TypeCode == typeCode);
    if (request == null)
    {
      request = new EmailUnsubscribeRequest
      {
        NormalizedEmailAddress = normalizedEmailAddress,
        Type = notificationType,
        Date = timeProvider.Now,
      };
      dbContext.EmailUnsubscribeRequests.Add(request);
    }
    // When a matching row was found, this method adds no change of its own before the save.
    await dbContext.SaveChangesAsync();
  }

  private static string maskEmailAddress(string emailAddress)
  {
    var atIndex = emailAddress.LastIndexOf('@');
    if (atIndex <= 0)
      return "***";

    var localPart = emailAddress.Substring(0, atIndex);
    var visibleChars = localPart.Length <= 2 ? 1 : 2;
    return localPart.Substring(0, visibleChars) + "***" + emailAddress.Substring(atIndex);
  }

}
