/*
 * Exception carrying the service's error code, both as the raw string and, when it matches an
 * ErrorCodes name, as the enum value.
 */
using System;
using System.Net.Http;
using Melsano.PdfService.Api;
using Melsano.RestClient;

namespace Melsano.PdfService.Client
{
	public class PdfServiceException : RestException
	{
		public ErrorCodes ErrorCode { get; private set; }

		public string ErrorCodeStr { get; private set; }

		public PdfServiceException(HttpMethod verb, Uri uri, ErrorModel errorModel)
			: base(formatExceptionMessage(verb, uri, errorModel?.CodeStr), verb, uri, null)
		{
			// A null errorModel, a null code or a name not in ErrorCodes throws inside the try and
			// falls back to the default enum value; ErrorCodeStr still keeps the raw text.
			try
			{
				ErrorCode = (ErrorCodes)Enum.Parse(typeof(ErrorCodes), errorModel.CodeStr);
			} catch
			{
				ErrorCode = default(ErrorCodes);
			}
			ErrorCodeStr = errorModel?.CodeStr;
		}

		static string formatExceptionMessage(HttpMethod verb, Uri uri, string errorCode)
		{
			return $"PDF SERVICE action {verb} {uri} error: {errorCode}";
		}
	}
}
