/*
 * Configures Entity Framework code-first migrations for ApplicationDbContext and fills its
 * reference tables with a fixed catalogue. The constructor picks the provider-specific migration
 * set from ApplicationDbContext.ProviderName. Seed upserts security contexts, timestamp plans and
 * signature policies by Id, then adds default settings only where their keys are absent. Rerunning
 * it therefore refreshes the catalogue but keeps setting values that were changed later. ForceSeed
 * runs the same Seed on a fresh context outside the migrator and saves the result itself.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Api;
using System;
using System.Linq;

namespace Melsano.TelreTo.Site.Migrations {
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    public sealed class Configuration : DbMigrationsConfiguration<ApplicationDbContext> {
		
		/// <summary>
		/// With automatic migrations off, schema changes come only from the explicit migration
		/// classes in the directory and namespace chosen below. ContextKey is the value written to
		/// the migrations history table, so changing it would stop already applied migrations from
		/// being recognised.
		/// </summary>
		public Configuration() {
			AutomaticMigrationsEnabled = false;
			ContextKey = "Melsano.TelreTo.Site.Classes.ApplicationDbContext";

			// Provider names are compared exactly. Any other provider leaves MigrationsDirectory
			// and MigrationsNamespace at the base class defaults.
			if (ApplicationDbContext.ProviderName == "System.Data.SqlClient") {
				this.MigrationsDirectory = "Migrations\\SQLServer";
				this.MigrationsNamespace = "Melsano.TelreTo.Site.Migrations.SQLServer";
			} else if (ApplicationDbContext.ProviderName == "Npgsql") {
				this.MigrationsDirectory = "Migrations\\PostgreSQL";
				this.MigrationsNamespace = "Melsano.TelreTo.Site.Migrations.PostgreSQL";
			}
		}

		/// <summary>
		/// The migrator calls Seed after applying migrations and saves afterwards. ForceSeed reuses
		/// this method and saves itself.
		/// </summary>
		protected override void Seed(ApplicationDbContext context) {

			// AddOrUpdate keyed on Id overwrites the other columns of a row whose Id matches and
			// inserts a row otherwise. Editing a Name here changes existing databases on the next
			// seed. Changing an Id adds a new row and leaves the old one in place.
			context.SecurityContexts.AddOrUpdate(
				c => c.Id,
				new SecurityContext {
					Id = StandardSecurityContexts.PkiBrazil,
					Name = "PKI Brazil"
				},
				new SecurityContext {
					Id = StandardSecurityContexts.PkiItaly,
					Name = "PKI Italy"
				},
				new SecurityContext {
					Id = StandardSecurityContexts.WindowsServer,
					Name = "Windows Server"
				}
			);

			// This is the only timestamp plan seeded. Every policy below that sets TimestampPlanId
			// points at this Id.
			context.TimestampPlans.AddOrUpdate(
				tp => tp.Id,
				new TimestampPlan {
					Id = StandardTimestampPlans.PkiBrazil,
					Name = "ICP-Brasil"
				}
			);

			// These are the CAdES policies. SecurityContextId and TimestampPlanId refer to rows
			// seeded by the two calls above. On update every property is copied, so a policy
			// listed here without those ids gets null in them.
			context.SignaturePolicies.AddOrUpdate(
				p => p.Id,
				// CAdES
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.CadesBes,
					Type = SignaturePolicyTypes.CAdES,
					Name = "Basic Electronic Signature (CAdES-BES)"
				},
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.CadesBesWithSigningTimeAndNoCrls,
					Type = SignaturePolicyTypes.CAdES,
					Name = "Basic Electronic Signature (CAdES-BES) with signing-time and no CRLs"
				},
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.CmsPermissive,
					Type = SignaturePolicyTypes.CAdES,
					Name = "CMS Permissive (for legacy signatures validation purposes only)"
				},
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.PkiBrazil.AdrBasica,
					Type = SignaturePolicyTypes.CAdES,
					Name = "ICP-Brasil Ref. Básica (CAdES AD-RB)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.PkiBrazil.AdrTempo,
					Type = SignaturePolicyTypes.CAdES,
					Name = "ICP-Brasil Ref. Tempo (CAdES AD-RT)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.PkiBrazil.AdrCompleta,
					Type = SignaturePolicyTypes.CAdES,
					Name = "ICP-Brasil Ref. Completa (CAdES AD-RC)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.PkiBrazil.AdrArquivamento,
					Type = SignaturePolicyTypes.CAdES,
					Name = "ICP-Brasil Ref. Arquivamento (CAdES AD-RA)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.PkiBrazil.AdrBasicaWithoutCrls,
					Type = SignaturePolicyTypes.CAdES,
					Name = "ICP-Brasil Ref. Básica (CAdES AD-RB) without CRLs",
					SecurityContextId = StandardSecurityContexts.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardCadesSignaturePolicies.PkiBrazil.AdrTempoWithoutCrls,
					Type = SignaturePolicyTypes.CAdES,
					Name = "ICP-Brasil Ref. Tempo (CAdES AD-RT) without CRLs",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				}
			);

			// PAdES policies use the same Id keying in a separate call. For example,
			// StandardPadesSignaturePolicies.PkiBrazil.AdrTempo is linked to both the PKI Brazil
			// security context and the ICP-Brasil timestamp plan.
			context.SignaturePolicies.AddOrUpdate(
				p => p.Id,
				// PAdES
				new SignaturePolicy {
					Id = StandardPadesSignaturePolicies.Basic,
					Type = SignaturePolicyTypes.PAdES,
					Name = "Basic (PAdES-Basic)"
				},
				new SignaturePolicy {
					Id = StandardPadesSignaturePolicies.BasicWithoutLtv,
					Type = SignaturePolicyTypes.PAdES,
					Name = "Basic without long-term validation (LTV)"
				},
				new SignaturePolicy {
					Id = StandardPadesSignaturePolicies.PkiBrazil.AdrBasica,
					Type = SignaturePolicyTypes.PAdES,
					Name = "ICP-Brasil Ref. Básica (PAdES AD-RB)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardPadesSignaturePolicies.PkiBrazil.AdrTempo,
					Type = SignaturePolicyTypes.PAdES,
					Name = "ICP-Brasil Ref. Tempo (PAdES AD-RT)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardPadesSignaturePolicies.PkiBrazil.BasicWithPkiBrazilCerts,
					Type = SignaturePolicyTypes.PAdES,
					Name = "Basic with ICP-Brasil certificates",
					SecurityContextId = StandardSecurityContexts.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardPadesSignaturePolicies.PkiBrazil.PadesTWithPkiBrazilCerts,
					Type = SignaturePolicyTypes.PAdES,
					Name = "PAdES-T with ICP-Brasil certificates",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardPadesSignaturePolicies.AdobeReader,
					Type = SignaturePolicyTypes.PAdES,
					Name = "Adobe Reader (validation purposes only)"
				}
			);

			// XML policies, including the NF-e entries, all carry SignaturePolicyTypes.XML. Only
			// the ICP-Brasil entries are tied to a security context, and only the AD-RT, AD-RA and
			// AD-RC ones to a timestamp plan.
			context.SignaturePolicies.AddOrUpdate(
				p => p.Id,
				// XML
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.XmlDSigBasic,
					Type = SignaturePolicyTypes.XML,
					Name = "Xml Digital Signature (XmlDSig)"
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.XadesBes,
					Type = SignaturePolicyTypes.XML,
					Name = "Basic Electronic Signature (XAdES-BES)"
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.CodSha1,
					Type = SignaturePolicyTypes.XML,
					Name = "Certificación de Origen Digital (COD) using SHA-1"
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.CodSha256,
					Type = SignaturePolicyTypes.XML,
					Name = "Certificación de Origen Digital (COD) using SHA-256"
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.PkiBrazil.XadesAdrBasica,
					Type = SignaturePolicyTypes.XML,
					Name = "ICP-Brasil Ref. Básica (XAdES AD-RB)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.PkiBrazil.XadesAdrTempo,
					Type = SignaturePolicyTypes.XML,
					Name = "ICP-Brasil Ref. Tempo (XAdES AD-RT)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.PkiBrazil.XadesAdrArquivamento,
					Type = SignaturePolicyTypes.XML,
					Name = "ICP-Brasil Ref. Arquivamento (XAdES AD-RA)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.PkiBrazil.XadesAdrCompleta,
					Type = SignaturePolicyTypes.XML,
					Name = "ICP-Brasil Ref. Completa (XAdES AD-RC)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil,
					TimestampPlanId = StandardTimestampPlans.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacional,
					Type = SignaturePolicyTypes.XML,
					Name = "Nota Fiscal Eletrônica (NF-e)",
					SecurityContextId = StandardSecurityContexts.PkiBrazil
				},
				new SignaturePolicy {
					Id = StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacionalSha256,
					Type = SignaturePolicyTypes.XML,
					Name = "Nota Fiscal Eletrônica (NF-e) using SHA-256",
					SecurityContextId = StandardSecurityContexts.PkiBrazil
				}
			);

			// Settings
			ensureSettingExists(context, Settings.StorageService, StorageServices.Sql.ToString());
			// Enum defaults are stored as their ToString names. For example,
			// CacheConfigurations.LocalMemory is stored as "LocalMemory".
			ensureSettingExists(context, Settings.CacheConfiguration, CacheConfigurations.LocalMemory.ToString());
			ensureSettingExists(context, Settings.BStamperService, BStamperService.BrazilPki.ToString());
			ensureSettingExists(context, Settings.DateFormat, DateFormats.YYYYMMDD.ToString());
			// The time zone id and culture name come from the process that runs the seed. The
			// first seed on a database fixes them, and later runs do not follow changes to the
			// machine.
			ensureSettingExists(context, Settings.OutputTimeZone, TimeZoneInfo.Local.Id);
			ensureSettingExists(context, Settings.DefaultCulture, System.Globalization.CultureInfo.CurrentCulture.Name);
		}

		/// <summary>
		/// Inserts a setting only when its key is missing, unlike the catalogue above, which is
		/// overwritten on every run. Existing values are never touched, so a changed setting
		/// survives reseeding.
		/// </summary>
		private static void ensureSettingExists(ApplicationDbContext context, Settings setting, string initialValue) {
			// The key is the string form of the setting, and Any queries the database rather than
			// entities added but not yet saved. Within one Seed run each key must therefore be
			// passed only once.
			if (!context.SettingsTable.Any(s => s.Key == setting.ToString())) {
				context.SettingsTable.AddOrUpdate(new Setting {
					Key = setting.ToString(),
					Value = initialValue
				});
			}
		}

        /// <summary>
        /// Executes the seed script, with savechanges forced
        /// </summary>
        public void ForceSeed() {
			// Opens its own context, runs Seed against it, and disposes the context when done.
			// SaveChanges is needed because, outside the migrator, nothing else saves after Seed.
			// Without it every upsert would be discarded with the context.
			using (var db = new ApplicationDbContext()) {
				this.Seed(db);
				db.SaveChanges();
			}
        }

	}
}
