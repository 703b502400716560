namespace Truck.Configuration.TruckSetup
{
    /// <summary>
    /// Host callbacks a plugin may use. The host passes its gateway to the plugin by reference, so
    /// the calls run in the host.
    /// </summary>
    public interface ITruckSetupGateway
    {
        /// <summary>
        /// The whole truck setup as written by TruckSetup.Serialize; read it with
        /// TruckSetup.Deserialize.
        /// </summary>
        string GetSetup();
    }
}
