/*
 * Supplies the current token and refreshes it asynchronously, yielding a nullable string.
 */
namespace selvaRex.Mobile.Lib.Services;

public interface ITokenProvider
{
    public Token GetToken();
    Task<string?> RefreshTokenAsync();
}
