/*
 * A serializable set of four device kinds, numbered from zero in declaration order.
 */
namespace Truck.Model.Configuration
{

  using System;

  [Serializable]
  public enum DeviceType
  {
    XT,
    PC,
    TB,
    MPC,
  }
}
