/*
 * Implements the metadata handler as a pass-through: validation always succeeds with no reason,
 * auto-fill changes nothing and no client config is exposed. Validate, AutoFill and Merge are
 * virtual so subclasses can replace single steps.
 */
using System.Security.Cryptography.X509Certificates;
using Melsano.Pki;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Services;
using System.Collections.Specialized;

namespace Melsano.TelreTo.Site.Services
{
    public class DefaultMetadataHandler : IMetadataHandler
    {
        public object ClientConfig
        {
            get
            {
                return null;
            }
        }

        public virtual bool Validate(NameValueCollection metadata, bool isFinal, out string failReason)
        {
            failReason = null;
            return true;
        }

        public virtual void AutoFill(NameValueCollection metadata)
        {
        }

        public virtual void Merge(NameValueCollection collection, NameValueCollection items)
        {
            // NameValueCollection.Add appends, so a key present in both collections keeps both
            // values.
            collection.Add(items);
        }
    }
}
