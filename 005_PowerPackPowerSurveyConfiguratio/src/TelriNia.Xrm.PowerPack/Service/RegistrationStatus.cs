/*
 * Two registration states; Unregistered has value 0, also the enum's default.
 */
namespace TelriNia.Xrm.PowerPack.Service
{
    public enum RegistrationStatus
    {
        Unregistered,
        Registered
    }
}
