/*
 * Regex checks for dotted IPv4 addresses and subnet masks, exposed as string extensions.
 */
using System.Text.RegularExpressions;

namespace Truck.Unity
{
    public static class NetworkValidators
    {
        /// <summary>
        /// Each octet is 0 to 255 written in one to three digits, so "010" is accepted.
        /// </summary>
        public static string IpAddressPattern => @"^((25[0-5]|2[0-4][0-9]|[0-1][0-9]{2}|[0-9][0-9]|[0-9])\.){3}((25[0-5]|2[0-4][0-9]|[0-1][0-9]{2}|[0-9][0-9]|[0-9])){1}$";
        public static string SubnetMaskPattern => @"^((((?:0|00|000)\.){3}(?:0|00|000){1})|((254|252|248|240|224|192|128|0|00|000)\.(0|00|000)\.(0|00|000)\.(0|00|000)$|^(255\.(254|252|248|240|224|192|128|0|00|000)\.(0|00|000)\.(0|00|000)$|^(255\.255\.(254|252|248|240|224|192|128|0|00|000)\.(0|00|000))$|^(255\.255\.255\.(254|252|248|240|224|192|128|0|00|000)))))$";

        public static bool IsValidIpAddress(this string ipAddress, bool checkZeros = false)
        {
            var ipRegex = new Regex(IpAddressPattern);
            return ipRegex.Match(ipAddress).Success;
        }

        public static bool IsValidMask(this string mask)
        {
            var maskRegex = new Regex(SubnetMaskPattern);
            return maskRegex.Match(mask).Success;
        }
    }
}
