using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260929151055_AddFortFaceDocumentCapture")]
    public partial class AddFortFaceDocumentCapture : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
