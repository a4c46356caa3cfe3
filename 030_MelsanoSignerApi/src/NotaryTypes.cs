using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Melsano.Signer.Api;

/// <summary>
/// Specifies the notary. There are tests (<c>TST</c>), performed on test server, and production notaries (all others).
/// Each test server suports exactly one test notary type, that you should use for unit tests in your artifact's code.
/// In pre-production only one notary is enabled for each NotaryTypes
/// </summary>
public enum NotaryTypes
{
	/// <summary>
	/// Test is 1, so zero names no notary; DALTALIN, CORI and PRIVETRA take 2, 3 and 4.
	/// </summary>
	[Code("TST")]
	Test = 1,

	[Code("DALTALIN")]
	DALTALIN,
	[Code("COR")]
	CORI,
	[Code("PRIVETRA")]
	PRIVETRA,

	// Names the site's newer code uses for the same notaries.
	[Code("DALTALIN")]
	DaltalinSiscebi = DALTALIN,
	[Code("COR")]
	PrivetraDalvanex = CORI,
	[Code("PRIVETRA")]
	PrivetraNested = PRIVETRA

}
