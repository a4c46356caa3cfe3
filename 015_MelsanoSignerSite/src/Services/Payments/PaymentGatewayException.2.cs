/*
 * Wraps a failed payment gateway call in an exception that records which gateway type failed and
 * its error template. The message is built from both, with the template's text placed after a CRLF
 * line break.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services.Payments;

/// <summary>
/// Exception thrown when a payment gateway reports errors
/// </summary>
public class PaymentGatewayException : Exception
{
	/// <summary>
	/// Get the type of payment gateway raising the exception
	/// </summary>
	public PaymentGatewayTypes PaymentGateway { get; }

	/// <summary>
	/// Template describing the gateway errors
	/// </summary>
	public IGatewayErrorTemplate GatewayErrorTemplate { get; }

	/// <summary>
	/// Initializes a <see cref="PaymentGatewayException"/> instance
	/// </summary>
	public PaymentGatewayException(PaymentGatewayTypes paymentGateway,IGatewayErrorTemplate gatewayErrorTemplate, Exception inner) :
		base(
			$"Gateway errors detected for type {paymentGateway}:\r\n{gatewayErrorTemplate}", inner)
	{
		// Both values are kept as properties so a handler can inspect them without parsing the
		// formatted message.
		PaymentGateway = paymentGateway;
		GatewayErrorTemplate = gatewayErrorTemplate;
	}
}
