using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace GarmeRia.DataTransfer.Android.Services
{
    /// <summary>
    /// The upload run as a scheduled job: each start sends the queue once (PreUpload, the queue,
    /// PostUpload) without a foreground notification.
    /// </summary>
    public abstract class UploadJobService : Service
    {
        private readonly UploadRun _run;

        /// <summary>A job service.</summary>
        protected UploadJobService()
        {
            _run = new UploadRun(this);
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
            Task.Run(async () =>
            {
                await _run.UploadAsync();
                StopSelfResult(startId);
            });
            return StartCommandResult.NotSticky;
        }

        /// <summary>The upload run of the foreground service, calling this job's hooks.</summary>
        private class UploadRun : UploadService
        {
            private readonly UploadJobService _job;

            public UploadRun(UploadJobService job)
            {
                _job = job;
            }

            public override Task PreUpload()
            {
                return _job.PreUpload();
            }

            public override Task PostUpload()
            {
                return _job.PostUpload();
            }
        }
    }
}
