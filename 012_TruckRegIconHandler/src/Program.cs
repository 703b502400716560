/*
 * Registers or unregisters a shell extension server loaded from a library beside this executable.
 * Main reads the first argument: "unreg" removes the server, and anything else, or no argument,
 * installs it. Both paths load the library through a MEF catalog, take its ISharpShellServer
 * export and pass it to SharpShell's ServerRegistrationManager. The registration type comes from
 * whether the operating system is 64-bit.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using SharpShell;
using SharpShell.ServerRegistration;

namespace Truck.RegIconHandler
{
    class Program
    {
        /// <summary>
        /// Read once at startup and shared by Reg and UnReg to pick OS64Bit or OS32Bit for every
        /// registration call.
        /// </summary>
        static readonly bool Is64BitSystem = Environment.Is64BitOperatingSystem;

        static void Main(string[] args)
        {
            if (args.Any())
            {
                // Lowercasing first means "UNREG" or "UnReg" also unregister. Any other first
                // argument installs, and later arguments are ignored.
                if (args[0].ToLower().Equals("unreg"))
                {
                    UnReg("Truck.IconHandler.dll");
                }
                else
                {
                    Reg("Truck.IconHandler.dll");
                }
            }
            else
            {
                Reg("Truck.IconHandler.dll");
            }
        }
        static void Reg(string path)
        {
            try
            {
                // The library is looked up in this executable's folder, whatever the working
                // directory.
                var catalog = new AssemblyCatalog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
                var container = new CompositionContainer(catalog);

                // The export is a Lazy wrapper, so the server instance is created on the first
                // read of server.Value.
                var server = container.GetExport<ISharpShellServer>();

                if (server != null)
                {
                    if (Is64BitSystem)
                    {
                        Console.WriteLine("InstallServer 64-bit system");
                        // Installing comes before registering. UnReg undoes these steps in reverse
                        // order.
                        ServerRegistrationManager.InstallServer(server.Value, RegistrationType.OS64Bit, true);

                        Console.WriteLine("RegisterServer 64-bit system");
                        ServerRegistrationManager.RegisterServer(server.Value, RegistrationType.OS64Bit);
                    }
                    else
                    {
                        Console.WriteLine("InstallServer 32-bit system");
                        ServerRegistrationManager.InstallServer(server.Value, RegistrationType.OS32Bit, true);

                        Console.WriteLine("RegisterServer 32-bit system");
                        ServerRegistrationManager.RegisterServer(server.Value, RegistrationType.OS32Bit);
                    }
                }

                // Printed whenever no exception was thrown, including when server is null and
                // nothing was registered.
                Console.WriteLine("Register the Icon Handler and Restart the explorer.exe");
            }
            catch (Exception ex)
            {
                // The exception's full text is appended directly after the message, with no
                // separator.
                Console.WriteLine("Register the Icon Handler exception" + ex);
            }
        }
        static void UnReg(string path)
        {
            // Unlike Reg, the catalog, container and export lookup sit outside the try, so an
            // error here leaves Main uncaught.
            var catalog = new AssemblyCatalog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            var container = new CompositionContainer(catalog);

            var server = container.GetExport<ISharpShellServer>();
            try
            {
                if (server != null)
                {
                    if (Is64BitSystem)
                    {
                        Console.WriteLine("UnRegister 64-bit system");
                        // Unregistering comes before uninstalling, the reverse of Reg's order.
                        ServerRegistrationManager.UnregisterServer(server.Value, RegistrationType.OS64Bit);
                        ServerRegistrationManager.UninstallServer(server.Value, RegistrationType.OS64Bit);
                    }
                    else
                    {
                        Console.WriteLine("UnRegister 32-bit system");
                        ServerRegistrationManager.UnregisterServer(server.Value, RegistrationType.OS32Bit);
                        ServerRegistrationManager.UninstallServer(server.Value, RegistrationType.OS32Bit);
                    }
                }

                Console.WriteLine("UnRegister the Icon Handler and Restart the explorer.exe");
            }
            catch (Exception ex)
            {
                Console.WriteLine("UnRegister the Icon Handler exception" + ex);

                // If either step threw, uninstalling is tried again. An exception from this second
                // attempt is not caught.
                if (Is64BitSystem)
                {
                    if (server != null)
                        ServerRegistrationManager.UninstallServer(server.Value, RegistrationType.OS64Bit);
                }
                else
                {
                    if (server != null)
                        ServerRegistrationManager.UninstallServer(server.Value, RegistrationType.OS32Bit);
                }
            }
        }
    }
}
