/*
 * Asks the server whether a newer plugins version exists. It sends this library's assembly version
 * and the app version from VersionTracking to "checkupdate" and compares the reply with the local
 * assembly version. A failed or missing reply returns false, and so does any exception.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using selvaRex.Mobile.Abstractions;

namespace selvaRex.Mobile.Lib.Services;

public sealed class CheckForUpdateService
{
    private readonly HttpClient httpClient;

    public CheckForUpdateService(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }

    public async Task<bool> UpdateAvailable(CancellationToken cancellationToken = default)
    {
        try
        {
            var pluginsVersion = typeof(LibImpl).Assembly.GetName().Version;
            // new Version throws on a string it cannot parse, and the catch below turns that into
            // false.
            var platformVersion = new Version(Microsoft.Maui.ApplicationModel.VersionTracking.CurrentVersion);
            var request = new UpdateInfoRequest(Guid.Empty, platformVersion, pluginsVersion);

            var result = await this.httpClient.TryPostAsync<UpdateInfoRequest, UpdateInfoResponse>("checkupdate", request, cancellationToken);

            var updateAvailable = false;
            if (result != null && result.Ok)
            {
                // This is true only when the server reports a higher version. Local 1.2 against
                // 1.3 gives true, and equal versions give false. With a null Value the comparison
                // is against null and gives false.
                updateAvailable = pluginsVersion < result.Value?.PluginsVersion;
            }

            return updateAvailable;
        }
        catch
        {
            return false;
        }
    }
}
