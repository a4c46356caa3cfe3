/*
 * OpenIddict scope entity with a Guid key, adding no members.
 */
using System;
using OpenIddict.EntityFrameworkCore.Models;

namespace Melsano.Psc.Site.Entities
{
	public class PscScope : OpenIddictEntityFrameworkCoreScope<Guid>
	{
	}
}
