/*
 * Gets a timestamp over a raw TCP connection. GetTimestamp encodes a timestamp request for the
 * digest with Rfc3161Encoding and signs that request as a CAdES-BES signature, using a certificate
 * borrowed from the pool. It frames the signature with a length prefix and sends it to port 318 of
 * the endpoint. The reply uses the same framing, is read in full by readResponse and read, and is
 * decoded back into a CadesTimestamp.
 */
namespace Melsano.TelreTo.Site.Classes
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using Melsano.Pki;
    using Melsano.Pki.Asn1;
    using Melsano.Pki.Cades;
    using System.Numerics;

    public class SerproSocketTimestampRequester : Melsano.Pki.ITimestampRequester
    {
        private readonly string endpoint;
        private readonly byte[] certificateThumbprint;
        private readonly string tsaPolicyId;

        public SerproSocketTimestampRequester(string endpoint, byte[] certificateThumbprint, string tsaPolicyId)
        {
            this.endpoint = endpoint;
            this.certificateThumbprint = certificateThumbprint;
            this.tsaPolicyId = tsaPolicyId;
        }

        /// <summary>
        /// A fixed nonce, DER-encoded once and shared by every request.
        /// </summary>
        static readonly byte[] nonce = Asn1Util.DerEncodeInteger(new BigInteger(100));

        public CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest)
        {
            byte[] tsRequestContent = null;

            byte[] signDigest = Rfc3161Encoding.EncodeRequest(digest, nonce, tsaPolicyId);

            CadesPolicySpec policy = getPolicy();

            // The certificate is borrowed from the pool and handed back in finally, even when
            // signing throws, before any network work starts.
            PKCertificateWithKey cert = PKCertificateWithKeyPool.GetCertificate(certificateThumbprint);
            try
            {
                CadesSigner signer = new CadesSigner();
                signer.SetSigningCertificate(cert);
                signer.SetDataToSign(signDigest);
                signer.SetPolicy(policy);
                // To prevent a callback to our own site (PDS would not be able to connect):
                // By setting the options to an offline state, validations will rely on the certificate's AIA/OCSP
                signer.SetCertificateValidationConfigurator(offlineConfigurator);
                signer.ComputeSignature();
                byte[] signature = signer.GetSignature();

                tsRequestContent = encodeMessage(signature);
            }
            finally
            {
                PKCertificateWithKeyPool.ReturnCertificate(cert);
            }

            using (var socket = new Socket(SocketType.Stream, ProtocolType.Tcp))
            {
                // The socket is disposed by the using block whether decoding succeeds or throws.
                socket.Connect(this.endpoint, 318);
                socket.Send(tsRequestContent, SocketFlags.None);
                byte[] tsResponseContent = readResponse(socket);
                return Rfc3161Encoding.DecodeResponse(tsResponseContent);
            }
        }

        private static byte[] encodeMessage(byte[] content)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Frame: a 4-byte big-endian length covering one zero byte plus the content, then
                // that byte, then the content. For example, a 1000-byte signature gets length
                // 1001, written 00 00 03 E9. Reversing the BitConverter bytes gives big-endian
                // order on a little-endian machine.
                byte[] contentLength = BitConverter.GetBytes(content.Length + 1);
                Array.Reverse(contentLength);
                stream.Write(contentLength, 0, contentLength.Length);
                stream.WriteByte(0);
                stream.Write(content, 0, content.Length);
                return stream.ToArray();
            }
        }

        private static byte[] readResponse(Socket socket)
        {
            // Reads the same frame: a 4-byte big-endian length, minus one for the single byte that
            // follows and is skipped, so a header of 00 00 03 E9 leaves 1000 content bytes.
            byte[] contentLengthBytes = read(socket, 4);
            Array.Reverse(contentLengthBytes);
            int contentLength = BitConverter.ToInt32(contentLengthBytes, 0);
            contentLength--;
            read(socket, 1);

            return read(socket, contentLength);
        }

        private static byte[] read(Socket socket, int readSize)
        {
            byte[] resultBytes = new byte[readSize];

            int totalSizeRead = 0;

            const int MAX_RETRY = 100;
            int retries = 0;
            // Receive may return fewer bytes than asked, so reading loops until the buffer is
            // full.
            while (totalSizeRead < readSize)
            {
                int bufferRemaining = resultBytes.Length - totalSizeRead;
                int sizeRead = socket.Receive(resultBytes, totalSizeRead, bufferRemaining, SocketFlags.None);
                // Zero-byte reads are counted over the whole call and never reset, and the 101st
                // one throws.
                if (sizeRead == 0 && (++retries) > MAX_RETRY)
                {
                    throw new Exception("Socket is not receiving content");
                }
                totalSizeRead += sizeRead;
            }

            return resultBytes;
        }

        private static CadesPolicySpec getPolicy()
        {
            // CAdES-BES with the whole chain embedded but no CRLs, signing-time or
            // signing-certificate attribute.
            CadesPolicySpec result = CadesPolicySpec.GetCadesBes(null);
            result.AttributeGeneration.IncludeCertificatesInSignedData = InclusionLevel.WholeChain;
            result.AttributeGeneration.IncludeCrlsInSignedData = false;
            result.AttributeGeneration.IncludeSigningTime = false;
            result.AttributeGeneration.IncludeSigningCertificateAttribute = false;
            return result;
        }

        //
        // To prevent a PDS callback to our own site (which PDS would not be able to connect)
        // The options are set to an offline state and the validations will rely on certificate AIA/OCSP
        //
        private static void offlineConfigurator(CertificateValidationOptions options)
        {
            options.QuickValidation = true;
            options.ValidateIssuer = false;
            options.ValidateIssuerSignature = false;
            options.ValidateRevocationStatus = false;
            options.ValidateRootTrust = false;
        }
    }
}
