/*
 * Request body holding two subject forms and a nullable digest algorithm, none marked required.
 */
namespace Melsano.Amplia.Api.Keys
{
    public class IssueCustomCsrRequest
    {
        public NameSpec2 Subject { get; set; }
        public NameSpec SubjectName { get; set; }
        public DigestAlgorithms? DigestAlgorithm { get; set; }
    }
}
