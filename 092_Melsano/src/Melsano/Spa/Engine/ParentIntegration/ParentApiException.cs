/*
 * Exception for errors reported by the parent API. It copies the parsed code, the raw code string
 * and the message from the error model, and builds the exception text from them.
 */
using System.Net.Http;
using Melsano.RestClient;
using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.ParentIntegration;

public class ParentApiException : RestException
{
	public string CodeStr { get; private set; }
	public CommonErrorCodes Code { get; private set; }
	public string ErrorMessage { get; private set; }

	public ParentApiException(HttpMethod verb, Uri uri, ErrorModel<CommonErrorCodes> errorModel) :
		base(formatMessage(errorModel), verb, uri)
	{
		CodeStr = errorModel.CodeStr;
		Code = errorModel.Code;
		ErrorMessage = errorModel.Message;
	}

	/// <summary>
	/// Puts a fixed API label before the raw code string and the message, so logged text shows the
	/// code even where Code is never read.
	/// </summary>
	private static string formatMessage(ErrorModel<CommonErrorCodes> errorModel)
	{
		return $"Cadastro Northwind API error {errorModel.CodeStr}: {errorModel.Message}";
	}
}
