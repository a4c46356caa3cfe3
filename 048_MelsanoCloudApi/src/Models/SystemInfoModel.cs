/*
 * System info record with a name, a version and a timestamp that keeps its offset.
 */
using System;

namespace Melsano.Cloud.Api.Models
{
	public class SystemInfoModel
	{
		public string Name { get; set; }
		public string Version { get; set; }
		public DateTimeOffset Timestamp { get; set; }
	}
}
