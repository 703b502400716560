/*
 * NUnit tests pass sample keyword files from an Inputs folder to the shared FtpClientHelper
 * instance and expect CheckKeywordsFileContent to accept the first group of cases and reject the
 * second.
 */
using NUnit.Framework;
using System;
using System.IO;

namespace Truck.Unity.Configuration.Lib.Tests
{
    [TestFixture]
    public class FTPClientHelperTest
    {
        [Test]
        [TestCase(@"Inputs\200Kwd.KWD")]
        [TestCase(@"Inputs\correct.KWD")]
        [TestCase(@"Inputs\only1kwd.KWD")]
        [TestCase(@"Inputs\onlyKwd.KWD")]
        [TestCase(@"Inputs\space.KWD")]
        public void CheckKeywordsFileContentSuccess(string filePath)
        {
            // The relative case path is joined to the app domain's base directory, so the input
            // files must sit beside the test binaries and the working directory does not matter.
            filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
            Assert.IsTrue(FtpClientHelper.Instance.CheckKeywordsFileContent(filePath));
        }

        [Test]
        [TestCase(@"Inputs\2twice.KWD")]
        [TestCase(@"Inputs\accent.KWD")]
        [TestCase(@"Inputs\empty.KWD")]
        [TestCase(@"Inputs\exclam.KWD")]
        [TestCase(@"Inputs\incorect.KWD")]
        [TestCase(@"Inputs\tooLong.KWD")]
        [TestCase(@"Inputs\tooLong2.KWD")]
        [TestCase(@"Inputs\tooMany.KWD")]
        public void CheckKeywordsFileContentError(string filePath)
        {
            filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
            // Every case in this group must return false.
            Assert.IsFalse(FtpClientHelper.Instance.CheckKeywordsFileContent(filePath));
        }
    }
}
