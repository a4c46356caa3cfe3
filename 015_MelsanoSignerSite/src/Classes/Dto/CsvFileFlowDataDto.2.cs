/*
 * Holds CSV-derived flow data per file name together with two separate lists of flow action and
 * observer create models; the constructor starts all three collections empty, so callers can add
 * to them without null checks.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class CsvFileFlowDataDto
    {
        /// <summary>
        /// FileName, FlowData
        /// </summary>
        public Dictionary<string, CsvFlowDataDto> FileDictionary { get; set; }
        public List<Api.FlowActions.FlowActionCreateModel> AllFlowActions { get; set; }
        public List<Api.Observers.ObserverCreateModel> AllObservers { get; set; }

        public CsvFileFlowDataDto()
        {
            FileDictionary = new Dictionary<string, CsvFlowDataDto>();
            AllFlowActions = new List<Api.FlowActions.FlowActionCreateModel>();
            AllObservers = new List<Api.Observers.ObserverCreateModel>();
        }
    }
}
