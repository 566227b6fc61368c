/*
 * Immutable description of a device's identity, hardware, OS and form factor.
 */
namespace selvaRex.Mobile.Lib.Models
{

    public record DeviceInfo(string Id, string Model, string Manufacturer, string Name,
       string OSVersion, string Idiom, string Platform, bool IsVirtual);
}
