/*
 * Device media access: picking or capturing pictures and videos, and audio playback from a file or
 * a URL with queries for position, volume, balance and looping. Each capture or pick returns an
 * outcome code paired with the media bytes, and the service is disposable.
 */
using System;
using System.Threading.Tasks;

namespace GarmeRia.Device.Services
{
    public enum MediaRequestResponse
    {
        Success,
        NotSupported,
        PermissionDenied,
        NoData,
        NotEnoughSpace,
        UnknownError
    }

    public interface IMediaService: IDisposable
    {
        Task Init();

        /// <summary>
        /// Item1 carries the MediaRequestResponse outcome and Item2 the bytes.
        /// </summary>
        Task<Tuple<MediaRequestResponse, byte[]>> PictureSelect();
        
        Task<Tuple<MediaRequestResponse, byte[]>> PictureTake();
        Task<Tuple<MediaRequestResponse, byte[]>> VideoSelect();
        Task<Tuple<MediaRequestResponse, byte[]>> VideoTake();

        // Audio
        double Duration();
        double CurrentPosition();
        double Volume();
        double Balance();
        bool IsPlaying();
        bool Loop();
        bool CanSeek();

        bool PlayAudioFromFile(string folder, string fileName, Action playbackFinished = null);
        /// <summary>
        /// URL playback reports through callbacks: when the stream has loaded, when loading fails
        /// with its exception, and when playback finishes.
        /// </summary>
        Task<bool> PlayAudioFromUrl(string url, Action playbackFinished, Action onStreamLoaded, Action<Exception> onStreamLoadFail);
        bool StopAudio();
        bool PauseAudio();
        bool PlayAudio();
        void Seek(double position);
    }
}
