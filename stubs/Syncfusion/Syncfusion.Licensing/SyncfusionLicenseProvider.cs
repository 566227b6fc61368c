// Stand-in for the Syncfusion.Licensing package (not served here): accepts the call, nothing else.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    public static void RegisterLicense(string licenseKey) { }
}
