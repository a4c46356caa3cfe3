/*
 * Public lookup reply whose Result enum reports success, a missing document or a wrong access key,
 * while Document and MetadataLink are optional.
 */
namespace Melsano.Scanner.Api.Documents;

public class DocumentPublicLookupResponse
{
    public DocumentPublicLookupResults Result {get;set;}
    public DocumentModel? Document {get;set;}
    public string? MetadataLink {get;set;}
}

public enum DocumentPublicLookupResults
{
    Success = 1,
    DocumentNotFound = 2,
    WrongAccessKey = 3
}
