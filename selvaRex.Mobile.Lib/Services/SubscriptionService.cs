/*
 * Typed client for the subscription endpoints. Each method forwards to the HttpClient extension
 * methods TryPostAsync or TryGetAsync with a relative route and returns their Response wrapper. No
 * state is held beyond the injected HttpClient. Relative routes are resolved against the client's
 * BaseAddress.
 */
using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.Services;
public class SubscriptionService(HttpClient httpClient)
{
    public Task<Response<SubscriptionCheckResponse>> CheckLogin(LoginModel login, CancellationToken cancellationToken = default)
       => httpClient.TryPostAsync<LoginModel, SubscriptionCheckResponse>($"checklogin", login, cancellationToken);

    public Task<Response<CheckEmailResponseArgs>> CheckParentLogin(ParentLogin login, CancellationToken cancellationToken = default)
        => httpClient.TryPostAsync<ParentLogin, CheckEmailResponseArgs>($"checkparentlogin", login, cancellationToken);

    public Task<Response<CheckMassarCodeResponseArgs>> CheckStudentLogin(StudentLogin login, CancellationToken cancellationToken = default)
        => httpClient.TryPostAsync<StudentLogin, CheckMassarCodeResponseArgs>($"checkstudentlogin", login, cancellationToken);

    public Task<Response<SubscibeResponse>> Subscribe(SubscribeRequest request, CancellationToken cancellationToken = default)
        => httpClient.TryPostAsync<SubscribeRequest, SubscibeResponse>($"subscribe", request, cancellationToken);

    /// <summary>
    /// The Guid is interpolated with its default ToString, so the route is deletesubscription/
    /// followed by the hyphenated 36-character form. This differs from the 32-digit form used for
    /// storage folder names.
    /// </summary>
    public Task<Response> DeleteSubscription(Guid subscriptionId, CancellationToken cancellationToken = default)
        => httpClient.TryPostAsync($"deletesubscription/{subscriptionId}", cancellationToken);

    /// <summary>
    /// Sends the whole array of subscription ids as the request body in a single call.
    /// </summary>
    public Task<Response> CheckSubscriptions(Guid[] subscriptions, CancellationToken cancellationToken = default)
        => httpClient.TryPostAsync($"checksubscriptions", subscriptions, cancellationToken);

    public Task<Response<SubscibeResponse>> GetSub(CancellationToken cancellationToken = default)
        => httpClient.TryGetAsync<SubscibeResponse>($"getsub", cancellationToken);

    /// <summary>
    /// Like DeleteSubscription, the id travels in the route rather than the body.
    /// </summary>
    public Task<Response<SubscriptionInfoResponse>> GetSubInfo(Guid sub, CancellationToken cancellationToken = default)
        => httpClient.TryGetAsync<SubscriptionInfoResponse>($"getsubinfo/{sub}", cancellationToken);

    public Task<Response<string>> GetPWD(CancellationToken cancellationToken = default)
        => httpClient.TryGetAsync<string>($"getpwd", cancellationToken);

    public Task<Response> ChangePWD(ChangePWDRequest model, CancellationToken cancellationToken = default)
        => httpClient.TryPostAsync($"changepwd", model, cancellationToken);
}
