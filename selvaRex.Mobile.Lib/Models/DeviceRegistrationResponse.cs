/*
 * Response records for device registration, each carrying queue, client and settings data; only
 * the registration and check responses also return Id, Token and RefreshToken.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public record DeviceRegistrationResponse(
        Guid? Id,
        string? Token,
        string RefreshToken,
        QueueInfo? QueueInfo,
        ClientInfo ClientInfo,
        IEnumerable<ClientSettings> Settings,
        Guid[] Subs);

    public record RegistrationInfoResponse(
        QueueInfo? QueueInfo,
        ClientInfo ClientInfo,
        IEnumerable<ClientSettings> Settings,
        Guid[]? Subs);

    /// <summary>
    /// Unlike the registration response's non-nullable Subs, this returns an optional array named
    /// SubsToDelete.
    /// </summary>
    public record CheckRegistrationResponse(
        Guid? Id,
        string? Token,
        string RefreshToken,
        QueueInfo? QueueInfo,
        ClientInfo ClientInfo,
        IEnumerable<ClientSettings> Settings,
        Guid[]? SubsToDelete);
}
