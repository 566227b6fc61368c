/*
 * Plain records for client links, a map location, and the token pairs used at sign-in and refresh.
 * Only Location has logic, reading a coordinate pair from text.
 */
namespace selvaRex.Mobile.Lib.Models;

public record ClientInfo(string? WebSiteUrl, string? FacebookPageUrl, string? InstagramPageUrl, string? YoutubeChannelUrl, string? OnLinePaymentLink, Location? Location, Language Contact);

public record Location(double Latitude, double Longitude)
{
    /// <summary>
    /// Reads "latitude,longitude" (invariant culture); null when the text is not of that form.
    /// </summary>
    public static Location? Parse(string? value)
    {
        // Splits on a comma or a semicolon, so "36.8;10.2" and "36.8, 10.2" both give (36.8,
        // 10.2). A null value leaves parts null, and "1,2,3" has three parts; both return null.
        var parts = value?.Split(',', ';');
        if (parts?.Length == 2
            && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
            && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
            return new Location(lat, lng);
        return null;
    }
}

public record AuthenticationResult(bool Success, string? Token, string? RefreshToken);

public record RefreshTokenRequest(string? AccessToken, string? RefreshToken);
