/*
 * Checks given CRL content against the CA identified by caId.
 */
using System;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Services {
    public interface ICrlConsistencyCheckService {
        Task CheckAsync(Guid caId, byte[] crlContent);
    }
}
