/*
 * Unit tests pin down how the string extension IsValidIpAddress treats dotted addresses when its
 * argument is false or true, and check that RecursiveUnZipFile reports an archive that collides
 * with an installed file.
 */
using System.IO;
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
			// With false, octets with leading zeros such as "008" or "000" still pass, as long as
			// each is at most 255.
			Assert.IsTrue (ipAddress.IsValidIpAddress (false));
		}

		[Test]
		[TestCase ("")]
		[TestCase (".0.0.0")]
		[TestCase ("0000.1.1.1")]
		[TestCase ("256.200.200.200")]
		[TestCase ("300.0.0.0")]
		public void IsValidIpAddressFailWithoutCheckZeroTest(string ipAddress)
		{
			// Empty input, a missing first octet, a four-digit octet and values above 255 must all
			// be rejected.
			Assert.IsFalse (ipAddress.IsValidIpAddress (false));
		}

		[Test]
		[TestCase ("")]
		public void IsValidIpAddressFailsWithCheckZeroTest(string ipAddress)
		{
			Assert.IsFalse (ipAddress.IsValidIpAddress (true));
		}

		[Test]
		[TestCase ("127.0.0.1")]
		[TestCase ("255.255.255.0")]
		public void IsValidIpAddressSuccessWithCheckZeroTest(string ipAddress)
		{
			Assert.IsTrue (ipAddress.IsValidIpAddress (true));
		}

		/// <summary>
		/// A plug-in archive that can't be unpacked over the files already there is reported as
		/// failed, and removed so that the next pass doesn't stop at it again.
		/// </summary>
		[Test]
		public void RecursiveUnZipFileReportsAFailedArchive()
		{
			// A random folder under the temp path keeps runs apart, and the finally block removes
			// it even when an assertion fails.
			string root = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
			string plugins = Path.Combine (root, "Plugins");
			string source = Path.Combine (root, "source");
			Directory.CreateDirectory (plugins);
			Directory.CreateDirectory (source);
			try
			{
				File.WriteAllText (Path.Combine (source, "plugin.dll"), "new");
				// Both folders hold plugin.dll, so unpacking the archive into Plugins meets the
				// installed copy.
				File.WriteAllText (Path.Combine (plugins, "plugin.dll"), "installed");
				string zip = Path.Combine (plugins, "update.zip");
				Assert.IsTrue (source.ZipFile (zip));

				Assert.IsFalse (Extension.RecursiveUnZipFile (plugins, out string message));
				Assert.IsFalse (File.Exists (zip));
			}
			finally
			{
				Directory.Delete (root, true);
			}
		}
	}
}
