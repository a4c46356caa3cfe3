/*
 * Builds the RIB metadata handler and the FaceTec ID scan validation strategies directly, with
 * default options, a null logger and a small clock, and checks the reason or score each one
 * returns. No host or database is involved. Each strategy gets a hand-made validation context
 * holding only the fields it reads.
 */
using System.Collections.Specialized;
using Melsano.Spa.Engine.Configuration;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Custom.Rib;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Checks that answer with a reason or a score, not an exception: RIB document metadata and the
/// MRZ corroboration of a scanned ID's back against its front.
/// </summary>
public class MetadataAndIdScanValidationTests
{
    [Fact]
    public void Cns_longer_than_an_int_is_refused_with_a_reason()
    {
        var handler = new RibMetadataHandler(Options.Create(new GeneralConfig()), Options.Create(new RibConfig()), NullLogger<RibMetadataHandler>.Instance);
        // The value has 11 digits. An int holds at most 2147483647, which has 10 digits, so the
        // value cannot fit.
        Assert.False(handler.Validate(new NameValueCollection { { "cns", "12345678901" } }, false, out var reason));
        Assert.Contains("too many digits", reason);
    }

    [Fact]
    public void Mrz_number_check_scores_a_front_read_without_an_id_number()
    {
        // The back side is current. The front's chosen fields carry a type and a country but no ID
        // number, and the MRZ is parsed from three TD1 lines.
        var ctx = new FaceTecIdScanValidationContext
        {
            CurrentDocumentSide = FaceTecIdScanDocumentSides.Back,
            FrontChosenFields = new IdentificationDocumentFields { DocumentType = "Government Issued Photo ID", DocumentCountry = "Paraguay" },
            MrzData = IdentificationDocumentMrzData.TryParse(Melsano.TelreTo.Site.Classes.IdentificationDocumentMrzFormats.TD1,
                "IDPRY1234567<<<<<<<<<<<<<<<<<<", "8504122M3001017PRY<<<<<<<<<<<4", "PEREZ<<JUAN<<<<<<<<<<<<<<<<<<<"),
        };
        // Without a front ID number to compare, the strategy contributes 0 to the score.
        Assert.Equal(0, new ExpectedMrzIdNumberValidationStrategy().ComputeContribution(ctx));
    }

    [Fact]
    public void Expiry_check_fails_a_two_sided_document_with_no_expiry_date_on_either_side()
    {
        var ctx = new FaceTecIdScanValidationContext
        {
            CurrentDocumentSide = FaceTecIdScanDocumentSides.Back,
            CurrentFields = new IdentificationDocumentFields(),
            FrontChosenFields = new IdentificationDocumentFields(),
        };
        // Neither side's fields hold an expiry date, so the contribution is 0. The clock is needed
        // only to build the strategy.
        Assert.Equal(0, new DateOfExpirationValidationStrategy(new Clock()).ComputeContribution(ctx));
    }

    [Fact]
    public void Mrz_given_names_match_the_one_token_the_front_merged_them_into()
    {
        var mrz = IdentificationDocumentMrzData.TryParse(Melsano.TelreTo.Site.Classes.IdentificationDocumentMrzFormats.TD1,
            "IDPRY1234567<<<<<<<<<<<<<<<<<<", "8504122M3001017PRY<<<<<<<<<<<4", "SILVA<<JOAO<PEDRO<<<<<<<<<<<<<");
        // The MRZ splits the given names into JOAO and PEDRO, while the front writes them as one
        // token, JOAOPEDRO. The match must still succeed.
        Assert.True(MrzNameCorroborationMatcher.Matches(mrz, new IdentificationDocumentFields { FullName = "JOAOPEDRO SILVA" }, null));
    }

    /// <summary>
    /// Minimal ITimeProvider that returns the current UTC time, as required by
    /// DateOfExpirationValidationStrategy.
    /// </summary>
    private class Clock : Melsano.Abstractions.ITimeProvider { public DateTimeOffset Now => DateTimeOffset.UtcNow; }
}
