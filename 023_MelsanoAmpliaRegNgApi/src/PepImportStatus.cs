/*
 * States of a PEP file import, numbered 1 to 4, each with a two-letter code.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum PepImportStatus
    {
        [Code("PE")]
        Pending = 1,
        [Code("PR")]
        Processing = 2,
        [Code("CO")]
        Completed = 3,
        [Code("FA")]
        Failed = 4,
    }
}
