namespace Melsano.Commons.EmailSender.AwsSes
{
	internal class SimpleMimeAddressEncoder : IMimeAddressEncoder
	{
		public static readonly SimpleMimeAddressEncoder Instance = new SimpleMimeAddressEncoder();
		
		private SimpleMimeAddressEncoder()
		{}
		
		/// <summary>
		/// An empty or null name returns the bare address with no quoting.
		/// </summary>
		public string EncodeAddress(string address, string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return address;
			}

			return $"\"{normalizeName(name)}\" <{address}>";
		}
		
		// RFC 5322 specifies that double-quote (%x22) and backslash (%x5C) are not allowed in the strict syntax
		// see https://datatracker.ietf.org/doc/html/rfc5322#section-3.2.4
		private string normalizeName(string name)
		{
			// Backslashes are escaped first so the backslashes added for quotes are not doubled
			// again.
			return name.Replace("\\","\\\\").Replace("\"","\\\"");
		}
	} 
}
