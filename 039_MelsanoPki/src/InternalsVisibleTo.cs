using System.Runtime.CompilerServices;

// The PKI tests check internal rules (ICP-Brasil policy OIDs) directly.
[assembly: InternalsVisibleTo("Pki.Tests")]
