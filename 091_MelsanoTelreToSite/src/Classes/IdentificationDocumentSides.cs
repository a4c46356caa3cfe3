/*
 * Document sides numbered from 1, each tagged with a three-letter Code.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes;

public enum IdentificationDocumentSides {
    [Code("FRT")] Front = 1,
    [Code("BCK")]  Back  = 2,
}
