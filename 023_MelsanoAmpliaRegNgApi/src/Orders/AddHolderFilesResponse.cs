/*
 * Returns the list of holder file ids from an add operation.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AddHolderFilesResponse
	{
		public List<Guid> HolderFileIds { get; set; }
	}
}
