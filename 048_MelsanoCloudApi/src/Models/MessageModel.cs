/*
 * Base message shape of an id, content, type and numeric format, which RequestMessageModel
 * extends.
 */
using System;

namespace Melsano.Cloud.Api.Models
{
	public class MessageModel
	{
		public string Id { get; set; }
		public string Content { get; set; }
		public string Type { get; set; }
		public int Format { get; set; }
	}
}
