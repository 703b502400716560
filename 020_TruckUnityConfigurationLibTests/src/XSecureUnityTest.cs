using NUnit.Framework;

namespace Truck.Unity.Configuration.Lib.Tests
{
    [TestFixture]
    public class XSecureUnityTest
    {
        /// <summary>
        /// No licence library is installed here, so the check must refuse and report it.
        /// </summary>
        [Test]
        public void CheckLicenseRefusesWithoutLicenceLibrary()
        {
            bool? reported = null;
            XSecureUnity.instance.KeyValidateEvt += b => reported = b;

            Assert.IsFalse(XSecureUnity.instance.CheckLicense());
            Assert.AreEqual(false, reported);
            Assert.AreEqual(KeyTypeEnum.Unregist, XSecureUnity.instance.KeyType);
            Assert.AreEqual(0, XSecureUnity.instance.MaxXTNumber);
        }
    }
}
