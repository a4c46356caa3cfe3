/*
 * Entity Framework Core migration that adds a nullable bit column named IdentifierNotInformed to
 * the SignRuleUsers, FlowActions and ApproverRuleUsers tables, and removes those three columns
 * again when rolled back. Up and Down mirror each other table for table.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    public partial class IdentifierNotInformed : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable and has no default, so rows already in each table get NULL
            // rather than a value.
            migrationBuilder.AddColumn<bool>(
                name: "IdentifierNotInformed",
                table: "SignRuleUsers",
                type: "bit",
                nullable: true
            );


            migrationBuilder.AddColumn<bool>(
                name: "IdentifierNotInformed",
                table: "FlowActions",
                type: "bit",
                nullable: true
            );


            migrationBuilder.AddColumn<bool>(
                name: "IdentifierNotInformed",
                table: "ApproverRuleUsers",
                type: "bit",
                nullable: true
            );
        }

        /// <summary>
        /// Dropping the columns discards whatever values were stored in them after Up ran.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(name: "IdentifierNotInformed", table: "SignRuleUsers");
            migrationBuilder.DropColumn(name: "IdentifierNotInformed", table: "FlowActions");
            migrationBuilder.DropColumn(name: "IdentifierNotInformed", table: "ApproverRuleUsers");
        }
    }
}
