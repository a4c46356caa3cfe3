using System.Runtime.CompilerServices;

// The engine's tests reach its internal data storage classes.
[assembly: InternalsVisibleTo("Engine.Tests")]
