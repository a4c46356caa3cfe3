/*
 * Maps a MIME content type to one of three signature formats (PAdES, XAdES, CAdES) and resolves
 * the matching signing service from the dependency injection container. The first two methods each
 * produce a SignatureTypes value: one recommends a format for a document to be signed, the other
 * infers the format of an already signed file. GetService turns such a value into an
 * ISignatureService.
 */
using System;
using System.Linq;
using Melsano.TelreTo.Api;
using Microsoft.Extensions.DependencyInjection;

using Melsano.TelreTo.Site.Classes;
using static Melsano.TelreTo.Site.Classes.Constants;

namespace Melsano.TelreTo.Site.Services.RemoteSignature
{
	public class SignatureServiceProvider
	{
		private readonly IServiceProvider serviceProvider;

		public SignatureServiceProvider(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
		}
		/// <summary>
		/// Never fails: null, empty or any type that is neither PDF nor XML, such as "image/png",
		/// falls back to Cades.
		/// </summary>
		public SignatureTypes GetRecommendedSignatureTypeForDocument(string contentType)
		{
			if (!string.IsNullOrEmpty(contentType))
			{
				if (ContentTypes.IsPdf(contentType))
					return SignatureTypes.Pades;

				if (ContentTypes.IsXml(contentType))
					return SignatureTypes.Xades;
			}

			return SignatureTypes.Cades;
		}

		/// <summary>
		/// Unlike the recommendation, there is no fallback here: a missing or unrecognised type
		/// throws an ApiException.
		/// </summary>
		public SignatureTypes GetSignatureTypeFromSignedFile(string signedFileContentType)
		{
			if (string.IsNullOrEmpty(signedFileContentType))
				throw new ApiException(ErrorCodesV2.WRONG_FILE_CONTENT_TYPE, "The file's mime type must be specified");

			if (ContentTypes.IsPdf(signedFileContentType))
				return SignatureTypes.Pades;

			if (ContentTypes.IsXml(signedFileContentType))
				return SignatureTypes.Xades;

			if (ContentTypes.IsPkcs7(signedFileContentType))
				return SignatureTypes.Cades;

			throw new ApiException(ErrorCodesV2.CANT_INFER_SIGNATURE_TYPE, "Cannot infer the signature type from the signed file's mime type: '" + signedFileContentType + "'");
		}

		public ISignatureService GetService(SignatureTypes signatureType)
		{
			switch (signatureType)
			{
				// GetRequiredService throws if the concrete service was never registered in the
				// container.
				case SignatureTypes.Pades: return serviceProvider.GetRequiredService<PadesSignatureService>();
				case SignatureTypes.Xades: return serviceProvider.GetRequiredService<XadesSignatureService>();
				case SignatureTypes.Cades: return serviceProvider.GetRequiredService<CadesSignatureService>();
				// Any enum value without a case above throws NotImplementedException.
				default: throw new NotImplementedException();
			}
		}
	}
}
