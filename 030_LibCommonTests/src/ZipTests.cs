using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Lib.Common;
using NUnit.Framework;

namespace Lib.Common.Tests
{
    [TestFixture]
    public class ZipTests
    {
        /// <summary>
        /// Folder contents go in relative to the folder and a single file goes in under its name.
        /// </summary>
        [Test]
        public void CreateZipUnzipsToInput()
        {
            // A random folder under temp keeps test runs apart. The finally removes it.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string folder = Path.Combine(root, "folder");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "first");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "second");
            string single = Path.Combine(root, "c.txt");
            File.WriteAllText(single, "third");
            string zipPath = Path.Combine(root, "out.zip");
            string extracted = Path.Combine(root, "extracted");

            try
            {
                // The folder's own name does not appear in the archive: a.txt lands at the archive
                // root.
                Zip.CreateZip(new List<string> { folder }, new List<string> { single }, zipPath);
                ZipFile.ExtractToDirectory(zipPath, extracted);

                Assert.AreEqual("first", File.ReadAllText(Path.Combine(extracted, "a.txt")));
                Assert.AreEqual("second", File.ReadAllText(Path.Combine(extracted, "sub", "b.txt")));
                Assert.AreEqual("third", File.ReadAllText(Path.Combine(extracted, "c.txt")));
                // Exactly three files shows nothing beyond the inputs went into the archive.
                Assert.AreEqual(3, Directory.GetFiles(extracted, "*", SearchOption.AllDirectories).Length);
            }
            finally
            {
                // Recursive delete also removes the zip and the extracted files.
                Directory.Delete(root, true);
            }
        }
    }
}
