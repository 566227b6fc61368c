/*
 * Declares four outcomes valued 0 to 3, from Ok through Error.
 */
namespace selvaRex.Mobile.Loader;
public enum AppUpdateResult
{
    Ok,
    UpdateFromStoreRequired,
    LibUpdated,
    Error
}
