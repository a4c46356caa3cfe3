using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    public partial class AddedDocumentValidations : Migration
    {
    }
}
