using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Lib.Common {
  public static class UrlConnectionCheck {
    /// <summary>
    /// Checks in order: a usable network interface, then a 300 ms ping, then an HTTP request. The
    /// host must be an IP literal, because IPAddress.Parse throws on a name and nothing here
    /// catches it.
    /// </summary>
    public static bool IsUrlCanBeAccess(string url) {
      if (!IsNetworkAvailable(0))
        return false;

      Ping myPing = new Ping();
      PingReply reply = myPing.Send(IPAddress.Parse(new Uri(url).Host), 300);

      // Only a non-success reply fails. A null reply goes on to the HTTP check.
      if (reply != null && reply.Status != IPStatus.Success) {
        return false;
      }

      if (!RemoteFileExists(url)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// A minimumSpeed of 0 accepts any speed. Returns true at the first interface that is up and
    /// not loopback, tunnel or "virtual".
    /// </summary>
    private static bool IsNetworkAvailable(long minimumSpeed) {
      //check the connection is available or not
      if (NetworkInterface.GetIsNetworkAvailable() == false)
        return false;

      foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()) {
        //it mean the current interface  is not connected any network and therefore cannot be transmit or receive data
        if (ni.OperationalStatus != OperationalStatus.Up)
          continue;

        //to filter the loopback and tunnel interface because this can be take network speed permanently
        if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback || ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
          continue;

        if (ni.Speed < minimumSpeed)
          continue;

        //filter the virtual adapter
        if (ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0 || ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0)
          continue;

        //extra check since Win 8 returns the Loopback Adapter as up.
        if (ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
          continue;

        return true;
      }

      return false;
    }

    /// <summary>
    /// 1 s timeout. Any exception, including the WebException thrown for error status codes, gives
    /// false, as does a response that is not HTTP.
    /// </summary>
    private static bool RemoteFileExists(string url) {
      try {
        WebRequest request = WebRequest.Create(url);
        request.Timeout = 1000;
        using (WebResponse response = request.GetResponse()) {
          var httpResponse = response as HttpWebResponse;
          return httpResponse != null && httpResponse.StatusCode == HttpStatusCode.OK;
        }
      }
      catch {
        return false;
      }
    }
  }
}
