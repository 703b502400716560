using System;
using System.IO;
using Microsoft.Win32;
using NUnit.Framework;

namespace Truck.RegIconHandler.Tests
{
    /// <summary>
    /// 012's Main registers Truck.IconHandler.dll from its own folder through SharpShell (the
    /// stand-in) into Mono's registry, and "unreg" removes it again.
    /// </summary>
    [TestFixture]
    public class RegIconHandlerTests
    {
        private readonly RegistryScratch _scratch = new RegistryScratch();
        private string _oldDirectory;

        [SetUp]
        public void SetUp()
        {
            _oldDirectory = Environment.CurrentDirectory;
            // The handler DLL comes from the program's own folder. Moving the current directory to
            // the temp folder keeps a lookup through the current directory from passing by chance.
            Environment.CurrentDirectory = Path.GetTempPath();
            _scratch.Expect(Registry.ClassesRoot, "CLSID");
            _scratch.Expect(Registry.ClassesRoot, ".cnf");
            _scratch.Expect(Registry.ClassesRoot, @"cnf_auto_file\ShellEx\IconHandler");
            _scratch.Expect(Registry.ClassesRoot, @"cnf_auto_file\DefaultIcon");
        }

        [TearDown]
        public void TearDown()
        {
            // Unregistering here also covers a test that failed before its own "UNREG", and it
            // runs before CleanUp.
            RegistryScratch.RunMain("Truck.RegIconHandler", "unreg");
            _scratch.CleanUp();
            Environment.CurrentDirectory = _oldDirectory;
        }

        [Test]
        public void RegisterThenUnregister()
        {
            RegistryScratch.RunMain("Truck.RegIconHandler");

            // The class name is read back from .cnf rather than assumed.
            var className = (string)Registry.GetValue(@"HKEY_CLASSES_ROOT\.cnf", "", null);
            var clsid = (string)Registry.GetValue(@"HKEY_CLASSES_ROOT\" + className + @"\ShellEx\IconHandler", "", null);
            Assert.IsNotNull(clsid);

            // This upper-case call, with the lower-case one in TearDown, relies on the argument
            // being taken without regard to case.
            RegistryScratch.RunMain("Truck.RegIconHandler", "UNREG");

            Assert.IsNull(Registry.ClassesRoot.OpenSubKey(className + @"\ShellEx\IconHandler"));
        }
    }
}
