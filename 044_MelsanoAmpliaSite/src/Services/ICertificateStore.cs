/*
 * Saves and loads certificate bytes by certificate id; saving returns stored-content info.
 */
using System;
using System.Threading.Tasks;

using Melsano.Amplia.Site.Classes;

namespace Melsano.Amplia.Site.Services {
    public interface ICertificateStore {
        Task<byte[]> GetAsync(Guid certId);

        Task<ContentInfo> PutAsync(Guid certId, byte[] content);
    }
}
