/*
 * Declares the partial EF Core model snapshot class for the Postgres context, which migration
 * tooling compares against the current model when it builds the next migration.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NetTopologySuite.Geometries;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    partial class PostgresDbContextModelSnapshot : ModelSnapshot
    {
		public PostgresDbContextModelSnapshot()
		{
		}
	}
}
