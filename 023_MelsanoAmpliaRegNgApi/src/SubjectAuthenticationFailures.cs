/*
 * Subject authentication failures valued 1 to 3, with OrderLocked last.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SubjectAuthenticationFailures
    {
        WrongNumberOrSecrets = 1,
        WrongSecret,
        OrderLocked
    }
}
