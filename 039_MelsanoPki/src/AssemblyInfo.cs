using System.Reflection;

[assembly: AssemblyTitle("Melsano.Pki")]
[assembly: AssemblyProduct("Melsano.Pki")]

[assembly: AssemblyVersion("2.23.0.0")]
[assembly: AssemblyFileVersion("2.23.0.0")]
