using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations;

/// <inheritdoc />
public partial class CloudSignatureSessions : Migration
{
}
