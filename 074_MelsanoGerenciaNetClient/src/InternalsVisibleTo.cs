using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Melsano.GerenciaNet.Api.Tests")]
