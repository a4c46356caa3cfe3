/*
 * Failure reasons for a scans zip; the only one is that no scans were found.
 */
namespace Melsano.Audit.Api.Inventories
{
    public enum GenerateScansZipFailures
    {
        NoScansFound = 1,
    }
}
