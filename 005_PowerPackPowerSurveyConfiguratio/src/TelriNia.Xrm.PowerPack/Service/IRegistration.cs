namespace TelriNia.Xrm.PowerPack.Service
{
    /// <summary>
    /// What a PowerPack gives its PowerPackRegistration: its code, the record that keeps its key,
    /// and where progress and outcome are reported.
    /// </summary>
    public interface IRegistration
    {
        string PowerPackCode { get; }
        ConfigurationEntity ConfigKey { get; }
        void RegistrationMessage(string message);
        void RegistrationResponse(bool success, string message);
    }
}
