/*
 * MRZ read outcome: success, checksum failure, or no MRZ in the template.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10MrzStatus
    {
        SUCCESS = 1,
        MRZ_READ_BUT_CHECKSUM_FAILED = 2,
        NO_MRZ_SPECIFIED_BY_TEMPLATE = 3,
    }
}
