// Stands in for SharpShell's ISharpShellServer: the contract every shell extension server
// implements. Each implementing class is exported through MEF under this contract, which is how
// a registration tool finds the servers in an assembly.
using System.ComponentModel.Composition;

namespace SharpShell
{
    [InheritedExport(typeof(ISharpShellServer))]
    public interface ISharpShellServer
    {
    }
}
