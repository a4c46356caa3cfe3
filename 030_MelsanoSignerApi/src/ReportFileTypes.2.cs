/*
 * Report output formats: Xlsx is 0, Csv is 1 and Pdf is 2.
 */
namespace Melsano.Signer.Api
{
    public enum ReportFileTypes
    {
        Xlsx = 0,
        Csv = 1,
        Pdf = 2
    }
}
