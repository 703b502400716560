/*
 * Four panel values numbered from zero, with QuickStart first and None last.
 */
namespace Truck.Model.Configuration
{
  public enum InintRightPanelType
  {
    QuickStart=0,
    NewConfiguration,
    Association,
    None,
  }
}
