/*
 * Constant key names for stored values: session and registration, tokens, calendar, queue info,
 * device token, social and payment links, location, and the notification-permission flag. Every
 * reader and writer uses the same spelling.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public static class StorageKeys
    {
        public const string SessionId = "session";
        public const string Registration = "registration";

        public const string AccessToken = "access-token";
        public const string AccessRefreshToken = "access-refresh-token";

        public const string CalendarId = "calendar-id";


        public const string QueueInfo = "queue-info";
        public const string DeviceToken = "device-token";

        public const string WebSiteUrl = "web-site-url";
        public const string FacebookPageUrl = "facebook-page-url";
        public const string InstagramPageUrl = "instagram-page-url";
        public const string YoutubeChannelUrl = "youtube-channel-url";

        public const string Location = "location";
        public const string OnLinePaymentLink = "online-payment-link";

        /// <summary>
        /// Changing any string here makes values already saved under the old key unreachable. This
        /// one is PascalCase, unlike the others.
        /// </summary>
        public const string PermissionNotificationRequested = "PermissionNotificationRequested";
    }
}
