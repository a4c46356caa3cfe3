/*
 * Lists the restricted timestamp tier names a subscription may use, exchanged on the timestamp
 * permissions endpoint.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    public class TimestampPermissionSettingsModel
    {
        public List<string> RestrictedTimestampTiersAllowed { get; set; }
    }
}
