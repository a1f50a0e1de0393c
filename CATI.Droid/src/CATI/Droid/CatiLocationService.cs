/*
 * Runs an Android service that keeps the most recent location message and the most recent location
 * error in static fields. These are fed by platform location updates and by on-demand requests
 * made through a retriever. OnStartCommand creates a background handler thread, registers for
 * updates on the best provider, and queues a retrieval on the UI thread in case no recent location
 * is stored. GetLocationAsync and GetLastLocationEventAsync wait on one shared
 * CancellationTokenSource, which OnLocation cancels and clears, so a location arriving by any path
 * ends those waits. AndroidListener forwards platform callbacks into OnLocation, and
 * CatiLocationServiceBinder forwards bound-client calls to the service. StartServiceAsync and
 * StopServiceAsync start and stop the service through the application context, and a non-null
 * start id marks it as running.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Locations;
using GarmeRia.Core;
using GarmeRia.Device.Android.Extensions;
using GarmeRia.Device.Android.Services;
using GarmeRia.Device.Android.Models;
using GarmeRia.Device.Models;
using Xamarin.Essentials;
using GarmeRia.InversionOfControl.AutoFac.Common;
using GarmeRia.Messaging.Common.Extensions;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Xamarin.Extensions;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Device.Extensions;
using GarmeRia.Device;
using AndroidX.Core.App;
using Configuration = CATI.Core.Configuration;
using System.Threading;
using GarmeRia.Device.Services;
using com.garmeria.quaviviointerviewer;

namespace CATI.Droid
{
    /// <summary>
    /// An Android Service implementing ICatiLocationService. The running flag, stored location,
    /// stored error and messaging service are static, so every instance sees the same state: the
    /// one made by GetInstance, one made by the platform, and one reached through a binder. The
    /// handler and listener are per instance.
    /// </summary>
    [Obsolete("Use GarmeRia.Device.Services.LocationService instead of this one")]
    public class CatiLocationService : Service, ICatiLocationService
    {
        /// <summary>
        /// A stored location counts as fresh while its elapsed time is under this many seconds. For
        /// example, 179.9 s is reused, while 180 s or more leads to a new request.
        /// </summary>
        public const int MAX_SECONDS_FOR_OLD = 180;
        /// <summary>
        /// The period in milliseconds, here 5 s, used both as the minimum time between platform
        /// updates and as the re-post delay of the periodic poll.
        /// </summary>
        private const long UPDATE_LOCATION_PERIOD = 5000L;
        /// <summary>
        /// A zero minimum distance means platform updates are limited only by the time period, not
        /// by movement.
        /// </summary>
        private const float UPDATE_LOCATION_DISTANCE = 0f;

        /// <summary>
        /// Handler on the background HandlerThread created in OnStartCommand. Its Looper receives
        /// the platform location callbacks. It is null before the first start and after
        /// StopServiceAsync.
        /// </summary>
        private Handler _handler;
        private readonly LocationRetrieverAndroid _locationRetrieverAndroid;
        /// <summary>
        /// The same listener object is passed to RequestLocationUpdates and to RemoveUpdates, so
        /// the removal matches the registration.
        /// </summary>
        private readonly AndroidListener _androidListener;
        private LocationModeReceiver _locationModeReceiver;
        /// <summary>
        /// Replaced on each OnBind call.
        /// </summary>
        private IBinder _binder;
        /// <summary>
        /// Shared cancellation source for pending location waits. It is created lazily by the two
        /// async getters and cancelled then set to null by OnLocation, always under
        /// _cancelGetLocLock.
        /// </summary>
        private CancellationTokenSource _cancelGetLoc;
        private object _cancelGetLocLock = new object();

        public string CHANNEL_ID
        {
            get
            {
                return MainActivity.LOCATION_CHANNEL_ID;
            }
        }

        public int SERVICE_ID
        {
            get
            {
                return MainActivity.LOCATION_ID;
            }
        }

        #region Instance
        /// <summary>
        /// Shared instance slot. It can be set by GetInstance, by the first constructed instance,
        /// or by OnCreate.
        /// </summary>
        private static CatiLocationService _instance = null;
        private static object _instanceLock = new object();

        /// <summary>
        /// Double-checked locking. The constructor also claims the slot while it is null, so the
        /// nested lock inside the constructor re-enters the lock already held here. Monitor locks
        /// are reentrant, so this cannot deadlock, and both assignments store the same object.
        /// </summary>
        public static CatiLocationService GetInstance()
        {
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new CatiLocationService();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Process-wide LocationManager, fetched once and shared by every instance.
        /// </summary>
        private static LocationManager _andLocationManager = null;
        private static object _andLocationManagerLock = new object(); // bad form to lock on a string literal

        /// <summary>
        /// On first access this fetches the system location service through the current activity.
        /// If there is no current activity or the call throws, it logs and returns null. The field
        /// stays null, so the next access tries again. Callers use ?. so a null result skips the
        /// call.
        /// </summary>
        private LocationManager LocationManager
        {
            get
            {
                try
                {
                    if (_andLocationManager == null)
                    {
                        lock (_andLocationManagerLock)
                        {
                            if (_andLocationManager == null)
                            {
                                _andLocationManager = (LocationManager)Platform.CurrentActivity.GetSystemService(Context.LocationService);  // getSystemService(Context.LOCATION_SERVICE)
                            }
                        }
                    }

                    return _andLocationManager;
                }
                catch (Exception ex)
                {
                    Log.Critical("Major issue trying to get the LocationManager object.", ex);
                    return null;
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Builds the retriever and the platform listener. All three listener roles point back at
        /// this instance, so platform updates end up in OnLocation.
        /// </summary>
        public CatiLocationService()
        {
            Log.Info("CatiLocationService Constructor");
            _locationRetrieverAndroid = new LocationRetrieverAndroid();
            _androidListener = new AndroidListener()
            {
                LocationListener = this,
                ErrorListener = this,
                LocationRetriever = this
            };

            // Only the first instance constructed while the slot is empty becomes the shared
            // instance. Later instances, such as one the platform creates after GetInstance
            // already ran, leave it unchanged.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = this;
                    }
                }
            }
        }
        #endregion

        #region Service Stuff
        /// <summary>
        /// Claims the shared slot if it is empty and registers the mode-change receiver. Exceptions
        /// are logged and swallowed, so the service keeps running even if registration fails.
        /// </summary>
        public override void OnCreate()
        {
            Log.Info("CatiLocationService OnCreate");

            try
            {
                base.OnCreate();

                if (_instance == null)
                {
                    _instance = this;
                }

                // This dynamic registration is paired with UnregisterReceiver in OnDestroy.
                _locationModeReceiver = new LocationModeReceiver();
                IntentFilter intentFilter = new IntentFilter("android.location.MODE_CHANGED");
                RegisterReceiver(_locationModeReceiver, intentFilter);
            }
            catch (Exception ex)
            {
                Log.Critical("Crash while trying to create CatiLocationService", ex);
            }
        }

        /// <summary>
        /// Stops platform updates and unregisters the receiver before the base teardown. Any
        /// exception is logged and not rethrown.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                Log.Info("CatiLocationService OnDestroy");

                // Uses the field rather than the LocationManager property, so teardown never tries
                // to fetch a manager through the current activity.
                _andLocationManager?.RemoveUpdates(_androidListener);
                UnregisterReceiver(_locationModeReceiver);

                base.OnDestroy();
            }
            catch (Exception ex)
            {
                Log.Critical("Crash while trying to destroy CatiLocationService", ex);
            }
        }

        /// <summary>
        /// Static start id. Non-null means running. It is set by OnStartCommand and cleared by
        /// StopServiceAsync or by a failed start.
        /// </summary>
        private static int? _startId { get; set; }

        /// <summary>
        /// Records the start id, creates the handler thread once, registers for updates, and queues
        /// a retrieval on the UI thread. It returns Sticky so the system may recreate the service
        /// after killing it. On any exception it clears the running flag, asks to stop for this
        /// start id, and returns NotSticky.
        /// </summary>
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            try
            {
                Log.Info($"{nameof(CatiLocationService)}.{nameof(OnStartCommand)} with flags {flags} and startId {startId}");
                _startId = startId;

                // Repeated start commands reuse the existing handler. Only one HandlerThread
                // exists until StopServiceAsync sets the handler to null.
                if (_handler == null)
                {
                    HandlerThread handlerThread = new HandlerThread("QuaviVio Interviewer Location Thread");
                    handlerThread.Start();
                    _handler = new Handler(handlerThread.Looper);
                }

                // Must come after the handler exists, because registration passes _handler.Looper.
                // StartLocationListening throws off the UI thread; Android delivers OnStartCommand
                // on the main thread.
                StartLocationListening();

                // Queued rather than called directly, so OnStartCommand returns without waiting
                // for a retrieval.
                ThreadHelper.RunOnUiThread(() => RetrieveLocationAndStartServiceIfMissing());

                return StartCommandResult.Sticky;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception while calling {nameof(CatiLocationService)}.{nameof(OnStartCommand)}", ex);
                _startId = null;
                // StopSelfResult stops the service only if this start id is still the most recent
                // one.
                base.StopSelfResult(startId);

                return StartCommandResult.NotSticky;
            }
        }

        /// <summary>
        /// Builds a notification on the location channel, with a resource title and fixed text, and
        /// promotes the service to the foreground under MainActivity.LOCATION_ID. It does nothing
        /// when the application context is null.
        /// </summary>
        [Obsolete("In this version of the code we just want the service to not be foregrounded")]
        void RegisterForegroundService()
        {
            Log.Info($"{nameof(CatiLocationService)}.{nameof(RegisterForegroundService)}");

            var context = global::Android.App.Application.Context;

            if (context != null)
            {
                string contentTitle = Resources.GetString(Resource.String.device_location_notification_title);
                string contentText = "Location Services are Running";

                var builder = new NotificationCompat.Builder(context, MainActivity.LOCATION_CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.ic_app)
                    .SetContentTitle(contentTitle)
                    .SetContentText(contentText)
                    .SetAutoCancel(true);

                StartForeground(MainActivity.LOCATION_ID, builder.Build());
            }
        }

        //https://devblogs.microsoft.com/xamarin/android-services-and-bound-services/
        public override IBinder OnBind(Intent intent)
        {
            Log.Info($"{nameof(CatiLocationService)}.{nameof(OnBind)}");
            // Each bind creates a new binder that wraps this same instance.
            _binder = new CatiLocationServiceBinder(this);
            return _binder;
        }
        #endregion

        #region ICatiLocationService implementation

        #region Service UI Updates
        /// <summary>
        /// Reads the static start id, so the result is the same whichever instance is asked.
        /// </summary>
        public bool IsServiceRunning
        {
            get
            {
                return _startId != null;
            }
        }
        #endregion

        #region Location Retrieval
        /// <summary>
        /// Below API 28 the platform check does not exist, so this reports true. From API 28 on, it
        /// reports false when no LocationManager can be obtained.
        /// </summary>
        public bool IsLocationEnabled
        {
            get
            {
                // LocationManager.IsLocationEnabled is only available on P & greater
                if (Build.VERSION.SdkInt < BuildVersionCodes.P)
                {
                    return true;
                }

                // NOTE: If this ended up being false when the device has a fresh GPS fix, it may mean that location is turned off
                return LocationManager?.IsLocationEnabled ?? false; // https://developer.android.com/reference/android/location/LocationManager#isLocationEnabled()
            }
        }

        public bool OpenLocationSettings()
        {
            return _locationRetrieverAndroid.OpenLocationSettings();
        }

        /// <summary>
        /// First it returns a stored location younger than MAX_SECONDS_FOR_OLD without contacting
        /// the retriever. Otherwise it waits on the retriever with a token tied to the shared
        /// source, so a location delivered through OnLocation by another path cancels this wait. On
        /// success it clears the stored error and publishes the result. On failure it falls back to
        /// any stored location, or else clears the stored location and publishes the error. The
        /// result may be null.
        /// </summary>
        public async Task<LocationResponse> GetLocationAsync(LocationAccuracy accuracy = LocationAccuracy.Medium, TimeSpan? timeout = null, CancellationToken? token = null)
        {
            string guid = Guid.NewGuid().ToString();

            Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLocationAsync)}({accuracy}, {timeout?.ToString() ?? "<null>"}, {token?.ToString() ?? "null"}) {guid}");

            // Grab any readily available recent data first
            var existingLocation = await GetLastLocationEventAsync(timeout: timeout, requestIfMissing: false);
            // With requestIfMissing false, the call above only reads the stored value. For
            // example, a location 45 s old is returned at once, while one 200 s old falls through
            // to a new request.
            if (existingLocation != null)
            {
                if (existingLocation.EllapsedTime.TotalSeconds < MAX_SECONDS_FOR_OLD)
                {
                    LocationResponse locationResponse = existingLocation.ToLocationResponse();
                    Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLocationAsync)} {guid} FastResponse {existingLocation.ToLongString()}");
                    return locationResponse;
                }
            }

            CancellationTokenSource disposeMe = null;

            LocationResponse response = null;

            try
            {
                CancellationToken linkedToken;
                // Creating the source and reading its token happen under the same lock that
                // OnLocation uses to cancel and clear it, so the token cannot come from a source
                // that is already set to null.
                lock (_cancelGetLocLock)
                {
                    // We need a cancel so that we can cancel it when OnLocation is called via a different path.
                    // If we don't create the CancelationToken here this call won't stop being busy waiting
                    if (_cancelGetLoc == null)
                    {
                        Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLocationAsync)} {guid} Create _cancelGetLoc A");
                        _cancelGetLoc = new CancellationTokenSource();
                    }
                    if (token != null)
                    {
                        // The linked token cancels when either the shared source or the caller's
                        // token is cancelled.
                        linkedToken = CancellationTokenSource.CreateLinkedTokenSource(_cancelGetLoc.Token, token.Value).Token;
                    }
                    else
                    {
                        linkedToken = _cancelGetLoc.Token;
                    }
                }

                // Call the retrieval sub-layer method
                response = await _locationRetrieverAndroid.GetLocationAsync(accuracy, timeout, token: linkedToken);

                // The retriever's response can be null, and that case is handled on the failure
                // branch.
                if (response != null && response.IsSuccess())
                {
                    var locationEvent = response.ToLocationEvent();

                    lock (_locationErrorLock)
                    {
                        _locationError = null;
                    }
                    // OnLocation runs off the UI thread and is not awaited, so the response
                    // returns before the stored location, the cancellation and the messages are
                    // applied.
                    ThreadHelper.RunOffUiThread(() => OnLocation(locationEvent));

                    Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLocationAsync)} {guid} Success {locationEvent.ToLongString()}");
                }
                else
                {
                    // No age check is applied here, so a stored location older than
                    // MAX_SECONDS_FOR_OLD can be returned. This includes one that arrived while
                    // this call was waiting.
                    var lastLocationEvent = GetLastLocationEvent(); // recent
                    if (lastLocationEvent != null)
                    {
                        Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLocationAsync)} {guid} Saved by existing lastLocation LocationMessage - {lastLocationEvent.ToLongString()}");
                        response = lastLocationEvent.ToLocationResponse();
                    }
                    else if (response != null)
                    {
                        LocationErrorMessage locationErrorEvent = response.ToLocationErrorEvent();
                        // Clearing the stored location means later fast-path and fallback checks
                        // find nothing until OnLocation stores a new one.
                        lock (_locationEventLock)
                        {
                            _locationEvent = null;
                        }

                        ThreadHelper.RunOffUiThread(() => OnLocationError(locationErrorEvent));

                        Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLocationAsync)} {guid} Respond with Error {locationErrorEvent.Error}", locationErrorEvent?.Exception);
                    }
                }
            }
            finally
            {
                disposeMe?.Dispose();
            }
            // Logs the response's Error, or nothing when no response exists. The same possibly
            // null response is returned.
            Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLocationAsync)} {guid} Respond with {response?.Error}");
            return response;
        }
        #endregion

        #region Location Service Control
        // Controls whether or not this class is running and receiving updates
        public Task<bool> StartServiceAsync(IMessagingService msgService = null)
        {
            Log.Info($"{nameof(CatiLocationService)}.StartServiceAsync({(msgService != null ? msgService.ToString() : null) ?? "null"})");

            bool response = false;
            try
            {
                // A null argument keeps the messaging service stored earlier. Because the field is
                // static, every instance publishes through the most recent service given.
                lock (_msgServiceLock)
                {
                    _msgService = msgService ?? _msgService;
                }

                // Already running means success without issuing another start request.
                if (IsServiceRunning)
                {
                    response = true;
                }
                else
                {
                    ComponentName cn = null;

                    Context appContext = Android.App.Application.Context;
                    var intent = new Intent(appContext, typeof(CatiLocationService));

                    // StartService returns null when the component cannot be found. A non-null
                    // name means only that the start was requested, not that OnStartCommand has
                    // run. The returned task is always already completed.
                    cn = appContext.StartService(intent);

                    response = cn != null;
                }
            }
            catch (Exception ex)
            {
                Log.Critical($"Exception in {nameof(CatiLocationService)}.{nameof(StartServiceAsync)}", ex);
                response = false;
            }

            return Task.FromResult(response);
        }

        /// <summary>
        /// Would be nice if we didn't need Handler or IRunnable here...
        /// </summary>
        void GpsPeriodicLocationPoll()
        {
            // Runs only while the start id is above zero. Each pass queues a UI-thread retrieval
            // and posts itself again after UPDATE_LOCATION_PERIOD. The loop ends once the start id
            // is cleared, or silently when the handler is null.
            Log.Info($"{nameof(CatiLocationService)}.{nameof(GpsPeriodicLocationPoll)}");

            int id = _startId.HasValue ? _startId.Value : 0;
            if (id > 0)
            {
                ThreadHelper.RunOnUiThread(() => RetrieveLocationAndStartServiceIfMissing());

                _handler?.PostDelayed(() =>
                {
                    // POLL
                    GpsPeriodicLocationPoll();
                }, UPDATE_LOCATION_PERIOD);
            }
        }

        /// <summary>
        /// Must run on the UI thread. It returns a stored location younger than
        /// MAX_SECONDS_FOR_OLD. Otherwise it starts GetLastLocationEventAsync in the background and
        /// returns null, and the outcome arrives later through OnLocation or OnLocationError. If a
        /// stale location is stored, that background call finds it and makes no request, so the
        /// refresh then depends on the platform listener.
        /// </summary>
        private LocationMessage RetrieveLocationAndStartServiceIfMissing(TimeSpan? timeout = null)
        {
            string guid = Guid.NewGuid().ToString();

            Log.Info($"{nameof(CatiLocationService)}.{nameof(RetrieveLocationAndStartServiceIfMissing)} {guid} ({timeout?.ToString() ?? "null"})");

            // Only allow this method to be executed from the message thread
            if (!ThreadHelper.OnUiThread)
            {
                // Thrown to the caller. From the lambda queued in OnStartCommand, this surfaces on
                // the UI thread rather than in OnStartCommand's catch.
                string usage = $"{nameof(CatiLocationService)}.{nameof(RetrieveLocationAndStartServiceIfMissing)} {guid} can only be started on the main UI thread. This is not being called from the UI thread.";
                Log.Error(usage);
                throw new Exception(usage);
            }

            LocationMessage locationMessage = null;
            try
            {
                // Check our shortcut pre-stored app variables

                var lastLocationEvent = GetLastLocationEvent();
                if (lastLocationEvent != null)
                {
                    if (lastLocationEvent.EllapsedTime.TotalSeconds < MAX_SECONDS_FOR_OLD)
                    {
                        // Yes we're going to surface and old value or one less than the max seconds, 
                        // but we'll get a fresher one for next time
                        locationMessage = lastLocationEvent;
                        return locationMessage;
                    }
                }

                // Not awaited. GetLastLocationEventAsync catches its own exceptions and records
                // them as the stored error.
                ThreadHelper.RunOffUiThread(async () =>
                {
                    await GetLastLocationEventAsync(guid: guid);
                });
            }
            catch (Exception ex)
            {
                var error = $"{nameof(CatiLocationService)}.{nameof(RetrieveLocationAndStartServiceIfMissing)} Exception ({guid})";
                Log.Critical(error, ex);
                var errorEvent = new LocationErrorMessage(GarmeRia.Device.Models.LocationError.UnknownError, error, ex);
            }
            return locationMessage;
        }

        /// <summary>
        /// Starts listening for location updates with the best available provider
        /// </summary>
        void StartLocationListening()
        {
            // Must run on the UI thread, and after OnStartCommand has created the handler. With no
            // usable provider it publishes a ProviderNotAvailable error off the UI thread.
            // Otherwise it registers the shared listener so callbacks arrive on the handler's
            // thread.
            Log.Info($"{nameof(CatiLocationService)}.{nameof(StartLocationListening)}");

            // Only allow this method to be executed from the message thread
            if (!ThreadHelper.OnUiThread)
            {
                string usage = $"{nameof(CatiLocationService)}.{nameof(StartLocationListening)} can only be used on the main UI thread. This is not being called from the UI thread.";
                Log.Error(usage);
                throw new Exception(usage);
            }

            string provider = GetProvider();
            if (string.IsNullOrEmpty(provider))
            {
                var locationError = new LocationErrorMessage(GarmeRia.Device.Models.LocationError.ProviderNotAvailable, "Unable to locate a provider that will work", null);
                ThreadHelper.RunOffUiThread(() => OnLocationError(locationError));
            }
            else
            {
                // Updates are asked for every 5 s with no distance filter. Calling this again with
                // the same listener replaces the earlier registration rather than adding a second
                // one.
                LocationManager?.RequestLocationUpdates(provider, UPDATE_LOCATION_PERIOD, UPDATE_LOCATION_DISTANCE, _androidListener, _handler.Looper);
            }
        }

        /// <summary>
        /// Gets defined criteria and searches system settings for the provider that handles that criteria
        /// </summary>
        /// <returns>Location provider or string.Empty if we didn't find a location provider to retrieve locations</returns>
        string GetProvider()
        {
            // https://developer.android.com/reference/android/location/LocationManager#GPS_PROVIDER
            // https://developer.android.com/reference/android/location/LocationManager#NETWORK_PROVIDER
            // https://developer.android.com/reference/android/location/LocationManager#PASSIVE_PROVIDER

            string provider;
            // The first search asks for fine accuracy. Passing false to GetBestProvider includes
            // providers that are currently disabled, so a provider can be chosen even while
            // location is switched off.
            var criteria = new Criteria
            {
                AltitudeRequired = false,
                BearingRequired = false,
                SpeedRequired = false,
                PowerRequirement = Power.High,
                CostAllowed = false,
                Accuracy = Accuracy.Fine, // NOTE: For no apparent reason, selecting Accuracy.Fine here will yield GPS_PROVIDER and PASSIVE_PROVIDER, but NOT NETWORK_PROVIDER
                HorizontalAccuracy = Accuracy.NoRequirement,
                VerticalAccuracy = Accuracy.NoRequirement,
                SpeedAccuracy = Accuracy.NoRequirement,
                BearingAccuracy = Accuracy.NoRequirement
            };
            provider = LocationManager?.GetBestProvider(criteria, false) ?? null;

            if (string.IsNullOrEmpty(provider))
            {
                // Only when fine accuracy found nothing is the search repeated with coarse
                // accuracy.
                criteria.Accuracy = Accuracy.Coarse;
                provider = LocationManager?.GetBestProvider(criteria, false) ?? "LocationManager is null";
            }

            Log.Info($"{nameof(CatiLocationService)}.{nameof(GetProvider)} is returning {provider}");
            return provider;
        }

        // Decides what to do when the Stop button is finally disabled
        public Task<bool> StopServiceAsync()
        {
            // Removes platform updates on every call, running or not. When running, it clears the
            // start id and the handler before asking the system to stop the service, so the poll
            // and IsServiceRunning see the stopped state at once. If an exception occurs after the
            // start id was read, the catch stops the service by that id instead. The returned task
            // is already completed.
            Log.Info($"{nameof(CatiLocationService)}.{nameof(StopServiceAsync)}");

            int startId = 0;
            bool success;
            try
            {
                LocationManager?.RemoveUpdates(_androidListener);

                if (IsServiceRunning)
                {
                    startId = _startId.Value;

                    // The looper is captured before the handler is cleared so its thread can still
                    // be shut down afterwards.
                    var looper = _handler?.Looper;

                    _startId = null;

                    _handler = null;

                    var appContext = global::Android.App.Application.Context;
                    var intent = new Intent(appContext, typeof(CatiLocationService));
                    appContext.StopService(intent);

                    // Quitting the looper ends the HandlerThread and discards any pending
                    // messages, including a queued poll.
                    looper?.Quit();
                }

                success = true;
            }
            catch (Exception ex)
            {
                Log.Critical($"Exception during {nameof(CatiLocationService)}.{nameof(StopServiceAsync)}", ex);
                if (startId > 0)
                {
                    StopSelf(startId);
                }
                success = false;
            }
            return Task.FromResult(success);
        }
        #endregion

        /// <summary>
        /// Ask for the last LocationError we received.
        /// </summary>
        /// <returns></returns>
        public LocationErrorMessage GetLastLocationErrorEvent()
        {
            // Returns the stored error as it stands. It is null until an error is recorded and
            // again after a successful GetLocationAsync.
            Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLastLocationErrorEvent)}");
            LocationErrorMessage output = null;
            lock (_locationErrorLock)
            {
                output = _locationError;
            }
            return output;
        }

        /// <summary>
        /// Local method that fetches the most recent LocationMessage
        /// </summary>
        /// <returns></returns>
        public LocationMessage GetLastLocationEvent()
        {
            // Returns the stored location whatever its age. It is null until one arrives, and
            // again after GetLocationAsync's error path clears it.
            Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLastLocationEvent)}");
            LocationMessage output = null;
            lock (_locationEventLock)
            {
                output = _locationEvent;
            }
            return output;
        }

        /// <summary>
        /// The guid only ties together the log lines of one call. A stored location of any age is
        /// returned as is. Only when none exists and requestIfMissing is true does it wait on the
        /// retriever with the shared token. Success goes through OnLocation and failure through
        /// OnLocationError. Any exception is logged and stored as an UnknownError, and the method
        /// returns null.
        /// </summary>
        public async Task<LocationMessage> GetLastLocationEventAsync(TimeSpan? timeout = null, bool requestIfMissing = true, string guid = null)
        {
            if (string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
            }

            Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLastLocationEventAsync)}({timeout?.ToString() ?? "null"}, {requestIfMissing}) - {guid}");

            LocationMessage locationEvent = GetLastLocationEvent();

            if (locationEvent == null && requestIfMissing)
            {
                try
                {
                    // The shared source is created here when missing, so the wait below has a
                    // token that OnLocation can cancel.
                    lock (_cancelGetLocLock)
                    {
                        // We need a cancel so that we can cancel it when OnLocation is called via a different path.
                        // If we don't create the CancelationToken here this call won't stop being busy waiting
                        if (_cancelGetLoc == null)
                        {
                            Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLastLocationEventAsync)} {guid}  Create _cancelGetLoc B");
                            _cancelGetLoc = new CancellationTokenSource();
                        }
                    }

                    Log.Info($"{nameof(CatiLocationService)}.{nameof(GetLastLocationEventAsync)} {guid}  Waiting for LocationResponse");
                    LocationResponse locationResponse = await _locationRetrieverAndroid.GetLocationAsync(timeout: timeout, token: _cancelGetLoc?.Token);
                    if (locationResponse.IsSuccess())
                    {
                        locationEvent = locationResponse.ToLocationEvent();

                        // PERMANENTLY Cancel the _cancelGetLoc CancellationTokenSource
                        OnLocation(locationEvent); 
                    }
                    else
                    {
                        // Records the failure as the stored error and publishes it. The stored
                        // location is left untouched here.
                        var locationErrorEvent = locationResponse.ToLocationErrorEvent();

                        OnLocationError(locationErrorEvent);
                    }
                }
                catch (Exception ex)
                {
                    string error = $"{nameof(CatiLocationService)}.{nameof(GetLastLocationEventAsync)} Exception {guid}";
                    Log.Critical(error, ex);

                    lock (_locationErrorLock)
                    {
                        _locationError = new LocationErrorMessage(GarmeRia.Device.Models.LocationError.UnknownError, error, ex);
                    }

                    locationEvent = null;
                }
            }
            return locationEvent;
        }

        /// <summary>
        /// Raised synchronously from OnLocation on the caller's thread. That is the handler thread
        /// for platform updates, or a background thread for GetLocationAsync results.
        /// </summary>
        public event EventHandler<LocationMessage> LocationMessageHandler;
        /// <summary>
        /// Order matters. The location is stored first, so waiters that wake on cancellation can
        /// read it. Then the shared source is cancelled and cleared, so the next request creates a
        /// new one. Finally the event is raised and the message is sent to the UI thread.
        /// </summary>
        public void OnLocation(LocationMessage locationEvent)
        {
            Log.Info($"{nameof(CatiLocationService)}.{nameof(OnLocation)} - {locationEvent?.Provider}: {locationEvent?.Location?.Latitude}, {locationEvent?.Location?.Longitude} - {locationEvent?.Location?.AccuracyMeters}");

            lock (_locationEventLock)
            {
                _locationEvent = locationEvent;
            }

            lock (_cancelGetLocLock)
            {
                if (_cancelGetLoc != null)
                {
                    Log.Info("Cancel _cancelGetLoc");
                    // Cancel(true) lets the first exception thrown by a registered cancellation
                    // callback propagate at once. In that case the event and the message below are
                    // skipped.
                    _cancelGetLoc?.Cancel(true);
                    _cancelGetLoc = null;
                }
            }

            LocationMessageHandler?.Invoke(this, locationEvent);

            // Skipped when StartServiceAsync has never been given a messaging service.
            _msgService?.Send(locationEvent, MessagingThread.UserInterface); // This event sends results back to the App for a UI update
        }

        public event EventHandler<LocationErrorMessage> LocationErrorMessageHandler;
        /// <summary>
        /// Stores the error, raises the event and sends it to the UI thread. Unlike success, it
        /// neither cancels pending waits nor clears the stored location.
        /// </summary>
        public void OnLocationError(LocationErrorMessage locationError)
        {
            Log.Info($"{nameof(CatiLocationService)}.{nameof(OnLocationError)} - " + locationError.Message, locationError.Exception);
            lock (_locationErrorLock)
            {
                _locationError = locationError;
            }

            LocationErrorMessageHandler?.Invoke(this, locationError);

            _msgService?.Send(locationError, MessagingThread.UserInterface); // This event sends results back to the App for a UI update
        }

        #region Local Variables
        // These variables are used for "shortcut" logic.  I'm not sure they are really still needed, but may not hurt a lot to keep them for now
        /// <summary>
        ///  The result of a LocationResponse / MessageResponse.
        /// </summary>
        static object _locationEventLock = new object();
        /// <summary>
        /// Static stored location shared by all instances. It is replaced by OnLocation and cleared
        /// by GetLocationAsync's error path.
        /// </summary>
        static LocationMessage _locationEvent = null;
        static object _locationErrorLock = new object();
        /// <summary>
        /// Static stored error. It is set by OnLocationError and by exception paths, and cleared by
        /// a successful GetLocationAsync.
        /// </summary>
        static LocationErrorMessage _locationError = null;
        #endregion

        /// <summary>
        /// This should be a sublayer service somewhere
        /// </summary>
        static object _msgServiceLock = new object();
        /// <summary>
        /// Static messaging service. It is set by StartServiceAsync and used by OnLocation and
        /// OnLocationError to reach the UI.
        /// </summary>
        static IMessagingService _msgService = null;
        #endregion
    }

    /// <summary>
    /// Platform location listener. It derives from Java.Lang.Object so Android can call it through
    /// JNI. Location changes are converted and forwarded to LocationListener; provider and status
    /// changes are only logged. Callbacks run on the looper passed to RequestLocationUpdates.
    /// </summary>
    class AndroidListener : Java.Lang.Object, Android.Locations.ILocationListener
    {
        public GarmeRia.Device.Services.ILocationListener LocationListener { get; set; }
        public ILocationErrorListener ErrorListener { get; set; }
        public ILocationRetriever LocationRetriever { get; set; }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            var locationEvent = location.ToLocationEvent();
            LocationListener?.OnLocation(locationEvent);
        }

        public void OnProviderDisabled(string provider)
        {
            Log.Info($"{nameof(CatiLocationService)} - {nameof(AndroidListener)}.{nameof(OnProviderDisabled)} {provider}");
        }

        public void OnProviderEnabled(string provider)
        {
            Log.Info($"{nameof(CatiLocationService)} - {nameof(AndroidListener)}.{nameof(OnProviderEnabled)} {provider}");
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            Log.Info($"{nameof(CatiLocationService)} - {nameof(AndroidListener)}.{nameof(OnStatusChanged)} {provider} {status}");
        }
    }

    /// <summary>
    /// Declared in the manifest as non-exported and also registered at runtime in OnCreate. It only
    /// logs location mode changes and does not change any service state.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    [IntentFilter(new string[] { "android.location.MODE_CHANGED" })]
    public class LocationModeReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // "android.location.MODE_CHANGED"
            if (intent.Action == "android.location.MODE_CHANGED")
            {
                Log.Info($"{nameof(LocationModeReceiver)}: {intent}");
            }
        }
    }

    /// <summary>
    /// Binder returned from OnBind. Every member forwards to the wrapped service, with null checks:
    /// boolean members report false and start or stop return a completed false task when no service
    /// is set. IsLocationEnabled repeats the API 28 check before forwarding.
    /// </summary>
    [Obsolete("SEE: CatiLocationService")]
    public class CatiLocationServiceBinder : global::Android.OS.Binder, ICatiLocationService
    {
        public CatiLocationService Service { get; private set; }

        public CatiLocationServiceBinder(CatiLocationService service)
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)} Constructor");
            Service = service;
        }

        public bool IsServiceRunning
        {
            get
            {
                return Service?.IsServiceRunning ?? false;
            }
        }

        public bool IsLocationEnabled
        {
            get
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.P)
                {
                    return true;
                }

                return Service?.IsLocationEnabled ?? false;
            }
        }

        #region ICatiLocationService
        public event EventHandler<LocationMessage> LocationMessageHandler;
        public event EventHandler<LocationErrorMessage> LocationErrorMessageHandler;

        public LocationErrorMessage GetLastLocationErrorEvent()
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(GetLastLocationErrorEvent)}");
            return Service?.GetLastLocationErrorEvent();
        }

        public LocationMessage GetLastLocationEvent()
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(GetLastLocationEvent)}");
            return Service?.GetLastLocationEvent();
        }

        public Task<LocationMessage> GetLastLocationEventAsync(TimeSpan? timeout = null, bool requestIfMissing = true, string guid = null)
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(GetLastLocationEventAsync)}");
            return Service?.GetLastLocationEventAsync(timeout: timeout, requestIfMissing: requestIfMissing, guid: guid);
        }

        public Task<LocationResponse> GetLocationAsync(LocationAccuracy accuracy = LocationAccuracy.Medium, TimeSpan? timeout = null, CancellationToken? token = null)
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(GetLocationAsync)}");
            return Service?.GetLocationAsync(accuracy: accuracy, timeout: timeout, token: token);
        }

        public void OnLocation(LocationMessage location)
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(OnLocation)}");
            Service?.OnLocation(location);
        }

        public void OnLocationError(LocationErrorMessage error)
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(OnLocationError)}");
            Service?.OnLocationError(error);
        }

        public Task<bool> StartServiceAsync(IMessagingService msgService = null)
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(StartServiceAsync)}");
            return Service?.StartServiceAsync(msgService: msgService) ?? Task.FromResult(false);
        }

        public Task<bool> StopServiceAsync()
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(StopServiceAsync)}");
            return Service?.StopServiceAsync() ?? Task.FromResult(false);
        }
        #endregion

        #region GarmeRia.Device.Services.ILocationService
        public bool OpenLocationSettings()
        {
            Log.Info($"{nameof(CatiLocationServiceBinder)}.{nameof(OpenLocationSettings)}");
            return Service?.OpenLocationSettings() ?? false;
        }
        #endregion
    }
}
