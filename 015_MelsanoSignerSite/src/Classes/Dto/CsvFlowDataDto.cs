/*
 * Bundles the flow actions, observers and notified emails for one CSV entry, with an optional
 * filename.
 */
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class CsvFlowDataDto
    {
        public string? Filename { get; set; }
        public List<FlowActionCreateModel> FlowActions { get; set; }
        public List<ObserverCreateModel> Observers { get; set; }
        public List<string> NotifiedEmails { get; set; }

        /// <summary>
        /// False only when all three lists are empty; a null list would throw here, because the
        /// constructors store the arguments as given without checks.
        /// </summary>
        public bool HasData => FlowActions.Count > 0 || Observers.Count > 0 || NotifiedEmails.Count > 0;

        public CsvFlowDataDto(List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers, List<string> notifiedEmails)
        {
            FlowActions = flowActions;
            Observers = observers;
            NotifiedEmails = notifiedEmails;
        }

        /// <summary>
        /// Chains to the three-list constructor, then sets Filename; with the other constructor
        /// Filename stays null.
        /// </summary>
        public CsvFlowDataDto(string filename, List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers, List<string> notifiedEmails)
            : this(flowActions, observers, notifiedEmails)
        {
            Filename = filename;
        }
    }
}
