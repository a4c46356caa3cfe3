/*
 * Pairs a file name with a hash string; both default to null.
 */
namespace Melsano.Signer.Site.Classes.Dto
{
    public class ExternalFileDto
    {
        public string Name { get; set; }

        public string Hash { get; set; }
    }
}
