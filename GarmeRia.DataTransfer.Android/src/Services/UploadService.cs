using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using GarmeRia.Core;
using GarmeRia.DataTransfer.Models;

namespace GarmeRia.DataTransfer.Android.Services
{
    /// <summary>
    /// A foreground service that sends the upload queue once per start: PreUpload, the queued
    /// transfers, PostUpload, then it stops itself. A start while a run is going is ignored.
    /// </summary>
    public abstract class UploadService : Service
    {
        /// <summary>Channel of the ongoing upload notification.</summary>
        public const string ChannelId = "data_transfer_upload";

        private const int NotificationId = 0x5550;

        private static int _running;
        private IGrpcMap _grpcMap;

        /// <summary>Sets the map that gives the gRPC requests of queued grpc:// records.</summary>
        protected void SetGrpcMap(IGrpcMap grpcMap)
        {
            _grpcMap = grpcMap;
        }

        /// <summary>Runs before the queue is sent.</summary>
        public virtual Task PreUpload()
        {
            return Task.CompletedTask;
        }

        /// <summary>Runs after the queue is sent.</summary>
        public virtual Task PostUpload()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var notification = new Notification.Builder(this, ChannelId).SetContentTitle("Uploading").Build();
            StartForeground(NotificationId, notification);
            if (Interlocked.Exchange(ref _running, 1) == 0)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await UploadAsync();
                    }
                    finally
                    {
                        Interlocked.Exchange(ref _running, 0);
                        StopSelfResult(startId);
                    }
                });
            }

            return StartCommandResult.NotSticky;
        }

        /// <summary>One run: PreUpload, the queue, PostUpload; errors are logged.</summary>
        public async Task UploadAsync()
        {
            try
            {
                await PreUpload();
                var builder = DataTransferDalBuilderAndroid.Current;
                if (builder == null)
                {
                    Log.Warning("DataTransfer: the app has not made its upload queue yet");
                }
                else
                {
                    var sent = await builder.BuildUploader(_grpcMap).UploadAsync();
                    Log.Info($"DataTransfer: {sent} transfers sent");
                }

                await PostUpload();
            }
            catch (Exception ex)
            {
                Log.Error("DataTransfer: upload run failed", ex);
            }
        }
    }
}
