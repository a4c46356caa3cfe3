#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer {
    using Microsoft.EntityFrameworkCore.Migrations;
    using Melsano.AmpliaRegNg.Site.Entities;
    using Microsoft.EntityFrameworkCore;

    public partial class AddedAllowCertificationAuthorityConfirmation : Migration {
    }
}
