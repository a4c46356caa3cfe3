/*
 * Name and hash of a file supplied from outside.
 */
namespace Melsano.Signer.Site.Classes.Dto;
public class ExternalFileDto
{
    public string Name { get; set; }
    public string Hash { get; set; }
}
