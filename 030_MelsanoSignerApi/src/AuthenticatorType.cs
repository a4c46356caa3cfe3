namespace Melsano.Signer.Api;

/// <summary>
/// The council or profession of an authentication profile (the site prints its acronym in the signature).
/// </summary>
public enum AuthenticatorType
{
    Abs,
    AssistenteAssessor,
    CRC,
    CfaCra,
    CfbioCrbio,
    Cfjb,
    CfoCro,
    Cht,
    ConfeConre,
    Confef,
    Confere,
    Corecon,
    Coren,
    Crbm,
    CrddDirector,
    CrddProfessor,
    CreaGeologist,
    CreaMineEng,
    CreaMineNeg,
    Creci,
    Crefito,
    Crf,
    Crfa,
    Crm,
    Crmv,
    Crn,
    Crp,
    Crq,
    DrtJustica,
    DrtMTE,
    Fns,
    Oab,
    Sbm,
    SecretarioGeral,
    Susep
}
