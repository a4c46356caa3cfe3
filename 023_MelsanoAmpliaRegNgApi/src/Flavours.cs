namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// The members start at 1, so default(Flavours) names no country.
    /// </summary>
    public enum Flavours
    {
        Brazil = 1,
        Paraguay = 2,
        CaboVerde = 3,
        // Members the site (006) uses.
        ALR_BRAZIL = 4,
        ALR_CAPE_VERT = 5,
        ALR_PARAGUAY = 6,
        Gov = 7,
    }
}
