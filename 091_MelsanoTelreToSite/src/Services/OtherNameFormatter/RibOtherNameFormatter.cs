/*
 * Renders one certificate other-name value as HTML paragraphs. The DER bytes are decoded into the
 * nested ASN.1 sequence classes, and one labelled paragraph is appended per field. CNS, phone and
 * CEP are formatted through Util helpers, and every value is HTML-encoded. Optional fields are
 * skipped when null or empty. Site and email become links only when isLinkable accepts them;
 * otherwise they are shown as plain text.
 */
using System;
using System.Text;
using System.Web;
using Melsano.Pki.Asn1;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Services.OtherNameFormatter;

/// <summary>
/// Class used for <see cref="OtherNameFormatterProvider"/>.
/// </summary>
public class RibOtherNameFormatter : IOtherNameFormatter
{
    /// <summary>
    /// Equals DalvanexCartorioInfoAsn1.Oid; OtherNameFormatterProvider matches on this value to
    /// choose this formatter.
    /// </summary>
    public string TypeId => "1.3.6.1.4.1.43373.1.1";

    public string? GetDisplayHtml(Pki.OtherName otherName)
    {
        var builder = new StringBuilder();
        // Decoding follows the element indexes declared on DalvanexCartorioInfoAsn1, so reordering
        // those attributes changes how existing certificates are read.
        var asn1Data = Asn1Util.DecodeAs<DalvanexCartorioInfoAsn1>(otherName.ValueEncoded);
        
        // Cns, Nome, Oficial and Endereco are used without null checks, unlike the optional fields
        // below.
        builder.Append($"<p><label>CNS:</label> {HttpUtility.HtmlEncode(Util.FormatCns(asn1Data.Cns))}</p>");
        builder.Append($"<p><label>Nome:</label> {HttpUtility.HtmlEncode(asn1Data.Nome)}</p>");
        builder.Append($"<p><label>Oficial:</label> {HttpUtility.HtmlEncode(asn1Data.Oficial)}</p>");
        // The whole address string is encoded once after assembly, so its parts are not encoded
        // individually.
        builder.Append($"<p><label>Endereço:</label> {HttpUtility.HtmlEncode(getFormattedAddress(asn1Data.Endereco))}</p>");
        if (!string.IsNullOrEmpty(asn1Data.Numero))
        {
            builder.Append($"<p><label>Número:</label> {HttpUtility.HtmlEncode(asn1Data.Numero)}</p>");
        }
        if (!string.IsNullOrEmpty(asn1Data.Telefone))
        {
            builder.Append($"<p><label>Telefone:</label> {HttpUtility.HtmlEncode(Util.FormatPhoneNumber(asn1Data.Telefone))}</p>");
        }
        if (!string.IsNullOrEmpty(asn1Data.Site))
        {
            var encodedSite = HttpUtility.HtmlEncode(asn1Data.Site);
            // The link decision uses the raw text, but the encoded text is what goes into both the
            // href and the link text.
            if (isLinkable(asn1Data.Site))
            {
                builder.Append($"<p><label>Site:</label> <a href=\"{encodedSite}\">{encodedSite}</a></p>");
            }
            else
            {
                builder.Append($"<p><label>Site:</label> {encodedSite}</p>");
            }
        }
        if (!string.IsNullOrEmpty(asn1Data.Email))
        {
            var encodedEmail = HttpUtility.HtmlEncode(asn1Data.Email);
            var emailHref = asn1Data.Email.Contains(':') ? encodedEmail : "mailto:" + encodedEmail;
            if (isLinkable(asn1Data.Email))
            {
                builder.Append($"<p><label>Email:</label> <a href=\"{emailHref}\">{encodedEmail}</a></p>");
            }
            else
            {
                builder.Append($"<p><label>Email:</label> {encodedEmail}</p>");
            }
        }
        return builder.ToString();
    }

    private static bool isLinkable(string value)
    {
        if (!value.Contains(':'))
        {
            return true;
        }
        return Uri.TryCreate(value, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto)
            && value.StartsWith(uri.Scheme + ":", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Street always comes first, and municipality and state are always appended; other parts are
    /// added only when non-empty. Example: Logradouro "Rua A", Numero "10", Municipio "Cidade",
    /// Estado "SP" and the rest empty gives "Rua A 10 - Cidade - SP ". Adding Complemento "Sala 2"
    /// gives "Rua A 10 , Sala 2 - Cidade - SP ".
    /// </summary>
    private static string getFormattedAddress(DalvanexEnderecoAsn1 endereco)
    {
        var builder = new StringBuilder();
        
        builder.Append($"{endereco.Logradouro}");
        if (!string.IsNullOrEmpty(endereco.Numero))
        {
            builder.Append($" {endereco.Numero} ");
        }
        if (!string.IsNullOrEmpty(endereco.Complemento))
        {
            builder.Append($", {endereco.Complemento} ");
        }
        if (!string.IsNullOrEmpty(endereco.Distrito))
        {
            builder.Append($"- {endereco.Distrito} ");   
        }
        if (!string.IsNullOrEmpty(endereco.Comarca))
        {
            builder.Append($"- {endereco.Comarca} ");   
        }
        builder.Append($"- {endereco.Municipio} - {endereco.Estado} ");   
        if (!string.IsNullOrEmpty(endereco.Cep))
        {
            builder.Append($"- CEP {Util.FormatCep(endereco.Cep)}");    
        }

        return builder.ToString();
    }

    /// <summary>
    /// Element 4 is the nested address sequence and is declared without a primitive type. Numero,
    /// Telefone, Site and Email are nullable and are checked before display.
    /// </summary>
    [Asn1Sequence]
    private class DalvanexCartorioInfoAsn1
    {
        public const string Oid = "1.3.6.1.4.1.43373.1.1";
        
        [Asn1SequenceElement(index: 0, type: Asn1PrimitiveTypes.IA5String)]
        public string Cns { get; set; } = null!;
        
        [Asn1SequenceElement(index: 1, type: Asn1PrimitiveTypes.IA5String)]
        public string? Numero { get; set; }
        
        [Asn1SequenceElement(index: 2, type: Asn1PrimitiveTypes.UTF8String)]
        public string Nome { get; set; } = null!;
        
        [Asn1SequenceElement(index: 3, type: Asn1PrimitiveTypes.UTF8String)]
        public string Oficial { get; set; } = null!;
        
        [Asn1SequenceElement(index: 4)]
        public DalvanexEnderecoAsn1 Endereco { get; set; } = null!;
        
        [Asn1SequenceElement(index: 5, type: Asn1PrimitiveTypes.IA5String)]
        public string? Telefone { get; set; }
        
        [Asn1SequenceElement(index: 6, type: Asn1PrimitiveTypes.IA5String)]
        public string? Site { get; set; }
        
        [Asn1SequenceElement(index: 7, type: Asn1PrimitiveTypes.IA5String)]
        public string? Email { get; set; }
    }

    [Asn1Sequence]
    private class DalvanexEnderecoAsn1
    {
        [Asn1SequenceElement(index: 0, type: Asn1PrimitiveTypes.UTF8String)]
        public string Logradouro { get; set; } = null!;
        
        [Asn1SequenceElement(index: 1, type: Asn1PrimitiveTypes.UTF8String)]
        public string? Numero { get; set; }
        
        [Asn1SequenceElement(index: 2, type: Asn1PrimitiveTypes.UTF8String)]
        public string? Complemento { get; set; }
        
        [Asn1SequenceElement(index: 3, type: Asn1PrimitiveTypes.UTF8String)]
        public string? Distrito { get; set; }
        
        [Asn1SequenceElement(index: 4, type: Asn1PrimitiveTypes.UTF8String)]
        public string? Comarca { get; set; }
        
        [Asn1SequenceElement(index: 5, type: Asn1PrimitiveTypes.UTF8String)]
        public string Municipio { get; set; } = null!;
        
        [Asn1SequenceElement(index: 6, type: Asn1PrimitiveTypes.IA5String)]
        public string? Estado { get; set; }

        [Asn1SequenceElement(index: 7, type: Asn1PrimitiveTypes.IA5String)]
        public string? Cep { get; set; }
    }
}
