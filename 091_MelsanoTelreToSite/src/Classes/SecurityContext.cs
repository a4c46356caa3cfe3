/*
 * A persisted set of trust rules, owned by a user or not, from which certificate validation
 * obtains its trust arbitrator. getTrustArbitrator maps four well-known Ids to built-in
 * arbitrators. For any other context it combines the root-certificate items, the TSL-reference
 * items and the flagged standard arbitrators, and chains them when there is more than one.
 * GetTrustArbitrator can wrap the result in CustomTrustArbitrator to add a caller's certificate
 * store. The Type property, derived from UserId and Id, drives Description and the read and change
 * permission checks.
 */
using Melsano.CommonEntityFramework;
using Melsano.CommonWebApi;
using Melsano.DataAnnotations;
using Melsano.Pki;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using API = Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes
{
    public class SecurityContext
    {
        /// <summary>
        /// Decoded lazily by the melsanoRootCAV1 and melsanoRootCAV3 properties below; null until
        /// first use.
        /// </summary>
        private PKCertificate _melsanoRootCAV1 = null;
        private PKCertificate _melsanoRootCAV3 = null;

        internal const string ClassId = "KE5BCU22VfnY5krtIL+hWvzAB67t8umQs+JtireAXuo6FQjHaGLNa8OT1jyUYpb3joWKyNquA/sxykcRTcsFGi3nSGXdXxdHBej6MFeNd941IMaEJsBpXPPQpDyA4VpOJzmeGwlvIOg4ZHRvcI+FC6tldC8BIBdw1hKR21yTUSO/WPiFsXxcUVkUXDH+0dpX0R6t6GpqBOwz/cKQ0FW4RioJ9YpYT1WrlIt9l8BULWFSqSvnU30gftXEZiE0sW0h52bveGZ2HnVJiP/ik4ZXCktB5RXY2gH0L3P/gSk3CQ1pytBFsKLkcPCB0ugoF/2W4ccZqsYiHrdhhFSimkxTfgjA45tqFzHxeUYJYUMsQjheGn7DGvtQwQXBofOpjXFTxfoYvSF5VaXioXmAxGtQIiqRQcmzp2eEuh/Kfrsp9NPTsMLkw4HbpsCmxZ6QdZKltIOS+CDAG4rm3resBpoafdfX5Q3tntV3d5d/r1rUBrTTS7N9vbOkugcKtijGzV3hnKEv7ckUP5/v4JEtM9ixLi5F3Bt5rnbl6uVugfdAlznKOJkCOb88KjRT0PEPmqZeOO/VCs7RZC5L5yyS/secBErEOXVxCE/m8Lum6VoLyAZTRUhzqXEWqXQS9PrX+qGqgAfaMW7p8YNA5+7WT6l84Gs7DroARJqjnwfdX7yl8LDvZpcZorVs/nbc2VX0Ol047RbhT3sUbCaYvtrfICZP+XIzjduxvDO6AILAYtFTGp/x83WEpwzWvQ60kIpJfMJM5/ulZpFEnjyuylxRVHadiQE6UlwnKLL4n/FmWgov0t5N/1eG3pCBBJh9iYFxg3WIJKjgbrwjmnedqRxIrXZ2yf2Vzq2dBJfJ3bWWVb20sRUiokTDdz9px336erA0zHTu1R1QfYrPxbt+usp4xD7YxsqKkbPjxDST4a3IJL8wKs50xK1HtqJ6jovjDISeQEH7wjmrfCKvCfp/AK8Etx5yc4lPeq6qP37ANcT9Gj6qVTvMDFWS43siiFL5M5DVHih5t/fYBzoyJraMRzufBI47yRga1UHoq7FYSfOwLnL6pIxwMkodoQ8aslUeQbXaS+VlZuP3TO1rIOsQ/SeghVi84owQU88Ui0DDO+rnJHDE1sSpkC0ITvYoqTRIxzBzaWfh7eGSoHRZ7KDznwPvCfOVc2jo8LnGbjLIl8rUVAeeGycfXUS7cB0wVpnQOEjD3F1eTxhtQh54+a6uQl6pH3ceOAIPapOwCRR1TafiqPfIVvTpLcx89ukxAHrzcMde/j4wjAc9vslLUi/E0pjcRh4m0IEQDVRcNnIiaS4wIBo4Xgbl9OX6yFnkTr4L5JzRHPeHswja0R6KBo/fPJaD5SvN4ynJJ2ya4Woy5XAYfv82Z0D3tKPFGWzaSwZ28ldIc/ir7jzGF3ziRvCjK8NZaT3w1jhzaNWHE/+1Aywet4uWVfQeGcYMT2ud6WZxFIna8g95ifsiljnVGOzGCkpWzHClmamGnZdBHhYpK387NfBDrCkfajxpJtYt7uS8ByoBvOkjCmuPReONXnIPD6/ikzDo/qY/DP4=";

        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Together with Name (column order 1) this forms the unique index IX_Name, so one UserId
        /// cannot have two contexts with the same Name. A null UserId marks the context as not
        /// user-defined (see Type).
        /// </summary>
        [Index("IX_Name", 0, IsClustered = false, IsUnique = true)]
        public string UserId { get; set; }
        public virtual ApplicationUser User { get; set; }

        [Required]
        [MaxLength(100)]
        [Index("IX_Name", 1, IsClustered = false, IsUnique = true)]
        public string Name { get; set; }

        [InverseProperty("SecurityContext")]
        public virtual ICollection<SecurityContextItem> Items { get; set; }

        public bool DeleteRequested { get; set; }

        public API.StandardTrustedArbitrators AdditionalStandardArbitrators { get; set; }

        /// <summary>
        /// Order matters here. Any context with a UserId is UserDefined, even if its Id is a
        /// standard one. Otherwise a standard Id gives Standard, and everything else gives Custom.
        /// </summary>
        [NotMapped]
        public API.SecurityContextTypes Type
        {
            get
            {
                if (this.UserId != null) return API.SecurityContextTypes.UserDefined;
                else if (API.StandardSecurityContexts.IsStandard(this.Id)) return API.SecurityContextTypes.Standard;
                else return API.SecurityContextTypes.Custom;
            }
        }

        /// <summary>
        /// Custom is checked first, then the standard Ids. Anything left, which is UserDefined,
        /// falls through to the last text. A UserDefined context whose Id equals a standard Id gets
        /// that standard description.
        /// </summary>
        [NotMapped]
        public string Description
        {
            get
            {
                if (this.Type == API.SecurityContextTypes.Custom)
                {
                    return "A collection of roots trusted by the system";
                }
                else if (this.Id == API.StandardSecurityContexts.PkiBrazil)
                {
                    return "ICP-Brasil";
                }
                else if (this.Id == API.StandardSecurityContexts.PkiItaly)
                {
                    return "Italian PKI";
                }
                else if (this.Id == API.StandardSecurityContexts.WindowsServer)
                {
                    return "Roots trusted by default by Windows Server";
                }
                else if (this.Id == API.StandardSecurityContexts.MelsanoTest)
                {
                    return "Melsano's Root test certificate";
                }
                else
                {
                    return "User-defined trusted roots";
                }
            }
        }

        /// <summary>
        /// Without id a new Guid is generated. Passing one of the standard Ids with a null userId
        /// gives a Standard context.
        /// </summary>
        public static SecurityContext Create(string userId, string name, Guid? id = null)
        {
            var instance = new SecurityContext()
            {
                Id = id ?? Guid.NewGuid(),
                UserId = userId,
                Name = name,
            };
            return instance;
        }

        /// <summary>
        /// Uses the fixed MelsanoTest Id, so getTrustArbitrator resolves this context to the linked
        /// test arbitrator rather than to its Items.
        /// </summary>
        public static SecurityContext CreateMelsano()
        {
            var instance = SecurityContext.Create(null, "Melsano Test PKI (for development purposes only!)", API.StandardSecurityContexts.MelsanoTest);
            return instance;
        }

        /// <param name="certificateStore">
        /// IMPORTANT: should only be used for validation encapsulated in the current method call (e.g. validating a
        /// signer certificate), because the validation produces a chain of certificates that will go into the
        /// certificate store. If this trust arbitrator were to be cached across calls, the resulting certificate
        /// store will keep on growing with certificates that would never be used again.
        /// </param>
        public ITrustArbitrator GetTrustArbitrator(Melsano.Pki.Stores.ICertificateStore certificateStore = null)
        {
            // getTrustArbitrator runs on every call, and the result is not kept on this entity.
            var trustArbitrator = getTrustArbitrator();
            if (certificateStore == null)
            {
                return trustArbitrator;
            }
            else
            {
                return new CustomTrustArbitrator(trustArbitrator, certificateStore);
            }
        }

        /// <summary>
        /// Wraps any failure other than TelreToException in a generic exception naming this
        /// context's Id.
        /// </summary>
        private ITrustArbitrator getTrustArbitrator()
        {
            try
            {
                ITrustArbitrator trustArbitrator;
                if (this.Id == API.StandardSecurityContexts.PkiBrazil)
                {
                    trustArbitrator = TrustArbitrators.PkiBrazil;
                }
                else if (this.Id == API.StandardSecurityContexts.PkiItaly)
                {
                    trustArbitrator = TrustArbitrators.PkiItaly;
                }
                else if (this.Id == API.StandardSecurityContexts.WindowsServer)
                {
                    trustArbitrator = TrustArbitrators.Windows;
                }
                else if (this.Id == API.StandardSecurityContexts.MelsanoTest)
                {
                    // The test context trusts PkiBrazil, the Windows roots and both test roots,
                    // linked in that order.
                    var arbitrators = new List<ITrustArbitrator> { TrustArbitrators.PkiBrazil, TrustArbitrators.Windows };
                    arbitrators.Add(new TrustedRoots(new[] { this.melsanoRootCAV1, this.melsanoRootCAV3 }));
                    trustArbitrator = new LinkedTrustArbitrator(arbitrators.ToArray());
                }
                else
                {
                    // Items of any other type are ignored. Decoding a CertificateContent can
                    // throw, and the catch below wraps that error.
                    var rootItems = this.Items.Where(i => i.Type == API.SecurityContextItemTypes.RootCertificate);
                    var tslItems = this.Items.Where(i => i.Type == API.SecurityContextItemTypes.TslReference);

                    var arbitrators = new List<ITrustArbitrator>();

                    // All root certificates go into one TrustedRoots arbitrator, while each TSL
                    // item gets its own TrustServiceList built from its URI and certificate.
                    if (rootItems.Any())
                    {
                        arbitrators.Add(new TrustedRoots(
                            rootItems.Select(i => PKCertificate.Decode(i.CertificateContent))
                        ));
                    }

                    foreach (var item in tslItems)
                    {
                        arbitrators.Add(new TrustServiceList(item.TslUri, PKCertificate.Decode(item.CertificateContent)));
                    }

                    // AdditionalStandardArbitrators is tested flag by flag, so any combination of
                    // the three is appended after the arbitrators built from Items.
                    if (this.AdditionalStandardArbitrators.HasFlag(API.StandardTrustedArbitrators.PkiBrazil))
                    {
                        arbitrators.Add(TrustArbitrators.PkiBrazil);
                    }
                    if (this.AdditionalStandardArbitrators.HasFlag(API.StandardTrustedArbitrators.PkiItaly))
                    {
                        arbitrators.Add(TrustArbitrators.PkiItaly);
                    }
                    if (this.AdditionalStandardArbitrators.HasFlag(API.StandardTrustedArbitrators.WindowsServer))
                    {
                        arbitrators.Add(TrustArbitrators.Windows);
                    }

                    // A context with no items and no flags yields zero arbitrators and fails with
                    // EmptySecurityContext. One root item alone is returned unwrapped. A root item
                    // plus the WindowsServer flag gives a LinkedTrustArbitrator of two.
                    if (arbitrators.Count == 0)
                    {
                        throw TelreToException.Create(API.ErrorCodes.EmptySecurityContext, "The security context {0} is empty and therefore cannot be used", this.Id);
                    }
                    else if (arbitrators.Count == 1)
                    {
                        trustArbitrator = arbitrators.First();
                    }
                    else
                    {
                        trustArbitrator = new LinkedTrustArbitrator(arbitrators.ToArray());
                    }
                }

                return trustArbitrator;
            }
            catch (TelreToException)
            {
                // Rethrown unchanged so that its error code, such as EmptySecurityContext, reaches
                // the caller instead of being wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Error generating a trust arbitrator from security context " + this.Id, ex);
            }
        }

        /// <summary>
        /// Returns only roots stored as RootCertificate items, decoding each one on every call. The
        /// built-in arbitrators used for standard Ids are not reflected.
        /// </summary>
        public List<PKCertificate> GetTrustedRoots()
        {
            var rootItems = this.Items.Where(i => i.Type == API.SecurityContextItemTypes.RootCertificate).ToList();
            return rootItems.ConvertAll(i => PKCertificate.Decode(i.CertificateContent));
        }

        /// <summary>
        /// thumbprint is a hex string compared against each root's SHA-1 thumbprint. A string that
        /// fails to decode and a decodable one that matches no root both give the same not-found
        /// error.
        /// </summary>
        public PKCertificate GetTrustedRoot(string thumbprint)
        {
            byte[] thumbprintBytes;
            try
            {
                thumbprintBytes = PkiUtil.DecodeHexString(thumbprint);
            }
            catch
            {
                throw RestServerResourceNotFoundException.Create(API.Entities.TrustedRoot, Resources.General.TrustedRoot, thumbprint);
            }
            var root = this.GetTrustedRoots().FirstOrDefault(c => c.ThumbprintSHA1.SequenceEqual(thumbprintBytes));
            if (root == null)
            {
                throw RestServerResourceNotFoundException.Create(API.Entities.TrustedRoot, Resources.General.TrustedRoot, thumbprint);
            }
            return root;
        }

        /// <summary>
        /// Only UserDefined contexts are restricted: Standard and Custom ones are readable by
        /// anyone. user is dereferenced only when Type is UserDefined.
        /// </summary>
        public bool UserCanRead(ApplicationUser user)
        {
            return (this.Type != API.SecurityContextTypes.UserDefined) || this.UserId == user.Id || user.IsAdmin;
        }

        /// <summary>
        /// Standard contexts can never be changed, not even by an admin. Custom ones can be changed
        /// only by admins, and UserDefined ones by their owner or an admin.
        /// </summary>
        public bool UserCanChange(ApplicationUser user)
        {
            switch (this.Type)
            {
                case API.SecurityContextTypes.Custom:
                    return user.IsAdmin;
                case API.SecurityContextTypes.UserDefined:
                    return this.UserId == user.Id || user.IsAdmin;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Decoded from the embedded resource on first access and then reused for the life of this
        /// instance; melsanoRootCAV3 below works the same way.
        /// </summary>
        private PKCertificate melsanoRootCAV1
        {
            get
            {
                if (_melsanoRootCAV1 == null)
                {
                    _melsanoRootCAV1 = PKCertificate.Decode(Resources.General.MelsanoRootCA);
                }
                return _melsanoRootCAV1;
            }
        }
        private PKCertificate melsanoRootCAV3
        {
            get
            {
                if (_melsanoRootCAV3 == null)
                {
                    _melsanoRootCAV3 = PKCertificate.Decode(Resources.General.MelsanoRootTestV3);
                }
                return _melsanoRootCAV3;
            }
        }
    }
}
