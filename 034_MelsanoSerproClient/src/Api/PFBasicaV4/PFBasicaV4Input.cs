/*
 * Request body for the basic person check: a CPF plus optional validation data.
 */
using Melsano.SerproClient.Api.Validation;

namespace Melsano.SerproClient.Api.PFBasicaV4;

public class PFBasicaV4Input
{
    public string? Cpf { get; set; }

    public PFBasicaValidation? Validacao { get; set; }
}
