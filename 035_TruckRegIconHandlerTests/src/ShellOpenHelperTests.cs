using System;
using System.IO;
using Microsoft.Win32;
using NUnit.Framework;

namespace Truck.RegIconHandler.Tests
{
    /// <summary>
    /// 002's Main maps .tm files to TruckManager.exe in its own folder.
    /// </summary>
    [TestFixture]
    public class ShellOpenHelperTests
    {
        private const string UserChoice = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.tm\UserChoice";
        private readonly RegistryScratch _scratch = new RegistryScratch();
        private string _oldDirectory;

        [SetUp]
        public void SetUp()
        {
            _oldDirectory = Environment.CurrentDirectory;
            // The expected exe path is in the test directory. With the current directory moved to
            // the temp folder, a path taken from it would not match.
            Environment.CurrentDirectory = Path.GetTempPath();
            _scratch.Expect(Registry.ClassesRoot, ".tm");
            _scratch.Expect(Registry.ClassesRoot, @"Applications\Truck.Main.exe\shell\open\command");
            _scratch.Expect(Registry.CurrentUser, UserChoice);
        }

        [TearDown]
        public void TearDown()
        {
            _scratch.CleanUp();
            Environment.CurrentDirectory = _oldDirectory;
        }

        [Test]
        public void WritesTheTmAssociation()
        {
            RegistryScratch.RunMain("Truck.TMConfigFileShellOpenHelper");

            Assert.AreEqual("Truck.Main.exe", Registry.GetValue(@"HKEY_CLASSES_ROOT\.tm", "", null));
            var exe = Path.Combine(TestContext.CurrentContext.TestDirectory, "TruckManager.exe");
            // Both the exe path and %1 are quoted, so paths with spaces stay one argument each.
            Assert.AreEqual("\"" + exe + "\" \"%1\"",
                Registry.GetValue(@"HKEY_CLASSES_ROOT\Applications\Truck.Main.exe\shell\open\command", "", null));
            // The per-user UserChoice Progid points at the same Applications entry as the class
            // key.
            Assert.AreEqual(@"Applications\Truck.Main.exe", Registry.GetValue(@"HKEY_CURRENT_USER\" + UserChoice, "Progid", null));
        }
    }
}
