namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// The members start at 1, so default(Flavours) names no country.
    /// </summary>
    public enum Flavours
    {
        Brazil = 1,
        Paraguay = 2,
        CaboVerde = 3
    }
}
