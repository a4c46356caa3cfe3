/*
 * Groups CSV flow data per entry in a string-keyed dictionary, alongside combined lists of flow
 * actions and observers.
 */
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class CsvFileFlowDataDto
    {
        public Dictionary<string, CsvFlowDataDto> FileDictionary { get; set; }

        public List<FlowActionCreateModel> AllFlowActions { get; set; }
        public List<ObserverCreateModel> AllObservers { get; set; }

        /// <summary>
        /// All three collections start empty, so callers can add items without null checks.
        /// </summary>
        public CsvFileFlowDataDto()
        {
            FileDictionary = new Dictionary<string, CsvFlowDataDto>();
            AllFlowActions = new List<FlowActionCreateModel>();
            AllObservers = new List<ObserverCreateModel>();
        }
    }
}
