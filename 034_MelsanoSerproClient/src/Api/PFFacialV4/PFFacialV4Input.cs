/*
 * Request body for the face check: a CPF plus optional face validation data.
 */
using Melsano.SerproClient.Api.Validation;

namespace Melsano.SerproClient.Api.PFFacialV4;

public class PFFacialV4Input
{
    public string? Cpf { get; set; }

    public PFFacialValidation? Validacao { get; set; }
}
