/*
 * Report kinds selecting created or concluded documents, valued 0 and 1.
 */
namespace Melsano.Signer.Api
{
    public enum ReportTypes
    {
        CreatedDocuments = 0,
        ConcludedDocuments = 1
    }
}
