#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.PostgresDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20251230160652_AddOrderCertificatePrivateKeyId")]
    public partial class AddOrderCertificatePrivateKeyId : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Construtor
        /// </summary>
        public AddOrderCertificatePrivateKeyId()
        {

        }
    }
}
