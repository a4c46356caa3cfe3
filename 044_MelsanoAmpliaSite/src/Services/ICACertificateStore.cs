/*
 * Reads and writes CA certificate bytes by CA id, with a separate chain read.
 */
using System;
using System.Threading.Tasks;

using Melsano.Amplia.Site.Classes;

namespace Melsano.Amplia.Site.Services {
    public interface ICACertificateStore {
        Task<byte[]> GetAsync(Guid caId);
        Task<ContentInfo> PutAsync(Guid caId, byte[] content);
        Task<byte[]> GetChainAsync(Guid caId);
    }
}
