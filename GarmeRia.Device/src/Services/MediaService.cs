/*
 * Wraps the Media plugin for picking or capturing photos and videos, returning each result as a
 * tuple of MediaRequestResponse and bytes. It also wraps one audio player for playing from a local
 * file or a URL. Every media method first runs Init, which initializes the Media plugin on the
 * main thread. It then checks plugin support and, except for video picking, asks IDeviceService
 * for permissions. Playback stores a completion callback that the player's PlaybackEnded handler
 * fires once and then clears. Dispose releases the audio player.
 */
using System.Threading.Tasks;
using Plugin.Media;
using System;
using Plugin.Media.Abstractions;
using GarmeRia.Device.Extensions;
using Plugin.Permissions.Abstractions;
using GarmeRia.Core;
using Plugin.SimpleAudioPlayer;
using GarmeRia.FileSystem.Common;
using System.Net.Http;

namespace GarmeRia.Device.Services
{
    public abstract class MediaService : IMediaService, IDisposable
    {
        private readonly IDeviceService _deviceService;
        private readonly IFileSystemMobile _fileSystem;

        /// <summary>
        /// Static, so initialization is shared by every instance. It is set to true before the
        /// await, so a second call made while the first is still awaiting returns at once, possibly
        /// before initialization has finished.
        /// </summary>
        private static bool _initRun = false;

        public MediaService(IDeviceService deviceService, IFileSystemMobile fileSystem)
        {
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _audioPlayer = CrossSimpleAudioPlayer.Current;
            // The PlaybackEnded subscription is what drives the stored completion callback.
            _audioPlayer.PlaybackEnded += AudioPlaybackEnded;
        }

        private void AudioPlaybackEnded(object sender, EventArgs e)
        {
            if (_audioPlaybackFinished != null)
            {
                // Runs the stored callback through delegate BeginInvoke, then clears it so that it
                // fires only once per playback.
                _audioPlaybackFinished.BeginInvoke(_audioPlaybackFinished.EndInvoke,null);
                _audioPlaybackFinished = null;
            }
        }

        public async Task Init()
        {
            if (_initRun == false)
            {
                _initRun = true;
                _initRun = await Xamarin.Forms.Device.InvokeOnMainThreadAsync(DoInit);
            }
        }

        private static bool DoInit()
        {
            CrossMedia.Current.Initialize();
            return true;
        }

        /// <summary>
        /// Loops because one ReadAsync can return fewer bytes than requested. Returns false if a
        /// read returns zero before the buffer is full, and true once every byte is filled.
        /// Example: a 10-byte buffer read as 6 then 4 gives true; 6 then 0 gives false.
        /// </summary>
        private static async Task<bool> ReadFullyAsync(System.IO.Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = await stream.ReadAsync(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                {
                    return false;
                }
                offset += read;
            }
            return true;
        }

        /// <summary>
        /// This accessor and the ones below return the audio player's current values directly.
        /// </summary>
        public virtual double Duration()
        {
            return _audioPlayer.Duration;
        }

        public virtual double CurrentPosition()
        {
            return _audioPlayer.CurrentPosition;
        }

        public virtual double Volume()
        {
            return _audioPlayer.Volume;
        }

        public virtual double Balance()
        {
            return _audioPlayer.Balance;
        }

        public virtual bool IsPlaying()
        {
            return _audioPlayer.IsPlaying;
        }

        public virtual bool Loop()
        {
            return _audioPlayer.Loop;
        }

        public virtual bool CanSeek()
        {
            return _audioPlayer.CanSeek;
        }

        /// <summary>
        /// Maps the combined permission status to a media response. Denied becomes NotSupported and
        /// Disabled becomes PermissionDenied. Restricted counts as Success along with Granted.
        /// Unknown and anything else become UnknownError.
        /// </summary>
        private async Task<MediaRequestResponse> CheckPermssionStatus(Permission[] permission)
        {
            var status = await _deviceService.GetAndRequestPermissionStatusAsync(permission);

            switch (status)
            {
                case PermissionStatus.Denied:
                    return MediaRequestResponse.NotSupported;
                case PermissionStatus.Disabled:
                    return MediaRequestResponse.PermissionDenied;
                case PermissionStatus.Granted:
                case PermissionStatus.Restricted:
                    return MediaRequestResponse.Success;
                case PermissionStatus.Unknown:
                default:
                    return MediaRequestResponse.UnknownError;
            }
        }

        /// <summary>
        /// Runs Init, the support check and the Photos permission check, then picks a photo. A null
        /// pick gives NoData, a short read gives UnknownError and NotSupportedException gives
        /// NotSupported. Data is non-null only with Success, and other exceptions propagate to the
        /// caller.
        /// </summary>
        public async Task<Tuple<MediaRequestResponse, byte[]>> PictureSelect()
        {
            await Init();

            MediaRequestResponse requestResponse = await PictureSelectSupport();

            byte[] data = null;

            if (requestResponse == MediaRequestResponse.Success)
            {
                try
                {
                    PickMediaOptions pickOption = new PickMediaOptions
                    {
                        SaveMetaData = true
                    };

                    var mediaFile = await CrossMedia.Current.PickPhotoAsync(pickOption);

                    if (null == mediaFile)
                    {
                        requestResponse = MediaRequestResponse.NoData;
                    }
                    else
                    {
                        var imageStream = mediaFile.GetStreamWithImageRotatedForExternalStorage();

                        // Reading Length on a stream that does not support it throws
                        // NotSupportedException, which the catch below reports as NotSupported.
                        if (imageStream.Length <= 0)
                        {
                            requestResponse = MediaRequestResponse.NoData;
                        }
                        else
                        {
                            requestResponse = MediaRequestResponse.Success;
                            data = new byte[imageStream.Length];
                            // Reads until the buffer is full; a stream that ends early is
                            // reported as an error.
                            if (!await ReadFullyAsync(imageStream, data))
                            {
                                requestResponse = MediaRequestResponse.UnknownError;
                                data = null;
                            }
                        }
                    }
                }
                catch (NotSupportedException e)
                {
                    Log.Error("NotSupportedException:", e);
                    requestResponse = MediaRequestResponse.NotSupported;
                }
            }

            return new Tuple<MediaRequestResponse, byte[]>(requestResponse, data);
        }

        private async Task<MediaRequestResponse> PictureSelectSupport()
        {
            if (false == CrossMedia.Current.IsPickPhotoSupported)
            {
                return MediaRequestResponse.NotSupported;
            }

            return await CheckPermssionStatus(new Permission[] { Permission.Photos});
        }

        /// <summary>
        /// Follows the same steps as PictureSelect, but captures a photo, defaults to the front
        /// camera and needs both Camera and Storage permissions.
        /// </summary>
        public async Task<Tuple<MediaRequestResponse, byte[]>> PictureTake()
        {
            await Init();

            MediaRequestResponse requestResponse = await PictureTakeSupport();

            byte[] data = null;

            if (requestResponse == MediaRequestResponse.Success)
            {
                try
                {
                    var takeFace = new StoreCameraMediaOptions
                    {
                        RotateImage = true,
                        AllowCropping = false,
                        DefaultCamera = CameraDevice.Front
                    };

                    var mediaFile = await CrossMedia.Current.TakePhotoAsync(takeFace);

                    if (null == mediaFile)
                    {
                        requestResponse = MediaRequestResponse.NoData;
                    }
                    else
                    {
                        var imageStream = mediaFile.GetStream();

                        if (imageStream.Length <= 0)
                        {
                            requestResponse = MediaRequestResponse.NoData;
                        }
                        else
                        {
                            data = new byte[imageStream.Length];
                            await imageStream.ReadAsync(data, 0, (int)imageStream.Length);
                            requestResponse = MediaRequestResponse.Success;
                        }
                    }
                }
                catch (NotSupportedException e)
                {
                    Log.Error("NotSupportedException:", e);
                    requestResponse = MediaRequestResponse.NotSupported;
                }
            }

            return new Tuple<MediaRequestResponse, byte[]>(requestResponse, data);
        }

        private async Task<MediaRequestResponse> PictureTakeSupport()
        {
            if (false == CrossMedia.Current.IsTakePhotoSupported)
            {
                return MediaRequestResponse.NotSupported;
            }

            return await CheckPermssionStatus(new Permission[] { Permission.Camera, Permission.Storage });
        }
        
        /// <summary>
        /// Unlike the other media methods, its support check asks for no permission and only tests
        /// whether the plugin can pick video.
        /// </summary>
        public async Task<Tuple<MediaRequestResponse, byte[]>> VideoSelect()
        {
            await Init();

            MediaRequestResponse requestResponse = await VideoSelectSupport();

            byte[] data = null;

            if(requestResponse == MediaRequestResponse.Success)
            {
                try
                {
                    var mediaFile = await CrossMedia.Current.PickVideoAsync();

                    if (null == mediaFile)
                    {
                        requestResponse = MediaRequestResponse.NoData;
                    }
                    else
                    {
                        var videoStream = mediaFile.GetStreamWithImageRotatedForExternalStorage();

                        if (videoStream.Length <= 0)
                        {
                            requestResponse = MediaRequestResponse.NoData;
                        }
                        else
                        {
                            requestResponse = MediaRequestResponse.Success;
                            data = new byte[videoStream.Length];
                            await videoStream.ReadAsync(data, 0, (int)videoStream.Length);
                        }
                    }
                }
                catch (NotSupportedException e)
                {
                    Log.Error("NotSupportedException:", e);
                    requestResponse = MediaRequestResponse.NotSupported;
                    data = null;
                }
            }

            return new Tuple<MediaRequestResponse, byte[]>(requestResponse, data);
        }

        private async Task<MediaRequestResponse> VideoSelectSupport()
        {
            // Task.Delay(0) completes at once, so the check runs synchronously.
            await Task.Delay(0);

            if (!CrossMedia.Current.IsPickVideoSupported)
            {
                return MediaRequestResponse.NotSupported;
            }

            return MediaRequestResponse.Success;
        }

        /// <summary>
        /// Besides NotSupportedException, it also turns any other exception into UnknownError with
        /// null data, which the other media methods do not do.
        /// </summary>
        public async Task<Tuple<MediaRequestResponse, byte[]>> VideoTake()
        {
            await Init();

            MediaRequestResponse requestResponse = await VideoTakeSupport();

            byte[] data = null;

            if (requestResponse == MediaRequestResponse.Success)
            {
                try
                {
                    var storeVideoOption = new StoreVideoOptions
                    {
                        DefaultCamera = CameraDevice.Front,
                        SaveMetaData = true,
                        SaveToAlbum = false,
                        RotateImage = true
                    };

                    var mediaFile = await CrossMedia.Current.TakeVideoAsync(storeVideoOption);

                    if (null == mediaFile)
                    {
                        requestResponse = MediaRequestResponse.NoData;
                    }
                    else
                    {
                        var videoStream = mediaFile.GetStream();

                        if (videoStream.Length <= 0)
                        {
                            requestResponse = MediaRequestResponse.NoData;
                        }
                        else
                        {

                            data = new byte[videoStream.Length];
                            requestResponse = MediaRequestResponse.Success;
                            // Same full-buffer read as PictureSelect: a stream that ends early
                            // downgrades Success to UnknownError.
                            if (!await ReadFullyAsync(videoStream, data))
                            {
                                requestResponse = MediaRequestResponse.UnknownError;
                                data = null;
                            }
                        }
                    }
                }
                catch (NotSupportedException e)
                {
                    Log.Error("NotSupportedException:", e);
                    requestResponse = MediaRequestResponse.NotSupported;
                    data = null;
                } catch(Exception e)
                {
                    Log.Error("Unexpected Exception:", e);
                    requestResponse = MediaRequestResponse.UnknownError;
                    data = null;
                }
            }

            return new Tuple<MediaRequestResponse, byte[]>(requestResponse, data);
        }

        private async Task<MediaRequestResponse> VideoTakeSupport()
        {
            if (false == CrossMedia.Current.IsTakeVideoSupported)
            {
                return MediaRequestResponse.NotSupported;
            }

            return await CheckPermssionStatus(new Permission[] { Permission.Camera, Permission.Storage });
        }

        /// <summary>
        /// Every playback, seek and state method in this class acts on this one player.
        /// </summary>
        private readonly ISimpleAudioPlayer _audioPlayer;

        /// <summary>
        /// Invoked when the audio playback has ended
        /// </summary>
        private System.Action _audioPlaybackFinished = null;

        /// <summary>
        /// Clears any earlier callback first, so a missing file or a failed load leaves no old
        /// callback to fire. The new callback is stored only when Load succeeds, and Play starts
        /// right after. Returns false when the file is missing or Load fails.
        /// </summary>
        public bool PlayAudioFromFile(string folderPath, string fileName,Action playbackFinished)
        {
            _audioPlaybackFinished = null;

            if(!_fileSystem.FileExists(folderPath,fileName))
            {
                Log.Info($"Unable to location file {fileName} at {folderPath}");
                return false;
            }

            var filePath = _fileSystem.GetFileReadStream(folderPath, fileName);

            // Load receives the read stream returned by the file system.
            var isPlaying = _audioPlayer.Load(filePath);

            if (isPlaying)
            {
                _audioPlaybackFinished = playbackFinished;
                _audioPlayer.Play();
            }

            return isPlaying;
        }

        /// <summary>
        /// Fetches the URL, loads the response stream into the player, sets the volume and plays.
        /// onStreamLoaded fires only after a successful load and Play. Any exception, including a
        /// non-success status raised by EnsureSuccessStatusCode, goes to onStreamLoadFail; an
        /// exception before Load leaves the result false.
        /// </summary>
        public virtual async Task<bool> PlayAudioFromUrl(string url, Action playbackFinished, Action onStreamLoaded, Action<System.Exception> onStreamLoadFail)
        {
            bool ret = false;
            _audioPlaybackFinished = null;

            try
            {
                using (var _httpClient = new HttpClient())
                {

                    using (var response = await _httpClient.GetAsync(url))
                    {
                        response.EnsureSuccessStatusCode();
                        var filePath = await response.Content.ReadAsStreamAsync();

                        ret = _audioPlayer.Load(filePath);
                        _audioPlayer.Volume = 100;

                        if (ret)
                        {
                            _audioPlaybackFinished = playbackFinished;
                            _audioPlayer.Play();
                            onStreamLoaded?.Invoke();
                        }
                    }
                }
            }catch(Exception e)
            {
                onStreamLoadFail?.Invoke(e);
            }

            return ret;
        }

        public virtual void Seek(double position)
        {
            _audioPlayer?.Seek(position);
        }
         
        /// <summary>
        /// Returns true only when it called Play, meaning the player was not already playing; a
        /// call made while playing does nothing and returns false.
        /// </summary>
        public virtual bool PlayAudio()
        {
            if (!_audioPlayer.IsPlaying)
            {
                _audioPlayer.Play();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stop and Pause act only while the player is playing and report whether they did
        /// anything.
        /// </summary>
        public virtual bool StopAudio()
        {
            if (_audioPlayer.IsPlaying)
            {
                _audioPlayer.Stop();
                return true;
            }

            return false;
        }

        public virtual bool PauseAudio()
        {
            if (_audioPlayer.IsPlaying)
            {
                _audioPlayer.Pause();
                return true;
            }

            return false;
        }

        public virtual void Dispose()
        {
            _audioPlayer?.Dispose();
        }
    }
}
