/*
 * Holds an authentication profile in two shapes, a model and a data type. Both carry the
 * authenticator type, the document with its nullable emission date, Uf, and the company name and
 * identifier. The model only reports whether a company image exists. The data type instead carries
 * an image storage id and MIME type, plus a RemoveImage flag.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.AuthenticationProfile;

public class AuthenticationProfileModel
{
    public Guid Id { get; set; }
    public AuthenticatorType Type { get; set; }
    public string Document { get; set; }
    public DateTime? DocumentEmissionDate { get; set; }
    public string Uf { get; set; }
    public string CompanyName { get; set; }
    public string CompanyIdentifier { get; set; }
    public bool HasCompanyImage { get; set; }
}

public class AuthenticationProfileData
{
    public string CompanyIdentifier { get; set; }
    public string CompanyName { get; set; }
    public string Document { get; set; }
    public DateTime? DocumentEmissionDate { get; set; }
    public string ImageStorageId { get; set; }
    public string MimeType { get; set; }
    public bool RemoveImage { get; set; }
    public AuthenticatorType Type { get; set; }
    public string Uf { get; set; }
}
