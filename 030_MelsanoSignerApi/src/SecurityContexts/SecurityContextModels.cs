/*
 * Defines security contexts on a read side and a write side. The summary carries the allowed
 * signature kinds, electronic authentication types, liveness requirements, display order and three
 * localized names. The full model adds the standard PKI choices and the trusted root uploads. The
 * write model sends the same settings, but changes trusted roots as separate add and delete lists.
 * Both use the flag sets AuthenticationTypesModel and StandardPkisModel, whose flags default to
 * false.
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

namespace Melsano.Signer.Api.SecurityContexts;

/// <summary>
/// Extends the summary with the PKI choices and the full trusted root list.
/// </summary>
public class SecurityContextModel : SecurityContextSummary
{
    public StandardPkisModel StandardPkis { get; set; }
    public List<UploadModel> TrustedRoots { get; set; }
}

public class SecurityContextData
{
    /// <summary>
    /// Same type as the summary's AllowedElectronicTypes, under a different name on the write side.
    /// </summary>
    public AuthenticationTypesModel AuthenticationTypes { get; set; }
    public int DisplayOrder { get; set; }
    /// <summary>
    /// The three localized names are sent alongside Name, each as its own string.
    /// </summary>
    public string EnglishName { get; set; }
    public string Name { get; set; }
    public string PortugueseName { get; set; }
    public bool RequireLivenessOnDatavalidAuthentication { get; set; }
    public bool RequireLivenessOnSelfieAuthentication { get; set; }
    public string SpanishName { get; set; }
    public StandardPkisModel StandardPkis { get; set; }
    /// <summary>
    /// Roots are added as uploads but deleted by string, so an update changes the list without
    /// resending it.
    /// </summary>
    public List<UploadModel> TrustedRootsToAdd { get; set; }
    public List<string> TrustedRootsToDelete { get; set; }
}

public class SecurityContextSummary
{
    public bool AllowDigitalSignature { get; set; }
    /// <summary>
    /// Each signature kind has its own flag.
    /// </summary>
    public bool AllowTelrivikSignature { get; set; }
    public AuthenticationTypesModel AllowedElectronicTypes { get; set; }
    public DateTimeOffset CreationDate { get; set; }
    public int DisplayOrder { get; set; }
    public string EnglishName { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string PortugueseName { get; set; }
    public bool RequireLivenessOnDatavalidAuthentication { get; set; }
    public bool RequireLivenessOnSelfieAuthentication { get; set; }
    public string SpanishName { get; set; }
}

public class AuthenticationTypesModel
{
    /// <summary>
    /// Each flag turns on one authentication type; nothing here requires at least one to be set.
    /// </summary>
    public bool Datavalid { get; set; }
    public bool Email { get; set; }
    public bool IdScan { get; set; }
    public bool Liveness { get; set; }
    public bool Otp { get; set; }
    public bool Pix { get; set; }
    public bool SMS { get; set; }
    public bool Selfie { get; set; }
    public bool Whatsapp { get; set; }
}

public class StandardPkisModel
{
    /// <summary>
    /// Each flag adds one standard PKI; System is a flag like the others.
    /// </summary>
    public bool Brazil { get; set; }
    public bool Fendavan { get; set; }
    public bool Italy { get; set; }
    public bool Peru { get; set; }
    public bool RegistroCivil { get; set; }
    public bool System { get; set; }
}
