namespace Melsano.PgccService
{
    /// <summary>Provides operations to create PGCC provider, using the specific options</summary>
    /// <typeparam name="TOptions">PGCC provider options</typeparam>
    public interface IPgccServiceProviderFactory<in TOptions>
    {
        /// <summary>Creates a PGCC provider with the specific name</summary>
        /// <param name="name">Name</param>
        /// <param name="options">PGCC provider options</param>
        /// <returns>PGCC provider</returns>
        IPgccServiceProvider CreateProvider(string name, TOptions options);
    }
}
