/*
 * Report total kinds; only Certificate (1, code CERTIFICATE) exists.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum ReportTotalTypes
    {
        [Code("CERTIFICATE")]
        Certificate = 1,
    }
}
