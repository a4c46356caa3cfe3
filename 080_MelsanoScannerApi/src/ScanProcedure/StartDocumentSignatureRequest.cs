/*
 * Carries optional certificate bytes; nothing requires them to be present.
 */
namespace Melsano.Scanner.Api.ScanProcedure;

public class StartDocumentSignatureRequest
{
    public byte[]? Certificate {get;set;}
}
