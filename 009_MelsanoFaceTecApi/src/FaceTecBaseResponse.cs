/*
 * Outcome flags that every response type here inherits; Error is nullable, so it can stay unset.
 */
namespace Melsano.FaceTec.Api;

public class FaceTecBaseResponse
{
    public bool Success { get; set; }
    public bool WasProcessed { get; set; }
    public bool? Error { get; set; }
}
