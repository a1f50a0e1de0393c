/*
 * Keeps a per-poll list of phone samples in key-value storage and fetches a fresh batch over gRPC
 * when no stored item is eligible. Callers peek at or pop the next eligible item, or set an item's
 * status by mobile number. Every change goes back through SaveGeoPollSample, which replaces a
 * sample with the same Guid or appends a new one. An item is eligible while it is Pending and its
 * demographics have not hit a quota in the survey cacher's results for that poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CATI.Core.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;

namespace CATI.Core.Services
{
#pragma warning disable CS8618
#pragma warning disable CS8625
    public class SampleService
    {
        /// <summary>
        /// The poll id is appended to this prefix, so each poll has its own stored list; for
        /// example, poll 42 uses the prefix followed by 42.
        /// </summary>
        private static readonly string KEY_GEOPOLL_SAMPLE = "GeoPollSample_";

        private readonly GarmeRia.KeyValueStorage.Common.IKeyValueStorage _keyValueStorage;
        private readonly GarmeRia.Network.Common.Services.IRestService _restService;
        private readonly GarmeRia.Network.Common.Models.INetworkSettings _networkSettings;
        private readonly GarmeRia.Package.Survey.Services.SurveyCacher _surveyCacher;
        private readonly GarmeRia.Network.Common.Services.IGrpcService _grpcService;

        /// <summary>
        /// This is null after a successful fetch, or after a failed one that carried no network
        /// exception.
        /// </summary>
        public Exception? LastNetworkEx { get; private set; }

        public SampleService(
            GarmeRia.KeyValueStorage.Common.IKeyValueStorage keyValueStorage,
            GarmeRia.Network.Common.Services.IRestService restService,
            GarmeRia.Network.Common.Services.IGrpcService grpcService, 
            GarmeRia.Network.Common.Models.INetworkSettings networkSettings,
            GarmeRia.Package.Survey.Services.SurveyCacher surveyCacher)
        {
            this._keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));
            this._restService = restService ?? throw new ArgumentNullException(nameof(restService));
            this._grpcService = grpcService ?? throw new ArgumentNullException(nameof(grpcService));
            this._networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            this._surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
        }

        /// <summary>
        /// Requests a batch for the poll with the configured endpoint and auth provider. On failure
        /// it returns null and keeps the response's network exception, logging it with the HTTP
        /// code when there is one.
        /// </summary>
        private async Task<CATI.Core.Models.QuaviVioSample?> GetGeoPollSampleAsync(long pollId)
        {
            GarmeRia.Core.Log.Developer($"Entering {nameof(GetGeoPollSampleAsync)}, PollId: {pollId}");

            this.LastNetworkEx = null;
            var response = await new GarmeRia.Package.Survey.Network.RequestQuaviVioSample(pollId)
                .FetchSampleAsync(this._grpcService, this._networkSettings.gRPCEndpoint, this._networkSettings.AuthProvider);

            if (response.IsSuccess())
            {
                return response.CreateQuaviVioSample(pollId);
            }
            this.LastNetworkEx = response.NetworkEx;
            if (response.NetworkEx != null)
            {
                GarmeRia.Core.Log.Error($"Failed {nameof(GetGeoPollSampleAsync)}, PollId: {pollId}, HttpCode: {response.HttpCode}", response.NetworkEx);
            }
            return null;
        }

        private List<CATI.Core.Models.QuaviVioSample> LoadSavedGeoPollSamples(long pollId)
        {
            // An empty list is the default when nothing is stored, and only non-null, unexpired
            // samples with items are kept. Emptied or expired samples therefore vanish the next
            // time the list is saved.
            return this._keyValueStorage.GetObject<List<CATI.Core.Models.QuaviVioSample>>(SampleService.KEY_GEOPOLL_SAMPLE + pollId.ToString(), new List<Models.QuaviVioSample>()).Where(s => s?.SampleData?.Any() == true && s?.IsExpired == false)?.ToList();
        }

        /// <summary>
        /// Callers that already hold and mutated the loaded list pass it as savedSamples, so the
        /// save uses those same objects instead of rereading storage.
        /// </summary>
        private void SaveGeoPollSample(CATI.Core.Models.QuaviVioSample sample, List<CATI.Core.Models.QuaviVioSample>? savedSamples = null)
        {
            var pollId = sample.PollId;
            if (pollId <= 0)
            {
                throw new ArgumentException("pollId must be greater than 0");
            }
            
            if (savedSamples is null)
            {
                savedSamples = this.LoadSavedGeoPollSamples(pollId);
            }

            if (savedSamples is null)
            {
                GarmeRia.Core.Log.Error($"Unable to pull any saved samples for {pollId} to save it");
                return;
            }

            var savedSample = savedSamples.FirstOrDefault(s => s.Guid == sample.Guid);
            if (savedSample is not null)
            {
                // Items that are not eligible are removed from the sample itself. An item a caller
                // just set to a non-Pending status therefore disappears from storage on this save.
                sample.SampleData = sample.SampleData.Where(i => this.IsSampleEligebleForInterview(i, pollId)).ToList();
                var index = savedSamples.IndexOf(savedSample);
                GarmeRia.Core.Log.Developer($"Updating sample item at index: {index}, PollId: {pollId}, Pending: {sample.SampleData.Count()}, SampleSize: {sample.Metadata.SampleSize}");
                savedSamples[index] = sample;
            }
            else
            {
                // For a new sample, other samples with no items left are dropped before it is
                // appended.
                savedSamples = savedSamples.Where(s => s.SampleData.Any()).ToList();
                savedSamples.Add(sample);    
            }


            this._keyValueStorage.PutObject(SampleService.KEY_GEOPOLL_SAMPLE + pollId.ToString(), savedSamples);
        }

        /// <summary>
        /// Numbers are compared with spaces removed and plus signs trimmed from both ends, so "+1
        /// 555" matches "1555". The first match is returned even when its state is unchanged, and
        /// null is returned when nothing matches.
        /// </summary>
        public async Task<GarmeRia.Package.Survey.Network.QuaviVioSampleItem?> UpdateSampleStateAsync(long pollId, string mobileNumber, GarmeRia.Package.Survey.Network.SampleStatus sampleStatus)
        {
            var samples = this.LoadSavedGeoPollSamples(pollId) ?? new List<Models.QuaviVioSample>();
            mobileNumber = mobileNumber?.Replace(" ", "").Trim(new char[]{ '+', ' '});
            foreach (var sample in samples)
            {
                var sampleItem = sample?.SampleData?.FirstOrDefault(i => i.MobileNumber.Replace(" ", "").Trim(new char[]{ '+', ' '}) == mobileNumber);
                if (sampleItem is not null)
                {
                    if (sampleItem.SampleState != sampleStatus)
                    {
                        sampleItem.SampleState = sampleStatus;
                        this.SaveGeoPollSample(sample, samples);

                        // The save above has already pruned this sample to eligible items, so this
                        // checks whether any Pending item remains.
                        if (!sample.SampleData.Any(s => s.SampleState == GarmeRia.Package.Survey.Network.SampleStatus.Pending))
                        {
                            GarmeRia.Core.Log.Developer("Local sample depleted. Trying to load some more.");

                            var newSample = await this.GetGeoPollSampleAsync(pollId);
                            if (newSample is not null)
                            {
                                this.SaveGeoPollSample(newSample, samples);
                            }
                        }
                    }

                    return sampleItem;
                }
            }
            
            return null;
        }

        public async Task<GarmeRia.Package.Survey.Network.QuaviVioSampleItem?> PeekAtGeoPollSampleAsync(long pollId)
        {
            // Passing Pending leaves a Pending item's state unchanged, so peeking writes nothing
            // unless a new batch had to be fetched.
            return await this.GeoPollSampleAsync(pollId, GarmeRia.Package.Survey.Network.SampleStatus.Pending);
        }

        public async Task<GarmeRia.Package.Survey.Network.QuaviVioSampleItem?> PopFromGeoPollSampleAsync(long pollId)
        {
            // The default Abandoned status consumes the item, so a later peek or pop moves on to
            // the next one.
            return await this.GeoPollSampleAsync(pollId);
        }

        /// <summary>
        /// Uses the first stored sample that holds an eligible item, fetching and saving a new
        /// batch when none does. It then returns that sample's first eligible item after setting it
        /// to sampleStatus.
        /// </summary>
        private async Task<GarmeRia.Package.Survey.Network.QuaviVioSampleItem?> GeoPollSampleAsync(long pollId, GarmeRia.Package.Survey.Network.SampleStatus sampleStatus = GarmeRia.Package.Survey.Network.SampleStatus.Abandoned)
        {
            GarmeRia.Core.Log.Developer($"Entering {nameof(GeoPollSampleAsync)}...");

            var samples = this.LoadSavedGeoPollSamples(pollId) ?? new List<Models.QuaviVioSample>();
            var sample = samples.FirstOrDefault(s => s.SampleData.Any(i => this.IsSampleEligebleForInterview(i, pollId)));

            // Check if the saved sample are consumed then check if do we have more samples, if not just load new one
            if (sample is null)
            {
                if (samples.Any())
                {
                    GarmeRia.Core.Log.Developer($"We run out of sample. Fetching some more. PollId: {pollId}");
                }
                
                var newSample = await this.GetGeoPollSampleAsync(pollId);
                if (newSample is not null)
                {
                    this.SaveGeoPollSample(newSample, samples);
                }
                // If the fetch fails, sample becomes null and the method returns null.
                sample = newSample;
            }

            var sampleItem = sample?.SampleData?.FirstOrDefault(i => this.IsSampleEligebleForInterview(i, pollId));
            if (sampleItem is not null)
            {
                if (sampleStatus != GarmeRia.Package.Survey.Network.SampleStatus.Pending && sampleItem.SampleState == GarmeRia.Package.Survey.Network.SampleStatus.Pending)
                {
                    GarmeRia.Core.Log.Developer($"Poping a new sampleItem for survey, PhoneNumber: {sampleItem.MobileNumber}");
                }
                else
                {
                    GarmeRia.Core.Log.Developer($"Peeking at the next Sample Item, PhoneNumber: {sampleItem.MobileNumber}");
                }

                // Saving only on a change keeps a peek free of writes, while a pop's save prunes
                // the now-Abandoned item.
                if (sampleItem.SampleState != sampleStatus)
                {
                    GarmeRia.Core.Log.Developer($"Updating sampleSatus to {sampleStatus}, PhoneNumber: {sampleItem.MobileNumber}");
                    sampleItem.SampleState = sampleStatus;
                    this.SaveGeoPollSample(sample, samples);
                }
            }
            else
            {

                // This only chooses the log text: either stored items exist but none is eligible,
                // or no items exist at all.
                if (samples?.Any(s => s.SampleData?.Any() == true) == true)
                {
                    GarmeRia.Core.Log.Developer($"No available sampleItem! Sample was depleted.. PollId:{pollId}");
                }
                else
                {
                    GarmeRia.Core.Log.Developer($"No available sampleItem!!! PollId:{pollId}");
                }
            }

            return sampleItem;
        }

        /// <summary>
        /// Returns true when stored samples exist but none has an eligible item, and false when one
        /// does. When no usable sample is stored, it returns true if an unexpired, itemless sample
        /// exists and null otherwise.
        /// </summary>
        public bool? IsLocalSampleDepleted(long pollId)
        {
            var samples = this.LoadSavedGeoPollSamples(pollId);
            if (samples?.Any() != true)
            {
                var storedSamples = this._keyValueStorage.GetObject<List<CATI.Core.Models.QuaviVioSample>>(SampleService.KEY_GEOPOLL_SAMPLE + pollId.ToString(), new List<Models.QuaviVioSample>());
                return storedSamples?.Any(s => s is not null && s.IsExpired == false) == true ? (bool?)true : null;
            }

            return !samples.SelectMany(s => s.SampleData).Any(i => this.IsSampleEligebleForInterview(i, pollId));
        }

        public bool IsSampleEligebleForInterview(GarmeRia.Package.Survey.Network.QuaviVioSampleItem sampleItem, long pollId)
        {
            return sampleItem.SampleState == GarmeRia.Package.Survey.Network.SampleStatus.Pending && !this.IsSampleItemQuotaReached(sampleItem, pollId);
        }

        public bool IsSampleItemQuotaReached(GarmeRia.Package.Survey.Network.QuaviVioSampleItem sampleItem, long pollId)
        {
            // Without cached quota results for the poll, keyed by the id as a string, no quota
            // counts as reached.
            if (!this._surveyCacher.QuotaResults.ContainsKey(pollId.ToString()))
            {
                return false;
            }

            return this._surveyCacher.IsQuotaReached(sampleItem.Demographics, (this._surveyCacher.QuotaResults[pollId.ToString()]).Results);
        }
    }
#pragma warning restore CS8618
#pragma warning restore CS8625
}
