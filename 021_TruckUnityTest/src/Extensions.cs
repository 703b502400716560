using Truck.Unity;
using NUnit.Framework;

namespace Truck.Unity.Test
{
	[TestFixture]
	public class Extensions
	{
		[Test]
		[TestCase ("127.0.0.1")]
		[TestCase ("255.255.255.0")]
		[TestCase ("0.0.0.0")]
		[TestCase ("0.00.000.0")]
		[TestCase ("8.08.008.010")]
		[TestCase ("180.080.80.000")]
		public void IsValidIpAddressSuccessWithoutCheckZeroTest(string ipAddress)
		{
			Assert.IsTrue (ipAddress.IsValidIpAddress (false));
		}

		/// <summary>
		/// Rejected inputs cover an empty string, a missing octet, four digits in one octet, and
		/// values above 255.
		/// </summary>
		[Test]
		[TestCase ("")]
		[TestCase (".0.0.0")]
		[TestCase ("0000.1.1.1")]
		[TestCase ("256.200.200.200")]
		[TestCase ("300.0.0.0")]
		public void IsValidIpAddressFailWithoutCheckZeroTest(string ipAddress)
		{
			Assert.IsFalse (ipAddress.IsValidIpAddress (false));
		}

		[Test]
		[TestCase ("")]
		public void IsValidIpAddressFailsWithCheckZeroTest(string ipAddress)
		{
			Assert.IsFalse (ipAddress.IsValidIpAddress (true));
		}

		/// <summary>
		/// With the zero check on, only addresses with nonzero leading octets are asserted to pass.
		/// </summary>
		[Test]
		[TestCase ("127.0.0.1")]
		[TestCase ("255.255.255.0")]
		public void IsValidIpAddressSuccessWithCheckZeroTest(string ipAddress)
		{
			Assert.IsTrue (ipAddress.IsValidIpAddress (true));
		}
	}
}
