/*
 * Two wizard modes, with Edit at zero and New at one.
 */
namespace Truck.Model.Configuration.Wizard
{
    public enum WizardNum
    {
        Edit=0,
        New
    }
}
