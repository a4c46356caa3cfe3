using Melsano.Psc.Api.Configuration;

namespace Melsano.Psc.Site.Services.Flavours;

/// <summary>
/// Digital signature variant. It overrides only the field models, so the base ConfigurableFields
/// picks them up.
/// </summary>
public class DigitalSignFlavourService : StandardFlavourService
{
    /// <summary>
    /// Campo 1: senha free text alfanumérico, ocultado por padrão (botão para exibir)
    /// </summary>
    protected override IssueSecretFieldModel IssueSecret1 => new()
    {
        Name = new Translation
        {
            Pt = "Senha de gerenciamento",
            En = "Management password",
            Es = "Contraseña de gestión"
        },
        Format = new FieldFormat() {Pattern = @"^.+$"}, // qualquer coisa é aceita (mínimo de 1 caractere),
        PreferNumericKeyboard = false,
        ShouldBeHidden = true,
        IsRequired = true
    };

    /// <summary>
    /// Campo 2: senha free text alfanumérico, visível por padrão, com preferência por teclado numérico
    /// </summary>
    protected override IssueSecretFieldModel IssueSecret2 => new()
    {
        Name = new Translation
        {
            Pt = "Senha de emissão",
            En = "Issue password",
            Es = "Contraseña de emisión"
        },
        Format = new FieldFormat() {Pattern = @"^.+$"}, // qualquer coisa é aceita (mínimo de 1 caractere),
        ShouldBeHidden = false,
        IsRequired = true,
        PreferNumericKeyboard = true
    };

    /// <summary>
    /// Número do pedido: exatamente 9 dígitos, numérico: máscara 00000-0000
    /// </summary>
    protected override OrderNumberFieldModel OrderNumber => new()
    {
        Name = base.OrderNumber.Name,
        ShortName = base.OrderNumber.ShortName,
        Format = new FieldFormat { Pattern = @"^\d{9}$", Mask = "00000-0000" }
    };
}
