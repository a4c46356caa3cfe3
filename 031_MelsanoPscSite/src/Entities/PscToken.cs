/*
 * OpenIddict token entity with Guid keys, tied to PscApplication and PscAuthorization.
 */
using System;
using OpenIddict.EntityFrameworkCore.Models;

namespace Melsano.Psc.Site.Entities
{
	public class PscToken : OpenIddictEntityFrameworkCoreToken<Guid, PscApplication, PscAuthorization>
	{
	}
}
