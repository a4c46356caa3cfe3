/*
 * Accepts a null or empty URI and otherwise returns the result of Validations.IsValidUri.
 */
using Melsano.Psc.Api.Attributes;

namespace Melsano.Psc.Site.Business
{
    public class ValidatorService
    {
        public ValidatorService() { }
        public bool ValidateUri(string uri)
        {
            if (!string.IsNullOrEmpty(uri) && !Validations.IsValidUri(uri))
                return false;

            return true;
        }
    }
}
