/*
 * Applies one schema step to the PostgreSQL database. It renames the TemplateFieldValue and
 * BillingPlan tables to plural names, adds option and flag columns to Subscriptions,
 * SignRuleUsers, NotificationProviderEntries, NotificationAttempts and Documents, and creates
 * AuthenticationProfiles, which is linked to Agents. Up first drops every constraint that would
 * keep an old name or block the renames, then renames the tables and indexes, adds the columns,
 * and recreates the keys under the new names. Down runs the same steps in mirrored order and
 * restores the old names and delete rules. Any data written to the new columns or table is lost on
 * rollback.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class SiteModelUpdate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // These three foreign keys point at PK_BillingPlan, so they must be dropped before
            // that key can be. All five foreign keys are recreated at the end of Up under names
            // built from the plural table names.
            migrationBuilder.DropForeignKey(
                name: "FK_GatewayInvoices_BillingPlan_BillingPlanId",
                table: "GatewayInvoices");

            migrationBuilder.DropForeignKey(
                name: "FK_Subscriptions_BillingPlan_BillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropForeignKey(
                name: "FK_Subscriptions_BillingPlan_PendingBillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropForeignKey(
                name: "FK_TemplateFieldValue_Documents_DocumentId",
                table: "TemplateFieldValue");

            migrationBuilder.DropForeignKey(
                name: "FK_TemplateFieldValue_TemplateField_TemplateFieldId",
                table: "TemplateFieldValue");

            // PostgreSQL keeps a constraint's name when its table is renamed. The primary keys are
            // therefore dropped here and added again after the renames as PK_TemplateFieldValues
            // and PK_BillingPlans, so they do not keep the singular names.
            migrationBuilder.DropPrimaryKey(
                name: "PK_TemplateFieldValue",
                table: "TemplateFieldValue");

            migrationBuilder.DropPrimaryKey(
                name: "PK_BillingPlan",
                table: "BillingPlan");

            // A rename leaves the rows and columns in place. Nothing is copied, so the Id values
            // that the recreated keys rely on stay unchanged.
            migrationBuilder.RenameTable(
                name: "TemplateFieldValue",
                newName: "TemplateFieldValues");

            migrationBuilder.RenameTable(
                name: "BillingPlan",
                newName: "BillingPlans");

            // These index renames run after the table rename, so they must name the table by its
            // new plural name. Each index keeps its columns; only its name changes, to match the
            // new table.
            migrationBuilder.RenameIndex(
                name: "IX_TemplateFieldValue_TemplateFieldId",
                table: "TemplateFieldValues",
                newName: "IX_TemplateFieldValues_TemplateFieldId");

            migrationBuilder.RenameIndex(
                name: "IX_TemplateFieldValue_DocumentId",
                table: "TemplateFieldValues",
                newName: "IX_TemplateFieldValues_DocumentId");

            // Every nullable column added in this method leaves existing rows NULL. This one holds
            // at most 4 characters, so a longer code is rejected by the database.
            migrationBuilder.AddColumn<string>(
                name: "AutomaticSignaturePositioningCode",
                table: "Subscriptions",
                type: "character varying(4)",
                maxLength: 4,
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "CustomAuthenticationEnabled",
                table: "Subscriptions",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "DatavalidEnabled",
                table: "Subscriptions",
                type: "boolean",
                nullable: true);

            // HasActiveWebhooks is non-nullable, so the default false is written into every
            // existing subscription. The default stays on the column for later inserts that leave
            // the column out.
            migrationBuilder.AddColumn<bool>(
                name: "HasActiveWebhooks",
                table: "Subscriptions",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "SignerPositioningEnabled",
                table: "Subscriptions",
                type: "boolean",
                nullable: true);

            // IdentifierNotInformed is non-nullable, so every existing SignRuleUsers row starts
            // with false. OperatorEmail is nullable, holds up to 200 characters and is NULL for
            // those rows.
            migrationBuilder.AddColumn<bool>(
                name: "IdentifierNotInformed",
                table: "SignRuleUsers",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "OperatorEmail",
                table: "SignRuleUsers",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            // IsCreatedFromUi and IsDeleted start as false for every existing provider entry.
            // ProviderType and UpdatedDateUtc are NULL until something writes them.
            migrationBuilder.AddColumn<bool>(
                name: "IsCreatedFromUi",
                table: "NotificationProviderEntries",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IsDeleted",
                table: "NotificationProviderEntries",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "ProviderType",
                table: "NotificationProviderEntries",
                type: "character varying(50)",
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "UpdatedDateUtc",
                table: "NotificationProviderEntries",
                type: "timestamp with time zone",
                nullable: true);

            // FailureKindCode is limited to 3 characters and is NULL for attempts recorded before
            // this step.
            migrationBuilder.AddColumn<string>(
                name: "FailureKindCode",
                table: "NotificationAttempts",
                type: "character varying(3)",
                maxLength: 3,
                nullable: true);

            // The three non-nullable flags added to Documents (AllowOperators,
            // HasDetectedPreExistingSignatures and IsPaused) start as false on existing documents.
            // AutomaticSignaturePositioningCode and SignerPositioningEnabled have the same names,
            // types and widths as the Subscriptions columns added above.
            migrationBuilder.AddColumn<bool>(
                name: "AllowOperators",
                table: "Documents",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "AutomaticSignaturePositioningCode",
                table: "Documents",
                type: "character varying(4)",
                maxLength: 4,
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "HasDetectedPreExistingSignatures",
                table: "Documents",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // IsPaused is dropped again by the DocumentPausedByStatus migration, so it exists only
            // between these two steps.
            migrationBuilder.AddColumn<bool>(
                name: "IsPaused",
                table: "Documents",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "SignerPositioningEnabled",
                table: "Documents",
                type: "boolean",
                nullable: true);

            // The keys are rebuilt on the same Id column, which already satisfied a primary key,
            // so its values are unique and non-null and the ADD cannot fail on existing rows.
            migrationBuilder.AddPrimaryKey(
                name: "PK_TemplateFieldValues",
                table: "TemplateFieldValues",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_BillingPlans",
                table: "BillingPlans",
                column: "Id");

            // Each profile belongs to exactly one Agents row through UserId. Nothing here makes
            // UserId unique, so one agent can have several profiles, for example one of each Type.
            migrationBuilder.CreateTable(
                name: "AuthenticationProfiles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Document = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    DocumentEmissionDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    Uf = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: true),
                    CompanyName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    CompanyIdentifier = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    ImageStorageId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    MimeType = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuthenticationProfiles", x => x.Id);
                    // Cascade delete means that removing an Agents row also removes all of that
                    // agent's authentication profiles.
                    table.ForeignKey(
                        name: "FK_AuthenticationProfiles_Agents_UserId",
                        column: x => x.UserId,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index on UserId lets lookups by agent, and the cascade delete from Agents, find
            // the matching profiles without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_AuthenticationProfiles_UserId",
                table: "AuthenticationProfiles",
                column: "UserId");

            // No onDelete is given, so these foreign keys use the library default, NoAction.
            // Deleting a billing plan that an invoice, a subscription or a pending plan change
            // still references is therefore rejected.
            migrationBuilder.AddForeignKey(
                name: "FK_GatewayInvoices_BillingPlans_BillingPlanId",
                table: "GatewayInvoices",
                column: "BillingPlanId",
                principalTable: "BillingPlans",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Subscriptions_BillingPlans_BillingPlanId",
                table: "Subscriptions",
                column: "BillingPlanId",
                principalTable: "BillingPlans",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Subscriptions_BillingPlans_PendingBillingPlanId",
                table: "Subscriptions",
                column: "PendingBillingPlanId",
                principalTable: "BillingPlans",
                principalColumn: "Id");

            // Both value foreign keys keep cascade delete. Removing a document or a TemplateField
            // row also removes its field values, as the singular-named keys did before.
            migrationBuilder.AddForeignKey(
                name: "FK_TemplateFieldValues_Documents_DocumentId",
                table: "TemplateFieldValues",
                column: "DocumentId",
                principalTable: "Documents",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_TemplateFieldValues_TemplateField_TemplateFieldId",
                table: "TemplateFieldValues",
                column: "TemplateFieldId",
                principalTable: "TemplateField",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down first removes the foreign keys that Up created, because they depend on
            // PK_BillingPlans and on table names that are about to change.
            migrationBuilder.DropForeignKey(
                name: "FK_GatewayInvoices_BillingPlans_BillingPlanId",
                table: "GatewayInvoices");

            migrationBuilder.DropForeignKey(
                name: "FK_Subscriptions_BillingPlans_BillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropForeignKey(
                name: "FK_Subscriptions_BillingPlans_PendingBillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropForeignKey(
                name: "FK_TemplateFieldValues_Documents_DocumentId",
                table: "TemplateFieldValues");

            migrationBuilder.DropForeignKey(
                name: "FK_TemplateFieldValues_TemplateField_TemplateFieldId",
                table: "TemplateFieldValues");

            // Dropping the table also removes its foreign key to Agents and its UserId index, and
            // deletes every stored profile.
            migrationBuilder.DropTable(
                name: "AuthenticationProfiles");

            migrationBuilder.DropPrimaryKey(
                name: "PK_TemplateFieldValues",
                table: "TemplateFieldValues");

            migrationBuilder.DropPrimaryKey(
                name: "PK_BillingPlans",
                table: "BillingPlans");

            // Each dropped column loses its data. Running Up again recreates these columns as
            // NULL, or as false where they are non-nullable.
            migrationBuilder.DropColumn(
                name: "AutomaticSignaturePositioningCode",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "CustomAuthenticationEnabled",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "DatavalidEnabled",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "HasActiveWebhooks",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "SignerPositioningEnabled",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "IdentifierNotInformed",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "OperatorEmail",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "IsCreatedFromUi",
                table: "NotificationProviderEntries");

            migrationBuilder.DropColumn(
                name: "IsDeleted",
                table: "NotificationProviderEntries");

            migrationBuilder.DropColumn(
                name: "ProviderType",
                table: "NotificationProviderEntries");

            migrationBuilder.DropColumn(
                name: "UpdatedDateUtc",
                table: "NotificationProviderEntries");

            migrationBuilder.DropColumn(
                name: "FailureKindCode",
                table: "NotificationAttempts");

            migrationBuilder.DropColumn(
                name: "AllowOperators",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "AutomaticSignaturePositioningCode",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "HasDetectedPreExistingSignatures",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "IsPaused",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "SignerPositioningEnabled",
                table: "Documents");

            // The tables are renamed back before their indexes, so the index renames below must
            // name the table by its old singular name.
            migrationBuilder.RenameTable(
                name: "TemplateFieldValues",
                newName: "TemplateFieldValue");

            migrationBuilder.RenameTable(
                name: "BillingPlans",
                newName: "BillingPlan");

            migrationBuilder.RenameIndex(
                name: "IX_TemplateFieldValues_TemplateFieldId",
                table: "TemplateFieldValue",
                newName: "IX_TemplateFieldValue_TemplateFieldId");

            migrationBuilder.RenameIndex(
                name: "IX_TemplateFieldValues_DocumentId",
                table: "TemplateFieldValue",
                newName: "IX_TemplateFieldValue_DocumentId");

            // The primary and foreign keys are restored under their singular names, with the same
            // delete rules as before Up: NoAction for billing plans and cascade for field values.
            migrationBuilder.AddPrimaryKey(
                name: "PK_TemplateFieldValue",
                table: "TemplateFieldValue",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_BillingPlan",
                table: "BillingPlan",
                column: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_GatewayInvoices_BillingPlan_BillingPlanId",
                table: "GatewayInvoices",
                column: "BillingPlanId",
                principalTable: "BillingPlan",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Subscriptions_BillingPlan_BillingPlanId",
                table: "Subscriptions",
                column: "BillingPlanId",
                principalTable: "BillingPlan",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Subscriptions_BillingPlan_PendingBillingPlanId",
                table: "Subscriptions",
                column: "PendingBillingPlanId",
                principalTable: "BillingPlan",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_TemplateFieldValue_Documents_DocumentId",
                table: "TemplateFieldValue",
                column: "DocumentId",
                principalTable: "Documents",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_TemplateFieldValue_TemplateField_TemplateFieldId",
                table: "TemplateFieldValue",
                column: "TemplateFieldId",
                principalTable: "TemplateField",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
