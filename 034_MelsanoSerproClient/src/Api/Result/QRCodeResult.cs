/*
 * Holds the QR code comparison result field by field. Most compared fields come as a group: a
 * bool? match flag, a float? similarity score for text fields, and the value decoded from the
 * code. Some fields, such as PermissaoDecodificada, AccDecodificada, the issue place and
 * NumeroRenachDecodificado, carry only the decoded text with no flag.
 */
namespace Melsano.SerproClient.Api.Result;

public class QRCodeResult
{
    /// <summary>
    /// Return code of the QR check; null when the reply leaves it out.
    /// </summary>
    public ViolationCode? CodigoRetorno { get; set; }

    /// <summary>
    /// A null flag means the field was not reported, which is distinct from false for a mismatch.
    /// </summary>
    public bool? Nome { get; set; }

    public float? NomeSimilaridade { get; set; }

    public string? NomeDecodificado { get; set; }

    public string? NomeCivilDecodificado { get; set; }

    public bool? DocumentoOrigem { get; set; }

    public float? DocumentoOrigemSimilaridade { get; set; }

    public string? DocumentoOrigemDecodificado { get; set; }

    /// <summary>
    /// Date fields have a match flag and decoded text but no similarity score.
    /// </summary>
    public bool? DataNascimento { get; set; }

    public string? DataNascimentoDecodificada { get; set; }

    public bool? FiliacaoMae { get; set; }

    public float? FiliacaoMaeSimilaridade { get; set; }

    public string? FiliacaoMaeDecodificada { get; set; }

    public bool? FiliacaoPai { get; set; }

    public float? FiliacaoPaiSimilaridade { get; set; }

    public string? FiliacaoPaiDecodificada { get; set; }

    public string? PermissaoDecodificada { get; set; }

    public string? AccDecodificada { get; set; }

    public bool? Categoria { get; set; }

    public float? CategoriaSimilaridade { get; set; }

    public string? CategoriaDecodificada { get; set; }

    public bool? NumeroRegistro { get; set; }

    public string? NumeroRegistroDecodificado { get; set; }

    public bool? DataValidade { get; set; }

    public string? DataValidadeDecodificada { get; set; }

    public bool? DataPrimeiraHabilitacao { get; set; }

    public string? DataPrimeiraHabilitacaoDecodificada { get; set; }

    public bool? Observacoes { get; set; }

    public float? ObservacoesSimilaridade { get; set; }

    public string? ObservacoesDecodificada { get; set; }

    public string? LocalEmissaoDecodificado { get; set; }

    public string? UfEmissaoDecodificada { get; set; }

    public bool? DataUltimaEmissao { get; set; }

    public string? DataUltimaEmissaoDecodificada { get; set; }

    public string? NumeroValidacaoDecodificado { get; set; }

    public string? NumeroRenachDecodificado { get; set; }
}
