/*
 * State of the NFC chip read: success, a pending request, several failure kinds during the
 * request, or no NFC in the template.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10NfcStatus
    {
        SUCCESS = 1,
        NFC_WILL_BE_REQUESTED = 2,
        NFC_REQUESTED_BUT_DEVICE_NOT_CAPABLE = 3,
        NFC_REQUESTED_BUT_ERROR_ACCESSING_CHIP = 4,
        NFC_REQUESTED_BUT_ERROR_READING_MRZ = 5,
        NFC_REQUESTED_BUT_USER_PRESSED_SKIP = 6,
        NO_NFC_SPECIFIED_BY_TEMPLATE = 7,
    }
}
