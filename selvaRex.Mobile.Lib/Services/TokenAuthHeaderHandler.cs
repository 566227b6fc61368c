/*
 * Outgoing HTTP handler that stamps each request with the bearer token and, when a current
 * subscription is known, an x-sub header, then passes the request down the pipeline. The token
 * travels in a Polly execution context attached to the request; the handler creates that context
 * from ITokenProvider only when the request has none. A copy of the request is made before sending
 * and is sent once if the first attempt throws ObjectDisposedException.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Polly;

namespace selvaRex.Mobile.Lib.Services;

public class TokenAuthHeaderHandler : DelegatingHandler
{
    private const string TokenRetrieval = "TokenRetrieval";
    private const string TokenKey = "TokenKey";
    private readonly ITokenProvider tokenProvider;
    private readonly IServiceProvider serviceProvider;

    public TokenAuthHeaderHandler(ITokenProvider tokenProvider, IServiceProvider serviceProvider)
        : base()
    {
        this.tokenProvider = tokenProvider;
        this.serviceProvider = serviceProvider;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var policyExecutionContext = request.GetPolicyExecutionContext();
        // A non-empty context already on the request is reused as it is, so it must hold a Token
        // under TokenKey or the lookup and cast below throw.
        if (policyExecutionContext is null || policyExecutionContext.Count == 0)
        {
            policyExecutionContext = new Context(TokenRetrieval, new Dictionary<string, object>() { { TokenKey, tokenProvider.GetToken() } });
            request.SetPolicyExecutionContext(policyExecutionContext);
        }

        var token = (Token)policyExecutionContext[TokenKey];
        request.Headers.Authorization = new AuthenticationHeaderValue(token.Scheme, token.AccessToken);
        // Session is resolved on every send, so the header follows whichever subscription is
        // current at that moment. When no Session is registered or it has no subscription, no
        // x-sub header is added.
        var session = serviceProvider.GetService<Session>();
        if (session is not null && session.CurrentSubscription is not null)
        {
            request.Headers.Add("x-sub", session.CurrentSubscription.Id.ToString());
        }

        // Copied after the headers are set, so the clone carries Authorization and x-sub too.
        var requestClone = await CloneHttpRequestMessageAsync(request);
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        catch (ObjectDisposedException)
        {
            return await base.SendAsync(requestClone, cancellationToken);
        }
        catch (Exception ex)
        {
            Debugger.Break();
            throw ex;
        }
    }

    private static async Task<HttpRequestMessage> CloneHttpRequestMessageAsync(HttpRequestMessage req)
    {
        var clone = new HttpRequestMessage(req.Method, req.RequestUri);
        var ms = new MemoryStream();

        if (req.Content is not null)
        {
            // Buffering first lets the content be read for the copy and still be sent by the
            // original request.
            await req.Content.LoadIntoBufferAsync().ConfigureAwait(false);
            await req.Content.CopyToAsync(ms).ConfigureAwait(false);
            ms.Position = 0;
            clone.Content = new StreamContent(ms);

            foreach (var h in req.Content.Headers)
                clone.Content.Headers.Add(h.Key, h.Value);
        }

        clone.Version = req.Version;

        foreach (KeyValuePair<string, object> option in req.Options)
            clone.Options.Set(new HttpRequestOptionsKey<object>(option.Key), option.Value);

        foreach (var header in req.Headers)
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);

        return clone;
    }
}
