using System.Runtime.CompilerServices;

// 033's CommandsBase loads its licence through the internal LoadLicense overload (the licence is
// still validated by the PKI SDK's licence manager).
[assembly: InternalsVisibleTo("Melsano.WebPki.CommonApi")]
