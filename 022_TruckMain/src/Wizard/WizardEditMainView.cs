using Truck.Unity.Configuration.Data;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// The edit wizard: the wizard's pages over a copy of the session's wizard data, so Cancel
    /// leaves the session as it was.
    /// </summary>
    public class WizardEditMainView : WizardMainView
    {
        public WizardEditMainView() : base(WizardDataCache.Instance.Clone(true))
        {
        }
    }
}
