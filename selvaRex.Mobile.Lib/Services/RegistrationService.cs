/*
 * Exposes the device-registration endpoints as one method each over an injected HttpClient. Each
 * method builds a relative route and delegates to the HttpServicesExtensions Try helpers, so every
 * call returns a Response instead of throwing. The routes are relative, so the client's
 * BaseAddress decides which server is called.
 */
namespace selvaRex.Mobile.Lib.Services;

public class RegistrationService
{
    private readonly HttpClient httpClient;

    public RegistrationService(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }
    
    public async Task<Response<DeviceRegistrationResponse>> RegisterDevice(DeviceRegistrationRequest value, CancellationToken cancellationToken = default)
    {
        var route = "register";
        return await httpClient.TryPostAsync<DeviceRegistrationRequest, DeviceRegistrationResponse>(route, value, cancellationToken);
    }

    public async Task<Response> UpdateFCMToken(Guid id, string token, CancellationToken cancellationToken = default)
    {
        var route = $"updatefcmtoken/{id}";
        // Only the token goes in the body; the registration id travels in the route.
        return await httpClient.TryPostAsync(route, new UpdateFCMTokenRequest(token), cancellationToken);
    }

    public async Task<Response<CheckRegistrationResponse>> CheckDevice(CheckRegistrationRequest value, CancellationToken cancellationToken = default)
    {
        var route = "Check";
        return await httpClient.TryPostAsync<CheckRegistrationRequest, CheckRegistrationResponse>(route, value, cancellationToken);
    }

    public async Task<Response> CheckAuthorization(Guid id, CancellationToken cancellationToken = default)
    {
        var route = $"checkauthorization/{id}";
        // A GET whose JSON boolean reply becomes the result through TryGetAsync; a non-success
        // status comes back as an error carrying the exception message.
        return await httpClient.TryGetAsync(route, cancellationToken);
    }

    public async Task<Response<RegistrationInfoResponse>> RegistrationInfo(Guid id, CancellationToken cancellationToken = default)
    {
        var route = $"registrationinfo/{id}";
        return await httpClient.TryGetAsync<RegistrationInfoResponse>(route, cancellationToken);
    }

    public async Task<Response<AuthenticationResult>> RefreshToken(RefreshTokenRequest value, CancellationToken cancellationToken = default)
    {
        var route = "refreshtoken";
        return await httpClient.TryPostAsync<RefreshTokenRequest, AuthenticationResult>(route, value, cancellationToken);
    }

    internal async Task<Response> CheckInitialization(Guid reg, CancellationToken cancellationToken = default)
    {
        var route = $"checkinitialization/{reg}";
        // A PUT with no body; success is decided only by the status code.
        return await httpClient.TryPutAsync(route, cancellationToken);
    }
}
