using System.Collections.Generic;

namespace Melsano.PgccService
{
    /// <summary>Provides operations to create PGCC instances</summary>
    public interface IPgccServiceFactory
    {
        /// <summary>Creates PGCC instance with the default name</summary>
        /// <returns>PGCC instance</returns>
        IPgccService CreatePgccService();

        /// <summary>Creates PGCC instance with the specific name</summary>
        /// <param name="name">Name</param>
        /// <returns>PGCC instance</returns>
        IPgccService CreatePgccService(string name);

        /// <summary>Creates all PGCC instances</summary>
        /// <returns>All configured instances</returns>
        List<IPgccService> CreateAllPgccServices();
    }
}
