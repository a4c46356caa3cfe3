/*
 * Carries the flow actions, observers and notified e-mail addresses read for one CSV file,
 * optionally tagged with its file name; the constructors store the lists as passed rather than
 * copying them.
 */
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto;

public class CsvFlowDataDto
{
    public string? Filename { get; set; }

    public List<FlowActionCreateModel> FlowActions { get; set; }
    public List<ObserverCreateModel> Observers { get; set; }
    public List<string> NotifiedEmails { get; set; }
    /// <summary>
    /// True when any of the three lists has an entry; each list must be non-null, since Count is
    /// read directly.
    /// </summary>
    public bool HasData => FlowActions.Count > 0 || Observers.Count > 0 || NotifiedEmails.Count > 0;

    public CsvFlowDataDto(List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers, List<string> notifiedEmails)
    {
        FlowActions = flowActions;
        Observers = observers;
        NotifiedEmails = notifiedEmails;
    }

    public CsvFlowDataDto(string filename, List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers, List<string> notifiedEmails) : this(flowActions, observers, notifiedEmails)
    {
        Filename = filename;
    }
}
