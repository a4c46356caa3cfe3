/*
 * Models one row of a batch enrollment CSV and keeps every column as a string.
 */
namespace Melsano.TelreTo.Site.Classes.Bio;

public class BioEnrollmentBatchCsvEntry
{
    /// <summary>
    /// null! only silences nullable warnings. Each property stays null until something assigns it.
    /// </summary>
    public string Path { get; set; } = null!;
    public string Length { get; set; } = null!;
    public string DateModified { get; set; } = null!;
    public string SubjectIdentifier { get; set; } = null!;
    public string Success { get; set; } = null!;
    public string DateProcessed { get; set; } = null!;
    public string Failure { get; set; } = null!;
}
