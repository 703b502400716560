using System;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using NUnit.Framework;

namespace Truck.RegIconHandler.Tests
{
    /// <summary>
    /// 009 picks the icon for a .cnf file from {InstallPath}\icon\file (InstallPath from HKLM);
    /// the shell's calls are the SharpShell stand-in's Load and Extract.
    /// </summary>
    [TestFixture]
    public class IconHandlerTests
    {
        private readonly RegistryScratch _scratch = new RegistryScratch();
        private string _installPath;

        /// <summary>
        /// On a 64-bit OS the value goes under Wow6432Node, where the 32-bit view of HKLM\SOFTWARE
        /// sees it on Windows.
        /// </summary>
        private static readonly string SettingsKey = Environment.Is64BitOperatingSystem
            ? @"SOFTWARE\Wow6432Node\TORBETOR Broadcast Equipment\Truck Manager\Settings"
            : @"SOFTWARE\TORBETOR Broadcast Equipment\Truck Manager\Settings";

        /// <summary>
        /// A 1x1 32-bit icon of one colour.
        /// </summary>
        private static void WriteIcon(string path, Color color)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new byte[] { 0, 0, 1, 0, 1, 0, 1, 1, 0, 0, 1, 0, 32, 0 });
                // 48 is the count of bytes written after this pair (a 40-byte header, 4 colour
                // bytes, 4 zero bytes). 22 is the count written up to here (14 + 4 + 4). Any
                // change to the writes below must change both.
                writer.Write(48); writer.Write(22);
                writer.Write(40); writer.Write(1); writer.Write(2); writer.Write((short)1); writer.Write((short)32);
                writer.Write(new byte[24]);
                // Pixels are stored blue, green, red, alpha. Alpha 255 keeps the colour exact for
                // ToArgb and sets it apart from the built-in icon, whose alpha the test expects to
                // be 0.
                writer.Write(new[] { color.B, color.G, color.R, (byte)255 });
                writer.Write(0);
            }
        }

        [SetUp]
        public void SetUp()
        {
            // A fresh Guid folder per test keeps runs apart. TearDown removes it with everything
            // under it.
            _installPath = Path.Combine(Path.GetTempPath(), "TruckIconHandlerTest-" + Guid.NewGuid().ToString("N"));
            var iconFolder = Path.Combine(_installPath, "icon", "file");
            Directory.CreateDirectory(iconFolder);
            // Two prefixes share the NR-R001 suffix, so the higher one, 2015 (red), has to win
            // over 2014 (blue).
            WriteIcon(Path.Combine(iconFolder, "2014NR-R001.ico"), Color.Blue);
            WriteIcon(Path.Combine(iconFolder, "2015NR-R001.ico"), Color.Red);
            WriteIcon(Path.Combine(iconFolder, "2016NR-R002.ico"), Color.Lime);
            _scratch.Expect(Registry.LocalMachine, SettingsKey);
            using (var settings = Registry.LocalMachine.CreateSubKey(SettingsKey))
                settings.SetValue("InstallPath", _installPath);
        }

        [TearDown]
        public void TearDown()
        {
            _scratch.CleanUp();
            Directory.Delete(_installPath, true);
        }

        private static Color IconOf(string fileName)
        {
            var handler = new IconHandler.IconHandler();
            // The .cnf file itself is never created; only its name changes between cases.
            handler.Load(Path.Combine(Path.GetTempPath(), fileName));
            using (var icon = handler.Extract(false, 32))
            using (var bitmap = icon.ToBitmap())
                return bitmap.GetPixel(0, 0);
        }

        [Test]
        public void PicksTheIconOfTheSuffixWithTheHighestPrefixElseTheBuiltInOne()
        {
            // "NR-R001" ends both 2014NR-R001 and 2015NR-R001, and 2015 is higher, giving red.
            // "R002" ends only 2016NR-R002, giving lime.
            Assert.AreEqual(Color.Red.ToArgb(), IconOf("NR-R001.cnf").ToArgb());
            Assert.AreEqual(Color.Lime.ToArgb(), IconOf("R002.cnf").ToArgb());
            // No icon file ends with R003: the built-in blank icon.
            Assert.AreEqual(0, IconOf("2015NR-R003.cnf").A);
        }
    }
}
