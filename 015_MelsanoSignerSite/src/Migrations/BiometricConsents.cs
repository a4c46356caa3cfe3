using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(Melsano.Signer.Site.Entities.AppDbContext))]
    [Migration("20261123130955_BiometricConsents")]
    public partial class BiometricConsents : Migration
    {
    }
}
