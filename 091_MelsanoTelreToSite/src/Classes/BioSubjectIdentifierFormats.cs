/*
 * Formats a biometric subject identifier may take, each tagged with a Code string that spells its
 * name in capitals; no member is zero.
 */
using Melsano.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.TelreTo.Site.Classes
{
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "<Pending>")]
    public enum BioSubjectIdentifierFormats
    {
        [Code("CPF")] Cpf = 1,
        [Code("CNPJ")] Cnpj = 2,
        [Code("EMAIL")] Email = 3
    }
}
