/*
 * Two roles, analyst and manager, numbered from 1 with Codes.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes;

public enum BioManualValidationRoles {
    [Code("ANLST")] Analyst = 1,
    [Code("MANGR")] Manager = 2,
}
