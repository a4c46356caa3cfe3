using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Status of a document version receipt.
/// </summary>
public enum FlowReceiptStatus
{
	/// <summary>
	/// NOTA BRASIL: Nota Fiscal de Serviço foi emitida.
	/// </summary>
    [Code("ISSUED")]
    Issued,
	/// <summary>
	/// NOTA BRASIL: Falha na emissão da Nota Fiscal de Serviço.
	/// </summary>
    [Code("ISSUE_FAIL")]
    IssueFailed,
	/// <summary>
	/// NOTA BRASIL: Nota Fiscal de Serviço foi cancelada.
	/// </summary>
    [Code("CANCELLED")]
    Cancelled,
    /// <summary>
	/// NOTA BRASIL: Falha no cancelamento da Nota Fiscal de Serviço.
	/// </summary>
    [Code("CANCEL_FAIL")]
    CancelFailed,
	/// <summary>
	/// NOTA BRASIL: Nota Fiscal de Serviço está em processamento.
	/// </summary>
    [Code("PROCESSING")]
    Processing,
    // Members the site uses that this version lacked (appended).
    [Melsano.DataAnnotations.Code("AAF")]
    AwaitingAuthorizationFromSefin,
    Failed,
    Unknown
}
