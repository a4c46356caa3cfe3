using System;
using System.Linq;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Ids of the security contexts every instance has (the site inserts them at start, SecurityContextService).
	/// No source names their values: these were fixed when the class was written from its callers.
	/// </summary>
	public static class StandardSecurityContexts
	{
		public static readonly Guid PkiBrazil = new Guid("8829f908-0d16-46d8-8939-5d4db35d06b9");
		public static readonly Guid PkiBrazilExtended = new Guid("51dcad44-d44f-48f2-b361-291a5c79bbc8");
		public static readonly Guid GovBR = new Guid("bf266cd0-950c-417f-86fb-72887faa3cd2");
		public static readonly Guid PkiItaly = new Guid("248271e1-b4f5-4dcc-a1b8-a46e353e187f");
		public static readonly Guid WindowsServer = new Guid("1879c0df-f913-4978-a0df-6e1567f73806");
		public static readonly Guid MelsanoTest = new Guid("7b158079-c067-424c-9558-0fd18bae6032");
		public static readonly Guid PkiBrazilWithFendaVan = new Guid("1c337259-ed0b-4aae-b4e4-90ca070d02aa");
		public static readonly Guid PkiBrazilWithGovBrAndFendaVan = new Guid("fb3c728d-bcb7-486b-973c-f0a6602acc78");

		private static readonly Guid[] all = { PkiBrazil, PkiBrazilExtended, GovBR, PkiItaly, WindowsServer, MelsanoTest, PkiBrazilWithFendaVan, PkiBrazilWithGovBrAndFendaVan };

		public static bool IsStandard(Guid id) => all.Contains(id);
	}
}
