/*
 * Adapts an ICAService to the synchronous ISignatureCsp interface by blocking on its async signing
 * calls, always with one fixed digest algorithm; verification is not supported and throws.
 */
using Melsano.Pki;
using System.IO;
using System.Threading.Tasks;
using System;

namespace Melsano.Amplia.Site.Services;

public class CASignatureCsp : ISignatureCsp
{
    private readonly ICAService caService;
    private readonly DigestAlgorithm digestAlg;


    public CASignatureCsp(ICAService caService, DigestAlgorithm digestAlg)
    {
        this.caService = caService;
        this.digestAlg = digestAlg;
    }

    public bool CanSign => true;


    public byte[] SignData(byte[] buffer)
    {
        return Task.Run(() => caService.SignDataAsync(buffer, digestAlg)).GetAwaiter().GetResult();
    }

    public byte[] SignData(Stream inputStream)
    {
        // The whole stream is buffered into memory before signing, since signing takes a complete
        // byte array.
        using (var ms = new MemoryStream())
        {
            inputStream.CopyTo(ms);
            return this.SignData(ms.ToArray());
        }
    }

    public byte[] SignData(byte[] buffer, int offset, int count)
    {
        // Copies only the count bytes starting at offset; for example, offset 10 and count 20 sign
        // bytes 10 through 29 of the buffer.
        byte[] data = new byte[count];
        Array.Copy(buffer, offset, data, 0, count);
        return this.SignData(data);
    }

    public byte[] SignHash(byte[] hash)
    {
        return Task.Run(() => caService.SignHashAsync(hash, digestAlg)).GetAwaiter().GetResult(); 
    }

    public bool VerifyData(byte[] dataSigned, byte[] signature)
    {
        throw new NotSupportedException();
    }

    public bool VerifyHash(byte[] hashSigned, byte[] signature)
    {
        throw new NotSupportedException();
    }
}
