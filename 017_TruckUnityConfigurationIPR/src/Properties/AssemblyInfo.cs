using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Truck.Unity.Configuration.IPR.Tests")]
