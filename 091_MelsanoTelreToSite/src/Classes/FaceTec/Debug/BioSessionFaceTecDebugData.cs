/*
 * Holds the list of per-attempt FaceTec debug records for one biometric session.
 */
using Melsano.TelreTo.Api;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Debug
{
    public class BioSessionFaceTecDebugData
    {
        public List<FaceTecAttemptDebugData> Attempts { get; set; }
    }
}
