/*
 * Result of looking up a reusable pre-validation document: a found flag, a reuse token, up to
 * three images and the remaining attempts.
 */
namespace Melsano.AmpliaRegNg.Api.RestBio;

public class FindPreValidationReusableDocumentResponse
{
	public bool Found { get; set; }
	public string? ReuseState { get; set; }
	public PreValidationReusableDocumentImage? Front { get; set; }
	public PreValidationReusableDocumentImage? Back { get; set; }
	public PreValidationReusableDocumentImage? DigitalCnh { get; set; }
	public int AttemptsRemaining { get; set; }
}
