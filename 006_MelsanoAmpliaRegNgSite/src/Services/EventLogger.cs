/*
 * Writes each domain event as one structured information-level log entry. LogEvent builds a
 * message template and a matching argument list side by side. Each placeholder appended is
 * followed by adding its value, so the placeholders and the arguments stay in the same order.
 * Optional fields (agent, remote IP address and port, the extra event data, details) are included
 * only when present, so the template differs from event to event. The log event id is derived from
 * the event type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Entities;
using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Site.Services;

public class EventLogger : IEventLogger
{
  private readonly ILogger<EventLogger> logger;

  public EventLogger(ILogger<EventLogger> logger)
  {
    this.logger = logger;
  }

  public void LogEvent(Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Api.Roles, RootRoles> ev, EventData data)
  {
    var sb = new StringBuilder();
    var logParams = new List<object>();
    // Every placeholder must be paired with one value added right after it. A placeholder without
    // its value would shift every later argument onto the wrong name.
    sb.Append("Event:");
    sb.Append(" {EventType}");
    logParams.Add(ev.Type);
    sb.Append(" {EntityType}");
    logParams.Add(ev.EntityType);
    sb.Append(" {EntityId}");
    logParams.Add(ev.EntityId);
    sb.Append(" -- row ID: {RowId}");
    logParams.Add(ev.Id);
    if (ev.AgentId != null)
    {
      sb.Append(", agent: {Agent}");
      logParams.Add(ev.AgentId);
    }
    sb.Append(", subscription: {Subscription}");
    logParams.Add(ev.SubscriptionSpecifier);
    if (!string.IsNullOrEmpty(ev.RemoteIPAddress))
    {
      sb.Append(", remote IP address: {RemoteIPAddress}");
      logParams.Add(ev.RemoteIPAddress);
    }
    if (ev.RemotePort != null)
    {
      sb.Append(", remote port: {RemotePort}");
      logParams.Add(ev.RemotePort);
    }
    // data may be null; then only the event's own fields are logged.
    if (data != null)
    {
      if (!string.IsNullOrEmpty(data.UserAgent))
      {
        sb.Append(", user agent: \"{UserAgent}\"");
        logParams.Add(data.UserAgent);
      }
      if (data.DeviceId != null)
      {
        sb.Append(", device: {Device}");
        logParams.Add(data.DeviceId);
      }
      if (data.OrderUnlockReason != null)
      {
        sb.Append(", order unlock reason: {OrderUnlockReason}");
        logParams.Add(data.OrderUnlockReason);
      }
      if (data.OrderDeclineReason != null)
      {
        sb.Append(", order decline reason: {OrderDeclineReason}");
        logParams.Add(data.OrderDeclineReason);
      }
      if (data.OrderPendencyReason != null)
      {
        sb.Append(", order pendency reason: {OrderPendencyReason}");
        logParams.Add(data.OrderPendencyReason);
      }
      if (data.OrderRevocationReason != null)
      {
        sb.Append(", order revocation reason: {OrderRevocationReason}");
        logParams.Add(data.OrderRevocationReason);
      }
      if (!string.IsNullOrEmpty(data.ReasonDesc))
      {
        sb.Append(", reason description: \"{ReasonDesc}\"");
        logParams.Add(data.ReasonDesc);
      }
      if (data.OrderFromQueue != null)
      {
        sb.Append(", order from queue: {OrderFromQueue}");
        logParams.Add(data.OrderFromQueue);
      }
    }
    if (!string.IsNullOrEmpty(ev.Details))
    {
      sb.Append(", details: \"{Details}\"");
      logParams.Add(ev.Details);
    }
    // The id is 57300 plus the numeric event type, so a type with value 5 gets 57305, with the
    // type's name as the id name. The template is passed unformatted together with the argument
    // array, so the logger keeps the values as named properties.
    logger.LogInformation(new EventId(57300 + (int)ev.Type, ev.Type.ToString()), sb.ToString(), logParams.ToArray());
  }

}
