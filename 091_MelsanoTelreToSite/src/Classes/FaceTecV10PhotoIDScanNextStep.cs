/*
 * Next ID scan step: retry, back side, confirm, NFC or complete.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10PhotoIDScanNextStep
    {
        FRONT_RETRY = 1,
        BACK = 2,
        BACK_RETRY = 3,
        USER_CONFIRM = 4,
        COMPLETE = 5,
        NFC = 6,
    }
}
