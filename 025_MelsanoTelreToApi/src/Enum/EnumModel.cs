/*
 * Holds a name, a code string and a show-parameter flag for one listed item.
 */
using System;

namespace Melsano.TelreTo.Api.Enum
{
	public class EnumModel
	{
		public string Name { get; set; }
		public string Code { get; set; }
		public bool ShowParameter { get; set; }
	}
}
