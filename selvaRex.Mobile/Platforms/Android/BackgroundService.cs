/*
 * Android service that runs queue listening apart from the pages. Start and Stop copy their
 * arguments into MainActivity.ActivityCurrent, then send this service an intent with action
 * START_SERVICE or STOP_SERVICE. OnStartCommand reads those fields back to begin or end listening.
 * Start must run before a START_SERVICE intent is handled, because the handler reads the
 * activity's fields.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Microsoft.Maui.ApplicationModel;
using Android.Media;
using AndroidX.Core.App;






namespace selvaRex.Mobile.Platforms.Android;
[Service]
public class BackgroundService : global::Android.App.Service, IBackgroudService
{
    public override IBinder OnBind(Intent intent)
    {
        // Returning null means clients cannot bind; the service can only be started.
        return null;
    }

    [return: GeneratedEnum]
    public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
    {
        if (intent?.Action == "START_SERVICE")
        {
            // Listening runs on a separate task, so OnStartCommand returns at once; if it fails,
            // the error is logged and the service stops itself.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await MainActivity.ActivityCurrent.Service.StartListeningAsync(MainActivity.ActivityCurrent.QueueInfo, MainActivity.ActivityCurrent.RegistrationId);
                }
                catch (Exception ex)
                {
                    global::Android.Util.Log.Error(nameof(BackgroundService), ex.ToString());
                    this.StopForeground(true);
                    this.StopSelfResult(startId);
                }
            });
        }
        else if (intent?.Action == "STOP_SERVICE")
        {
            MainActivity.ActivityCurrent.Service.StopListening();
            this.StopForeground(true);
            this.StopSelfResult(startId);
        }

        // Sticky asks Android to recreate the service after it is killed; an intent with any other
        // action, or none, is ignored but still returns Sticky.
        return StartCommandResult.Sticky;
    }

    public void Start(QueueInfo queueInfo, Guid registrationId, QueueMessageHandlerService service)
    {
        MainActivity.ActivityCurrent.Service = service;
        MainActivity.ActivityCurrent.QueueInfo = queueInfo;
        MainActivity.ActivityCurrent.RegistrationId = registrationId;

        var intent = new Intent(MainActivity.ActivityCurrent, typeof(BackgroundService));
        intent.SetAction("START_SERVICE");
        MainActivity.ActivityCurrent.StartService(intent);
    }

    public void Stop(QueueMessageHandlerService service)
    {
        // Replaces the stored service, so the STOP_SERVICE handler calls StopListening on the
        // instance passed here.
        MainActivity.ActivityCurrent.Service = service;
        var intent = new Intent(MainActivity.ActivityCurrent, typeof(BackgroundService));
        intent.SetAction("STOP_SERVICE");
        MainActivity.ActivityCurrent.StartService(intent);
    }
}
