/*
 * Returns every resource string for a culture, optionally throwing when some are missing.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Melsano.Signer.Site.Services.Localization;

public interface IResourceStringProvider
{
    IList<string> GetAllResourceStrings(CultureInfo culture, bool throwOnMissing);
}
