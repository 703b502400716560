/*
 * Formats the version of the calling assembly as major.minor.build, each at least two digits.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Lib.Common {
  public static class VersionHelper {
    public static string GetVersionNumber() {
      Version version = Assembly.GetCallingAssembly().GetName().Version;
      string verMajor = version.Major.ToString("D2", NumberFormatInfo.InvariantInfo);
      string verMinor = version.Minor.ToString("D2", NumberFormatInfo.InvariantInfo);
      string verBuild = version.Build.ToString("D2", NumberFormatInfo.InvariantInfo);
      return String.Format("{0}.{1}.{2}", verMajor, verMinor, verBuild);
    }
  }
}
