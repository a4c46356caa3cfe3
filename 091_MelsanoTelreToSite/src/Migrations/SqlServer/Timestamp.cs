using Melsano.TelreTo.Api;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq;
using System.Resources;
using System.Text;

namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Timestamp : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Timestamp));

        string IMigrationMetadata.Id
        {
            get { return "201605091506478_Timestamp"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            DropForeignKey("dbo.IntermediateCAs", "UserId", "dbo.AspNetUsers");
            DropIndex("dbo.IntermediateCAs", "IX_CertificateThumbprint");
            CreateTable(
                "dbo.SignaturePolicies",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Type = c.String(nullable: false, maxLength: 1, fixedLength: true),
                        Name = c.String(nullable: false, maxLength: 100),
                        SecurityContextId = c.Guid(),
                        TimestampPlanId = c.Guid(),
                        UnderlyingPolicyId = c.Guid(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.SecurityContexts", t => t.SecurityContextId)
                .ForeignKey("dbo.TimestampPlans", t => t.TimestampPlanId)
                .ForeignKey("dbo.SignaturePolicies", t => t.UnderlyingPolicyId)
                .Index(t => new { t.Type, t.Name }, unique: true, name: "IX_Name")
                .Index(t => t.TimestampPlanId)
                .Index(t => t.SecurityContextId)
                .Index(t => t.UnderlyingPolicyId);
            
            List<Guid> cadesPolicies = new List<Guid>() {
                StandardCadesSignaturePolicies.CadesBes,
                StandardCadesSignaturePolicies.PkiBrazil.AdrBasica,
                StandardCadesSignaturePolicies.PkiBrazil.AdrTempo,
                StandardCadesSignaturePolicies.PkiBrazil.AdrCompleta,
            };
            List<Guid> padesPolicies = new List<Guid>() {
                StandardPadesSignaturePolicies.Basic
            };
            List<Guid> xmlPolicies = new List<Guid>() {
                StandardXmlSignaturePolicies.XmlDSigBasic,
                StandardXmlSignaturePolicies.XadesBes,
                StandardXmlSignaturePolicies.PkiBrazil.XadesAdrBasica,
                StandardXmlSignaturePolicies.PkiBrazil.XadesAdrTempo,
                StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacional,
            };
            StringBuilder sqlScript = new StringBuilder();
            foreach (Guid policyId in cadesPolicies)
            {
                sqlScript.AppendLine(string.Format(
                    "INSERT INTO dbo.SignaturePolicies (Id, Type, Name) VALUES ('{0}', 'C', '(CAdES policy {0})');", 
                    policyId));
            }
            foreach (Guid policyId in padesPolicies)
            {
                sqlScript.AppendLine(string.Format(
                    "INSERT INTO dbo.SignaturePolicies (Id, Type, Name) VALUES ('{0}', 'P', '(PAdES policy {0})');",
                    policyId));
            }
            foreach (Guid policyId in xmlPolicies)
            {
                sqlScript.AppendLine(string.Format(
                    "INSERT INTO dbo.SignaturePolicies (Id, Type, Name) VALUES ('{0}', 'X', '(XML policy {0})');",
                    policyId));
            }
            Sql(sqlScript.ToString());
            
            CreateTable(
                "dbo.TimestampPlans",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.TimestampRequesters",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 100),
                        ApiKeyHash = c.String(nullable: false),
                        AuthenticationType = c.Int(nullable: false),
                        ApiKeySalt = c.String(nullable: false),
                        ClientCertificate = c.Binary(),
                        Username = c.String(),
                        PasswordHash = c.String(),
                        PasswordSalt = c.String(),
                        SigningCertificate = c.Binary(),
                        PlanId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TimestampPlans", t => t.PlanId, cascadeDelete: true)
                .Index(t => new { t.PlanId, t.Name }, unique: true, name: "IX_Name");
            
            CreateTable(
                "dbo.TimestampRequests",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Sha1 = c.String(maxLength: 10),
                        Nonce = c.Binary(),
                        Time = c.DateTime(nullable: false),
                        Success = c.Boolean(nullable: false),
                        RequesterId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TimestampRequesters", t => t.RequesterId, cascadeDelete: true)
                .Index(t => t.RequesterId);
            
            AddColumn("dbo.ApiTransactions", "Parameter", c => c.String(maxLength: 100));
            AddColumn("dbo.SecurityContexts", "AdditionalStandardArbitrators", c => c.Int(nullable: false));
            AlterColumn("dbo.IntermediateCAs", "UserId", c => c.String(maxLength: 128));
            CreateIndex("dbo.IntermediateCAs", new[] { "UserId", "CertificateThumbprint" }, unique: true, name: "IX_CertificateThumbprint");

            CreateIndex("dbo.SignatureProcesses", "SignaturePolicyId");
            AddForeignKey("dbo.SignatureProcesses", "SignaturePolicyId", "dbo.SignaturePolicies", "Id", cascadeDelete: true);

            AddForeignKey("dbo.IntermediateCAs", "UserId", "dbo.AspNetUsers", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.IntermediateCAs", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.SignatureProcesses", "SignaturePolicyId", "dbo.SignaturePolicies");
            DropForeignKey("dbo.SignaturePolicies", "UnderlyingPolicyId", "dbo.SignaturePolicies");
            DropForeignKey("dbo.SignaturePolicies", "TimestampPlanId", "dbo.TimestampPlans");
            DropForeignKey("dbo.TimestampRequesters", "PlanId", "dbo.TimestampPlans");
            DropForeignKey("dbo.TimestampRequests", "RequesterId", "dbo.TimestampRequesters");
            DropForeignKey("dbo.SignaturePolicies", "SecurityContextId", "dbo.SecurityContexts");
            DropIndex("dbo.SignatureProcesses", new[] { "SignaturePolicyId" });
            DropIndex("dbo.TimestampRequests", new[] { "RequesterId" });
            DropIndex("dbo.TimestampRequesters", "IX_Name");
            DropIndex("dbo.TimestampPlans", new[] { "Name" });
            DropIndex("dbo.SignaturePolicies", new[] { "UnderlyingPolicyId" });
            DropIndex("dbo.SignaturePolicies", new[] { "SecurityContextId" });
            DropIndex("dbo.SignaturePolicies", new[] { "TimestampPlanId" });
            DropIndex("dbo.SignaturePolicies", "IX_Name");
            DropIndex("dbo.IntermediateCAs", "IX_CertificateThumbprint");
            AlterColumn("dbo.IntermediateCAs", "UserId", c => c.String(nullable: false, maxLength: 128));
            DropColumn("dbo.SecurityContexts", "AdditionalStandardArbitrators");
            DropColumn("dbo.ApiTransactions", "Parameter");
            DropTable("dbo.TimestampRequests");
            DropTable("dbo.TimestampRequesters");
            DropTable("dbo.TimestampPlans");
            DropTable("dbo.SignaturePolicies");
            CreateIndex("dbo.IntermediateCAs", new[] { "UserId", "CertificateThumbprint" }, unique: true, name: "IX_CertificateThumbprint");
            AddForeignKey("dbo.IntermediateCAs", "UserId", "dbo.AspNetUsers", "Id", cascadeDelete: true);
        }
    }
}
