/*
 * Holds one network interface entry for the wizard. Each instance gets a new random Guid when
 * constructed, and the public setter can overwrite it.
 */
namespace Truck.Model.Configuration.Wizard
{
  using System;

  public class WizardEthernetModel
  {
    public WizardEthernetModel()
    {
      this.GUID = Guid.NewGuid();
    }

    public Guid GUID { get; set; }
    public string LanName { get; set; }
    public string IPAddress { get; set; }
    public string SubnetMask { get; set; }
    public string GatewayMask { get; set; }
    public string MacAddress { get; set; }
    public int Lannum { get; set; }
  }
}
