/*
 * Three device source values, with Manual fixed at zero and the others following.
 */
namespace Truck.Model.Configuration
{
  public enum DeviceSourceType
  {
    Manual=0,
    Reach,
    Discovery
  }
}
