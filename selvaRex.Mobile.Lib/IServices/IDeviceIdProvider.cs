/*
 * Abstraction for obtaining a device identifier and an installation identifier.
 */
namespace selvaRex.Mobile.Lib.IServices;

public interface IDeviceIdProvider
{
    string GetDeviceId();
    string GetInstallationId();
}
