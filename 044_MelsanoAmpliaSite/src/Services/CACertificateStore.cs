/*
 * Reads and writes CA certificates as blobs in the CA certificates folder, keyed by the CA id as a
 * string. It builds certificate chains from chain-item records plus their blobs. The extension
 * methods let callers pass a CA entity instead of its id, or get a decoded PKCertificate instead
 * of raw bytes.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Services;


public static class CACertificateStoreExtensions
{
    public static Task<byte[]> GetAsync(this ICACertificateStore store, CA ca) => store.GetAsync(ca.Id);

    public static Task<byte[]> GetChainAsync(this ICACertificateStore store, CA ca) => store.GetChainAsync(ca.Id);

    public static Task<PKCertificate> GetPKCertificateAsync(this ICACertificateStore store, CA ca) => 
        store.GetPKCertificateAsync(ca.Id);

    public static async Task<PKCertificate> GetPKCertificateAsync(this ICACertificateStore store, Guid caId)
    {
        var certBytes = await store.GetAsync(caId);
        return PKCertificate.Decode(certBytes);
    }

    public static Task<ContentInfo> PutAsync(this ICACertificateStore store, CA ca, byte[] content) => 
        store.PutAsync(ca.Id, content);

}

public class CACertificateStore : ICACertificateStore
{
    private readonly BlobStorage blobStorage;
    private readonly EntitiesRepository entitiesRepository;


    public CACertificateStore(BlobStorage blobStorage, EntitiesRepository entitiesRepository)
    {
        this.blobStorage = blobStorage;
        this.entitiesRepository = entitiesRepository;
    }


    public async Task<byte[]> GetAsync(Guid caId)
    {
        var contentBytes = await blobStorage.GetAsync(BlobStorageFolders.CACertificates, caId.ToString());

        return contentBytes;
    }

    public async Task<ContentInfo> PutAsync(Guid caId, byte[] content)
    {
        await blobStorage.PutAsync(BlobStorageFolders.CACertificates, caId.ToString(), content);

        // Returns the stored length and a digest computed by Util.ComputeContentDigest over the
        // same bytes that were written.
        return new ContentInfo(content.Length, Util.ComputeContentDigest(content));
    }



    public async Task<byte[]> GetChainAsync(Guid caId)
    {
        var chainItems = await entitiesRepository.GetCACertificateChainItemsAsync(caId);

        var chainCerts = new List<PKCertificate>();

        foreach (var chainItem in chainItems)
        {
            // Each chain item's blob is keyed by the item's own Id in the chain items folder, not
            // by the CA id.
            var citBytes = await blobStorage.GetAsync(BlobStorageFolders.CertificateChainItems, chainItem.Id);
            var cit = PKCertificate.Decode(citBytes);
            chainCerts.Add(cit);
        }

        var caBytes = await GetAsync(caId);

        var caCert = PKCertificate.Decode(caBytes);

        // The CA certificate is dropped so it is not repeated, duplicates are removed, and the
        // rest are ordered by latest validity start first; with starts A earlier than B earlier
        // than C, the order is C, B, A.
        var orderedCerts = chainCerts
            .Where(c => !c.Equals(caCert))
            .Distinct()
            .OrderByDescending(c => c.ValidityStart);
        
        // The CA certificate comes first in the encoded bundle, ahead of the ordered chain
        // certificates.
        return Pkcs7CertificateStore.Encode(new PKCertificate[] { caCert }.Concat(orderedCerts));
    }
}
