/*
 * Builds the initial database schema as an Entity Framework 6 code-based migration aimed at
 * PostgreSQL. Up queues, in the order written, eight CreateTable operations and one raw SQL
 * statement. These cover roles, users and their join table, key/value settings, access requests,
 * document signatures, documents and transactions. Relationships are declared in only one table;
 * every other Guid column that looks like a reference is a plain column with no constraint.
 */
namespace Melsano.TelreTo.Site.Migrations.PostgreSQL
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PostgreInitial : DbMigration
    {
        /// <summary>
        /// Each CreateTable call returns a builder whose PrimaryKey, ForeignKey and Index calls add
        /// constraints to that same table. The raw Sql step depends on where it sits: it must come
        /// after the table it indexes.
        /// </summary>
        public override void Up()
        {
            // Role Id is a required Guid and the primary key. RedirectUrl is optional and may hold
            // up to 1024 characters.
            CreateTable(
                "dbo.aspnetroles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 256),
                        RedirectUrl = c.String(maxLength: 1024),
                    })
                .PrimaryKey(t => t.Id);
            
            // The double quotes keep the exact casing of the index, schema, table and column names
            // in PostgreSQL. Being unique, the index rejects a second role whose Name matches an
            // existing one exactly.
            Sql(@"create unique index ""RoleNameIndex"" on ""dbo"".""aspnetroles"" (""Name"");");
            
            // Settings are keyed by their string Key, so each key can appear once, at up to 256
            // characters. Value is capped at 512 characters, while Description has no length
            // limit.
            CreateTable(
                "dbo.aspnetsettings",
                c => new
                    {
                        Key = c.String(nullable: false, maxLength: 256),
                        Value = c.String(maxLength: 512),
                        Description = c.String(),
                    })
                .PrimaryKey(t => t.Key);
            
            
            // Requests are stored apart from aspnetusers. Username and PasswordHash are required,
            // Email is optional, and CreationAuthorUserId is a nullable Guid with no foreign key.
            // ApprovalStatus is a required integer, and RejectReason is limited to 200 characters.
            CreateTable(
                "dbo.aspnetaccessrequests",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        UserName = c.String(maxLength: 256),
                        Email = c.String(maxLength: 256),
                        Username = c.String(nullable: false, maxLength: 256),
                        PasswordHash = c.String(nullable: false, maxLength: 256),
                        CreationDate = c.DateTime(nullable: false),
                        EmailConfirmationToken = c.String(maxLength: 100),
                        EmailConfirmed = c.Boolean(nullable: false),
                        CreationAuthorUserId = c.Guid(),
                        ApprovalStatus = c.Int(nullable: false),
                        RejectReason = c.String(maxLength: 200),
                        AuthorizedDevices = c.Binary(),
                    })
                .PrimaryKey(t => t.Id);
            
            
            // The composite primary key on (UserId, RoleId), backed again by the unique index,
            // lets a user hold a given role once. Both foreign keys cascade, so deleting a role or
            // a user also deletes its link rows.
            CreateTable(
                "dbo.aspnetuserroles",
                c => new
                    {
                        UserId = c.Guid(nullable: false),
                        RoleId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.UserId, t.RoleId })
                .ForeignKey("dbo.aspnetroles", t => t.RoleId, cascadeDelete: true)
                .ForeignKey("dbo.aspnetusers", t => t.UserId, cascadeDelete: true)
                .Index(t => new { t.UserId, t.RoleId }, name: "UserIdAndRoleIdUnique", unique: true);
            
            
            // Apart from Id and CreationDate, only Name is required here. The binary Content and
            // MultiHashSignatureCollection columns have no length cap.
            CreateTable(
                "dbo.aspnetdocumentsignatures",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Content = c.Binary(),
                        OwnerKey = c.String(),
                        CreationDate = c.DateTime(nullable: false),
                        Name = c.String(nullable: false),
                        ContentType = c.String(maxLength: 100),
                        CryptoAlgorithm = c.String(),
                        MultiHash = c.String(),
                        MultiHashSignatureCollection = c.Binary(),
                        MimeType = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            
            // Username must be unique through UserNameIndex, while Email is required but not
            // unique. DefaultPkiCert is limited to 8192 bytes. A null LockoutEndDateUtc leaves the
            // lockout end unset, and AccessFailedCount starts as a required integer.
            CreateTable(
                "dbo.aspnetusers",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Username = c.String(nullable: false, maxLength: 256),
                        Email = c.String(nullable: false, maxLength: 200),
                        EmailConfirmationToken = c.String(maxLength: 100),
                        PasswordHash = c.String(nullable: false, maxLength: 256),
                        PasswordResetToken = c.String(maxLength: 100),
                        FullName = c.String(nullable: false),
                        LastAccess = c.DateTime(nullable: false),
                        EnableSms = c.Boolean(nullable: false),
                        EnableEmail = c.Boolean(nullable: false),
                        EnableCertAuthn = c.Boolean(nullable: false),
                        DefaultPkiCert = c.Binary(maxLength: 8192),
                        UiCultureName = c.String(),
                        EmailConfirmed = c.Boolean(nullable: false),
                        LockoutEnabled = c.Boolean(nullable: false),
                        LockoutEndDateUtc = c.DateTime(),
                        AccessFailedCount = c.Int(nullable: false),
                        TwoFactorAuthenticationOption = c.Int(nullable: false),
                        AuthorizedTwoFactorDevices = c.Binary(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Username, unique: true, name: "UserNameIndex");
            
            
            // Type is a fixed single character and CountryCode a fixed three-character string.
            // ParentId, CreatorId, FileId, SignedFileId, ProcessId and ApplicationId are nullable
            // Guids that the schema does not link to any table.
            CreateTable(
                "dbo.documents",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        OwnerId = c.Guid(nullable: false),
                        Archived = c.Boolean(),
                        Type = c.String(nullable: false, maxLength: 1, fixedLength: true),
                        CountryCode = c.String(maxLength: 3, fixedLength: true),
                        Name = c.String(nullable: false, maxLength: 128),
                        ParentId = c.Guid(),
                        CreatorId = c.Guid(),
                        CreationDate = c.DateTime(nullable: false),
                        Description = c.String(),
                        Notes = c.String(),
                        ApplicationId = c.Guid(),
                        Tags = c.String(),
                        FileId = c.Guid(),
                        SignedFileId = c.Guid(),
                        Certificate = c.Binary(),
                        Content = c.Binary(),
                        ProcessId = c.Guid(),
                        Metadata = c.String(),
                        Signature = c.Binary(),
                        SignerName = c.String(),
                        SignerEmail = c.String(),
                        SignerIdentifier = c.String(),
                    });
            
            
            // Amount is a required 64-bit integer, so values are whole numbers. CompletionDate and
            // ErrorCode are nullable, while Status is always required.
            CreateTable(
                "dbo.transactions",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Type = c.String(nullable: false, maxLength: 1, fixedLength: true),
                        Amount = c.Long(nullable: false),
                        CreationDate = c.DateTime(nullable: false),
                        CompletionDate = c.DateTime(),
                        Status = c.Int(nullable: false),
                        Reference = c.String(maxLength: 100),
                        ExternalId = c.String(maxLength: 100),
                        Hash = c.String(maxLength: 64),
                        Description = c.String(maxLength: 200),
                        ErrorCode = c.Int(),
                        Data = c.Binary(),
                    });
            
            
        }
        
        public override void Down()
        {
        }
    }
}
