#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    public partial class EventUserAgent : Migration
    {
    }
}
