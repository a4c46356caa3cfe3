/*
 * Request body for the face-plus-QR-code check: a CPF plus optional QR-code validation data.
 */
using Melsano.SerproClient.Api.Validation;

namespace Melsano.SerproClient.Api.PfFacialQRCodeV4;

public class PFFacialQRCodeV4Input
{
    public string? Cpf { get; set; }

    public PFFacialQRCodeValidation? Validacao { get; set; }
}
