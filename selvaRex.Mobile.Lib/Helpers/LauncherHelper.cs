/*
 * Opens a link by its scheme: web links go to the system launcher, mailto links to the email
 * composer and tel links to the phone dialer. It returns true when an action was started, and
 * false for empty input, an unknown scheme or an unsupported feature.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using selvaRex.Mobile.Lib.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace selvaRex.Mobile.Lib.Helpers;

public static class LauncherHelper
{
    public static bool Launch(string link)
    {
        if (string.IsNullOrEmpty(link))
            return false;

        // The open runs on a background task and true is returned at once, so a failure shows up
        // only as a toast, never in the return value.
        if (link.StartsWith("http"))
        {
            Task.Run(async () =>
            {
                try
                {
                    await Launcher.Default.OpenAsync(link);
                }
                catch (Exception)
                {
                    await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Long).Show();
                }
            });

            return true;
        }
        else if (link.StartsWith("mailto:"))
        {
            if (Email.Default.IsComposeSupported)
            {
                // Drops the seven-character "mailto:" prefix and any query part, then splits on
                // semicolons: "mailto:a;b?subject=x" gives recipients "a" and "b".
                string[] recipients = link.Substring(7).Split('?')[0].Split(';');
                if (recipients.Any())
                {
                    var message = new EmailMessage
                    {
                        BodyFormat = EmailBodyFormat.PlainText,
                        To = [.. recipients]
                    };

                    // As with web links, composing runs in the background and errors surface only
                    // as a toast.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await Email.Default.ComposeAsync(message);
                        }
                        catch (Exception)
                        {
                            await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Long).Show();
                        }
                    });

                    return true;
                }
            }
        }
        else if (link.StartsWith("tel:"))
        {
            if (PhoneDialer.Default.IsSupported)
            {
                // Strips the four-character "tel:" prefix; a bare "tel:" leaves an empty number,
                // and the method returns false.
                var num = link.Substring(4);
                if (!string.IsNullOrEmpty(num))
                {
                    PhoneDialer.Default.Open(num);
                    return true;
                }
            }
        }

        return false;
    }
}
