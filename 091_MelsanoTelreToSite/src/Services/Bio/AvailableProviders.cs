/*
 * Pairs the face capture and identity verification provider lists in one record.
 */
using System.Collections.Generic;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Record equality compares the two list references, not their contents.
/// </summary>
public record AvailableProviders(
        List<FaceCaptureProviders> FaceCaptureProviders,
        List<FaceIdentityVerificationProviders> FaceIdentityVerificationProviders
    );
