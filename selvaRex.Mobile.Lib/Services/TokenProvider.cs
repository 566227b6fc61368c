/*
 * Supplies the bearer token, reading it once from Preferences and caching it in memory.
 * RefreshTokenAsync exchanges the current pair through RegistrationService and, on success,
 * replaces both the cache and the stored values.
 */
using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.Services;

public class TokenProvider : ITokenProvider
{
    private readonly RegistrationService service;
    public TokenProvider(RegistrationService service)
    {
        this.service = service;
    }

    private Token token;
    public Token GetToken()
    {
        // Missing preferences give empty strings, and that empty token stays cached until a
        // refresh succeeds.
        if (this.token is null)
        {
            var tk = Preferences.Get("access-token", string.Empty);
            var rtk = Preferences.Get("access-refresh-token", string.Empty);
            token = new Token()
            {
                Scheme = "Bearer",
                AccessToken = tk,
                RefreshToken = rtk
            };
        }
        return token;
    }

    public async Task<string> RefreshTokenAsync()
    {
        try
        {
            var token = GetToken();
            var rsp = await service.RefreshToken(new RefreshTokenRequest(token.AccessToken, token.RefreshToken));
            if (rsp is not null && rsp.Ok && rsp.Value.Success)
            {
                // A new Token object is assigned, so Token instances handed out earlier keep their
                // old strings.
                this.token = new Token()
                {
                    Scheme = "Bearer",
                    AccessToken = rsp.Value.Token,
                    RefreshToken = rsp.Value.RefreshToken
                };
                Preferences.Set("access-token", rsp.Value.Token);
                Preferences.Set("access-refresh-token", rsp.Value.RefreshToken);
                return rsp.Value.Token;
            }
        }
        catch (Exception) { }
        // Any failed response or thrown exception ends here with an empty string.
        return string.Empty;
    }
}

public class Token
{
    public string Scheme { get; set; }
    public string AccessToken { get; set; }
    public string? RefreshToken { get; set; }
}
