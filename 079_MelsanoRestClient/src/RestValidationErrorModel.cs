/*
 * Body model read for 400 responses; CheckResponse prefers ValidationErrors, then GeneralError,
 * then the inherited Message.
 */
using System.Collections.Generic;

namespace Melsano.RestClient
{
    public class RestValidationErrorModel : RestGeneralErrorModel
    {
        public List<RestValidationErrorItem> ValidationErrors { get; set; }
        
        public string GeneralError { get; set; }
    }

    /// <summary>
    /// One field-level error: the field name and its error text.
    /// </summary>
    public class RestValidationErrorItem
    {
        public string Field { get; set; }

        public string Error { get; set; }
    }
}
