using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;

/// <inheritdoc />
[DbContext(typeof(SqlServerDbContext))]
[Migration("20250820221940_AddedDocumentValidationsAndRemovedJitsiSessionId")]
public partial class AddedDocumentValidationsAndRemovedJitsiSessionId : Migration {
}
