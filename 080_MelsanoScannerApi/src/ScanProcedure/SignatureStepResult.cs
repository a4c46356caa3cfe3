/*
 * Outcome of a signature step: a success flag, an optional next hash to sign and optional
 * validation results.
 */
namespace Melsano.Scanner.Api.ScanProcedure;

public class SignatureStepResult
{
    public bool Success {get;set;}
    public ToSignHashModel? NextToSignHash {get;set;}
    public ValidationResultsModel? ValidationResults {get;set;}
}
