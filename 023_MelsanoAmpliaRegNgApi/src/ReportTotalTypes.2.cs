/*
 * Report total kinds; the only member, Certificate, is 1 with code CERTIFICATE.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum ReportTotalTypes
    {
        [Melsano.DataAnnotations.Code("CERTIFICATE")]
        Certificate = 1
    }
}
