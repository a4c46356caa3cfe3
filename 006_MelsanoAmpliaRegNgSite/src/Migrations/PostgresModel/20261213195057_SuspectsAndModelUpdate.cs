/*
 * Up creates a Suspects table, whose rows hold short optional code columns, a face biometrics blob
 * id with its MIME type and an IsTop flag, and then an OrderSuspects join table that links those
 * suspects to existing Orders rows in a many-to-many relation. Suspects must be created before
 * OrderSuspects, because the join table's foreign key points at it. Down undoes this in reverse,
 * dropping the join table before the table it references.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.PostgresModel
{
    /// <inheritdoc />
    public partial class SuspectsAndModelUpdate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Id is a uuid with no database default, so every insert has to supply it. The
            // face biometrics columns are the only non-nullable data columns, so a suspect cannot
            // be saved without a blob id and a MIME type.
            migrationBuilder.CreateTable(
                name: "Suspects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreationDateUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    IsTop = table.Column<bool>(type: "boolean", nullable: false),
                    SkinColorCode = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: true),
                    GenderCode = table.Column<string>(type: "character varying(1)", maxLength: 1, nullable: true),
                    ApparentAgeRangeCode = table.Column<string>(type: "character varying(5)", maxLength: 5, nullable: true),
                    HairTypeCode = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: true),
                    EyeColorCode = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: true),
                    HairColorCode = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: true),
                    DisabilityTypeCode = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: true),
                    BodySignalCode = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: true),
                    FaceBiometricsBlobId = table.Column<Guid>(type: "uuid", nullable: false),
                    FaceBiometricsMimeType = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Suspects", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "OrderSuspects",
                columns: table => new
                {
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    SuspectId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets a given order and suspect be linked only once, and
                    // its leading OrderId column also serves lookups by order.
                    table.PrimaryKey("PK_OrderSuspects", x => new { x.OrderId, x.SuspectId });
                    // Cascade means deleting an order deletes its link rows, while the suspects it
                    // pointed to stay.
                    table.ForeignKey(
                        name: "FK_OrderSuspects_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a suspect likewise removes only its link rows, and the orders
                    // remain.
                    table.ForeignKey(
                        name: "FK_OrderSuspects_Suspects_SuspectId",
                        column: x => x.SuspectId,
                        principalTable: "Suspects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The composite key cannot serve lookups that start from SuspectId, so this index
            // covers them and the cascade deletes that run from Suspects.
            migrationBuilder.CreateIndex(
                name: "IX_OrderSuspects_SuspectId",
                table: "OrderSuspects",
                column: "SuspectId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // OrderSuspects has to go first, because its foreign key still references Suspects.
            migrationBuilder.DropTable(
                name: "OrderSuspects");

            migrationBuilder.DropTable(
                name: "Suspects");
        }
    }
}
