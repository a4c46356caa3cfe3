/*
 * Lookup reply with a success flag plus an optional document and validation link.
 */
namespace Melsano.Scanner.Api.Documents;

public class DocumentLookupResponse
{
    public bool Success {get;set;}
    public DocumentModel? Document {get;set;}
    public string? ValidationUrl {get;set;}
}
