/*
 * Adds session and attempt identifiers, a session state string and an ended flag to the base
 * response.
 */
using System;

namespace Melsano.FaceTec.Api;

public class FaceTecAttemptResponse : FaceTecBaseResponse
{
    public string? SessionState { get; set; }
    public Guid? SessionId { get; set; }
    public Guid? AttemptId { get; set; }
    public bool SessionEnded { get; set; }
}
