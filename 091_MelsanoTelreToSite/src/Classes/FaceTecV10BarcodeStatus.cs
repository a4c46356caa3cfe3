/*
 * Barcode read outcomes, from SUCCESS through read-but-unparsed to no barcode in the template.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10BarcodeStatus
    {
        SUCCESS = 1,
        BARCODE_REQUESTED_BUT_NOT_FOUND = 2,
        BARCODE_REQUESTED_BUT_ERROR_READING = 3,
        BARCODE_REQUESTED_AND_READ_BUT_COULD_NOT_PARSE = 4,
        NO_BARCODE_SPECIFIED_BY_TEMPLATE = 5,
    }
}
