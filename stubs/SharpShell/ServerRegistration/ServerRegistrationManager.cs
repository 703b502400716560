// Stands in for SharpShell's ServerRegistrationManager and RegistrationType: installs a .NET shell
// extension server as a COM class (HKCR\CLSID\{clsid}\InprocServer32) and registers it on the
// classes of the extensions its COMServerAssociation attributes name
// (HKCR\<class>\ShellEx\<handler> = {clsid}), in the 32-bit or 64-bit registry view.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using SharpShell.Attributes;

namespace SharpShell.ServerRegistration
{
    public enum RegistrationType
    {
        OS32Bit,
        OS64Bit
    }

    public static class ServerRegistrationManager
    {
        public static void InstallServer(ISharpShellServer server, RegistrationType registrationType, bool codeBase)
        {
            var type = server.GetType();
            using (var root = OpenClassesRoot(registrationType))
            using (var classKey = root.CreateSubKey(@"CLSID\" + Clsid(type)))
            using (var inproc = classKey.CreateSubKey("InprocServer32"))
            {
                classKey.SetValue("", type.FullName);
                inproc.SetValue("", "mscoree.dll");
                inproc.SetValue("ThreadingModel", "Both");
                inproc.SetValue("Class", type.FullName);
                inproc.SetValue("Assembly", type.Assembly.FullName);
                inproc.SetValue("RuntimeVersion", type.Assembly.ImageRuntimeVersion);
                if (codeBase)
                    inproc.SetValue("CodeBase", new Uri(type.Assembly.Location).AbsoluteUri);
            }
        }

        public static void UninstallServer(ISharpShellServer server, RegistrationType registrationType)
        {
            using (var root = OpenClassesRoot(registrationType))
                root.DeleteSubKeyTree(@"CLSID\" + Clsid(server.GetType()), false);
        }

        public static void RegisterServer(ISharpShellServer server, RegistrationType registrationType)
        {
            using (var root = OpenClassesRoot(registrationType))
            {
                foreach (var className in ClassNames(server, root, true))
                {
                    using (var handler = root.CreateSubKey(className + @"\ShellEx\" + HandlerName(server)))
                        handler.SetValue("", Clsid(server.GetType()));
                    // Explorer asks a class's icon handler only when its DefaultIcon is "%1".
                    using (var defaultIcon = root.CreateSubKey(className + @"\DefaultIcon"))
                        defaultIcon.SetValue("", "%1");
                }
            }
        }

        public static void UnregisterServer(ISharpShellServer server, RegistrationType registrationType)
        {
            using (var root = OpenClassesRoot(registrationType))
            {
                foreach (var className in ClassNames(server, root, false))
                {
                    root.DeleteSubKeyTree(className + @"\ShellEx\" + HandlerName(server), false);
                    bool setByRegister;
                    using (var defaultIcon = root.OpenSubKey(className + @"\DefaultIcon"))
                        setByRegister = defaultIcon != null && "%1".Equals(defaultIcon.GetValue(""));
                    if (setByRegister)
                        root.DeleteSubKeyTree(className + @"\DefaultIcon", false);
                }
            }
        }

        private static RegistryKey OpenClassesRoot(RegistrationType registrationType)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot,
                registrationType == RegistrationType.OS64Bit ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        /// <summary>
        /// The COM class id: the type's GUID; a runtime that gives none (Mono, for a type without a
        /// Guid attribute) gets one made from the type's and assembly's names.
        /// </summary>
        private static string Clsid(Type type)
        {
            var guid = type.GUID;
            if (guid == Guid.Empty)
            {
                using (var md5 = MD5.Create())
                    guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(type.FullName + ", " + type.Assembly.GetName().Name)));
            }
            return guid.ToString("B").ToUpperInvariant();
        }

        private static string HandlerName(ISharpShellServer server)
        {
            // This stub knows only icon handlers and throws NotSupportedException for any other
            // server, unlike SharpShell, which also registers its other server kinds such as
            // context menu and property sheet handlers.
            if (server is SharpIconHandler.SharpIconHandler)
                return "IconHandler";
            throw new NotSupportedException(server.GetType().FullName + " is no kind of shell extension known here.");
        }

        /// <summary>
        /// The classes of the server's extensions. An extension without a class gets
        /// "<extension>_auto_file" when registering and is skipped when unregistering.
        /// </summary>
        private static string[] ClassNames(ISharpShellServer server, RegistryKey root, bool create)
        {
            var extensions = server.GetType().GetCustomAttributes(typeof(COMServerAssociationAttribute), true)
                .Cast<COMServerAssociationAttribute>()
                .Where(a => a.AssociationType == AssociationType.ClassOfExtension)
                .SelectMany(a => a.Associations);
            return extensions.Select(extension =>
            {
                using (var extensionKey = create ? root.CreateSubKey(extension) : root.OpenSubKey(extension))
                {
                    var className = extensionKey?.GetValue("") as string;
                    if (string.IsNullOrEmpty(className) && create)
                    {
                        className = extension.TrimStart('.') + "_auto_file";
                        extensionKey.SetValue("", className);
                    }
                    return className;
                }
            }).Where(c => !string.IsNullOrEmpty(c)).ToArray();
        }
    }
}
