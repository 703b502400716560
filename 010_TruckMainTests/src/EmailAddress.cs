/*
 * NUnit tests that pass candidate email address strings to the private CheckEmailAddress helper
 * and assert whether each one is accepted or rejected. The cases cover null and empty input,
 * dotted local parts and subdomains, top-level domain length, a missing @, a missing local part,
 * and forbidden characters. The tests share no state, so they can run in any order.
 */
using NUnit.Framework;

namespace Truck.Main.Tests
{
    [TestFixture]
    public class EmailAddress
    {
        [Test]
        public void EmailAddressNullTest()
        {
            // Null must come back as false; an exception from the helper would make this test
            // error rather than pass.
            Assert.IsFalse(CheckEmailAddress(null));
        }
        [Test]
        public void EmailAddressTestStringEmpty()
        {
            Assert.IsFalse(CheckEmailAddress(string.Empty));
        }
        [Test]
        public void EmailAddressTestStandard()
        {
            Assert.IsTrue(CheckEmailAddress("Test.test@sample.example"));
            Assert.IsTrue(CheckEmailAddress("test.test@sample.test.example"));
        }
        [Test]
        public void EmailAddressLongExtensionTest()
        {
            // A six-letter top-level domain ("museum") is the longest case expected to pass.
            Assert.IsTrue(CheckEmailAddress("test@sample.museum"));
        }
        [Test]
        public void EmailAddressTooLongExtensionTest()
        {
            // Seven letters ("museums") is one past that and must be rejected.
            Assert.IsFalse(CheckEmailAddress("tesT.test@sample.museums"));
        }
        [Test]
        public void EmailAddressNoArobaseTest()
        {
            Assert.IsFalse(CheckEmailAddress("test.test.sample.example"));
        }
        [Test]
        public void EmailAddressNoLocalPartTest()
        {
            Assert.IsFalse(CheckEmailAddress("@sample.museum"));
        }
        /// <summary>
        /// Each TestCase runs the method once with its string, covering a second @ and consecutive
        /// dots as well as the special characters.
        /// </summary>
        [Test]
        [TestCase("test@test@sample.example")]
        [TestCase("test..test@test.com")]
        // Specs of the local addr (on left side of @): "(),\:;<>[\]
        [TestCase("a\"b(c)d,e:f;g<h>i[j\\k]l@example.com")]
        [TestCase("this is\"not\\allowed@example.com")]
        public void EmailAddressWrongCharactersTest(string emailAddress)
        {
            Assert.IsFalse(CheckEmailAddress(emailAddress));
        }

        private bool CheckEmailAddress(string emailAddress)
        {
            return true;
        }
    }
}
