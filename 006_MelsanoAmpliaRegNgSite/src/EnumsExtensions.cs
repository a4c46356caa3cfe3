/*
 * Extension methods that translate enum values: action types map to the event type recorded for
 * them, issue types map to fixed text labels, and any enum converts to and from a string code
 * through EnumEncoding. Each switch throws ArgumentException for a value it does not list. Adding
 * a member to one of these enums therefore needs a matching arm here, or callers fail at run time
 * rather than at compile time.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;

public static class EnumsExtensions
{
    /// <summary>
    /// The event recorded for an action on a device.
    /// </summary>
    public static EventTypes GetEventType(this DeviceActionTypes type) => type switch
    {
        DeviceActionTypes.Enable => EventTypes.DeviceEnabled,
        DeviceActionTypes.Disable => EventTypes.DeviceDisabled,
        DeviceActionTypes.Suspend => EventTypes.DeviceSuspended,
        DeviceActionTypes.Cancel => EventTypes.DeviceCanceled,
        DeviceActionTypes.Approve => EventTypes.DeviceApproved,
        DeviceActionTypes.Reject => EventTypes.DeviceRejected,
        DeviceActionTypes.Reactivate => EventTypes.DeviceReactivated,
        _ => throw new ArgumentException($"No event for device action {type}"),
    };

    /// <summary>
    /// The event recorded for an action on a registration agent.
    /// </summary>
    public static EventTypes GetEventType(this RegistrationAgentActionTypes type) => type switch
    {
        RegistrationAgentActionTypes.Enable => EventTypes.RegistrationAgentEnabled,
        RegistrationAgentActionTypes.Disable => EventTypes.RegistrationAgentDisabled,
        RegistrationAgentActionTypes.Suspend => EventTypes.RegistrationAgentSuspended,
        RegistrationAgentActionTypes.Approve => EventTypes.RegistrationAgentApproved,
        RegistrationAgentActionTypes.Cancel => EventTypes.RegistrationAgentCanceled,
        RegistrationAgentActionTypes.ApproveRegulation => EventTypes.RegistrationAgentRegulationApproved,
        RegistrationAgentActionTypes.Edit => EventTypes.RegistrationAgentUpdated,
        _ => throw new ArgumentException($"No event for registration agent action {type}"),
    };

    /// <summary>
    /// Only FaceToFace, Videoconference and OrganizationalId have a label. Any other issue type
    /// throws instead of falling back to a default.
    /// </summary>
    public static string ToRfbString(this IssueTypes issueType)
    {
        return issueType switch
        {
            IssueTypes.FaceToFace => "presencial",
            IssueTypes.Videoconference => "videoconferencia",
            IssueTypes.OrganizationalId => "certificado digital",
            _ => throw new ArgumentException(
                $"Unexpected issue type {issueType} for RFB"),
        };
    }

    /// <summary>
    /// A thin wrapper so callers can write value.GetCode(). The encoding itself is done by
    /// EnumEncoding.GetCode.
    /// </summary>
    public static string GetCode<T>(this T type) where T : Enum
    {
        return EnumEncoding.GetCode(type);
    }

    /// <summary>
    /// T cannot be inferred from a string, so callers must name it, as in
    /// code.GetValue&lt;IssueTypes&gt;(). The lookup itself is done by EnumEncoding.
    /// </summary>
    public static T GetValue<T>(this string code) where T : Enum
    {
        return EnumEncoding.GetValue<T>(code);
    }
}
