/*
 * Order validation steps valued 0 to 7 in declared order, with HolderInformation first.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrderValidationSteps
    {
        HolderInformation,
        HolderDocuments,
        Agreement,
        HolderBiometrics,
        Dossier,
        VideoConference,
        Validations,
        Saf
    }
}
