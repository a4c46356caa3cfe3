/*
 * Result types for ABIS calls. The enroll response has only the base fields; the search response
 * lists matched identifiers, each with its match level.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecServerAbisMatchResult
    {
        public string Identifier { get; set; }
        public int MatchLevel { get; set; }
    }

    public class FaceTecServerAbisRecordEnrollResponse
        : BaseFaceTecServerResponse
    {

    }

    public class FaceTecServerAbisSearchResponse
        : BaseFaceTecServerResponse
    {
        /// <summary>
        /// Each entry pairs a matched identifier with its match level. The list is null until
        /// something assigns it.
        /// </summary>
        public List<FaceTecServerAbisMatchResult> Results { get; set; }
    }
}
