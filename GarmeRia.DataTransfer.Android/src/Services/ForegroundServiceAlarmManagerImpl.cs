using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace GarmeRia.DataTransfer.Android.Services
{
    /// <summary>
    /// Starts the service TService now and then every period through alarms, from Start until
    /// Stop. Each alarm reaches a new receiver, so the period and the run it belongs to travel in
    /// the alarm's intent; alarms of a stopped run do nothing.
    /// </summary>
    public abstract class ForegroundServiceAlarmManagerImpl<TService> : BroadcastReceiver where TService : Service
    {
        private const string ExtraPeriod = "period";
        private const string ExtraRun = "run";

        private static readonly Dictionary<int, int> _runs = new Dictionary<int, int>();

        /// <summary>Request code of the alarm (one per service).</summary>
        public abstract int ServiceCode { get; }

        /// <summary>Starts the service after delayMs, then every periodMs.</summary>
        public void Start(Context context, long periodMs, long delayMs)
        {
            int run;
            lock (_runs)
            {
                _runs.TryGetValue(ServiceCode, out run);
                _runs[ServiceCode] = ++run;
            }

            Schedule(context, delayMs, periodMs, run);
        }

        /// <summary>Stops the alarms and the service.</summary>
        public void Stop(Context context)
        {
            lock (_runs)
            {
                _runs.TryGetValue(ServiceCode, out var run);
                _runs[ServiceCode] = run + 1;
            }

            context.StopService(new Intent(context, typeof(TService)));
        }

        /// <inheritdoc/>
        public override void OnReceive(Context context, Intent intent)
        {
            var run = int.Parse(intent.GetStringExtra(ExtraRun));
            lock (_runs)
            {
                if (!_runs.TryGetValue(ServiceCode, out var current) || current != run)
                {
                    return;
                }
            }

            context.StartService(new Intent(context, typeof(TService)));
            var period = long.Parse(intent.GetStringExtra(ExtraPeriod));
            Schedule(context, period, period, run);
        }

        private void Schedule(Context context, long delayMs, long periodMs, int run)
        {
            var intent = new Intent(context, GetType())
                .PutExtra(ExtraPeriod, periodMs.ToString())
                .PutExtra(ExtraRun, run.ToString());
            var pending = PendingIntent.GetBroadcast(context, ServiceCode, intent, PendingIntentFlags.Mutable);
            var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, Java.Lang.JavaSystem.CurrentTimeMillis() + delayMs, pending);
        }
    }
}
