using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.DataMigrations
{
    /// <summary>
    /// This is interface is an abstraction of a data migration.
    /// </summary>
    public interface IDataMigration
    {
        /// <summary>
        /// Runs the data migration.
        /// </summary>
        Task RunAsync();
    }
}
