/*
 * Lists all resource strings for a culture; throwOnMissing decides whether a missing resource
 * throws.
 */
using System.Globalization;

namespace Melsano.Signer.Site.Services.Localization;

public interface IResourceStringProvider
{
    IList<string> GetAllResourceStrings(CultureInfo culture, bool throwOnMissing);
}
