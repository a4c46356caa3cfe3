/*
 * Count of an organization's documents grouped by status code.
 */
namespace Melsano.Signer.Site.Classes.Dto;

public class OrganizationDocumentCountDto
{
    public OrganizationDocumentCountGroupKeyDto Key { get; set; }
    public int Count { get; set; }
}

public class OrganizationDocumentCountGroupKeyDto
{
    public string StatusCode { get; set; }
}
