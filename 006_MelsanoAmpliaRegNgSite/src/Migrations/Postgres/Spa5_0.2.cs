namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    using Melsano.AmpliaRegNg.Site.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class Spa5_0 : Migration
    {
    }
}
