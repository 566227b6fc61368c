/*
 * Supplies the app's fixed settings through IAppSettings; every value is a constant except the API
 * base URL, which an environment variable can override.
 */
namespace selvaRex.Mobile;

public class AppSettings : IAppSettings
{
    public string ApplicationName => "selvaRex Mobile";
    public string Logo => "";

    public string EmailAddress => "contact@school.example";

    public string ApplicationId => "YOUR_APPLICATION_ID";

    public string AppleStoreId => "YOUR_APPLE_STORE_ID";

    /// <summary>
    /// Mirrors ApplicationId, so both properties always return the same value.
    /// </summary>
    public string OldApplicationId => ApplicationId;

    /// <summary>
    /// The environment variable wins whenever it is set; the built-in URL is used only when it is
    /// unset.
    /// </summary>
    public string ApiServiceBaseURL => Environment.GetEnvironmentVariable("SELVAREX_API_URL") ?? "https://api.school.example";

    public int? ApiServicePort => null;

    public string ApiKey => "YOUR_API_KEY";

    public int? ServiceLifetime => null;
    
    public string ClientName => "Example Institution";
}
