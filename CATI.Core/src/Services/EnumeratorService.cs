using CATI.Core.Models;
using CATI.Core.Network;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.FileSystem.Common;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Network;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.AuthenticationEmail.Network;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using CATI.Core.Storage;

namespace CATI.Core.Services
{
    /// <summary>
    /// Holds the enumerator profile, IP lookup data, side-door user and cached billing data.
    /// Profile and IP data are persisted; billing data lives only in memory until
    /// ClearCachedBillingData.
    /// </summary>
    public class EnumeratorService : IAppUserData
    {
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
        private readonly IKeyValueStorage _keyValueStorage;
        private readonly IFileSystemMobile _fileSystem;
        private readonly IAuthenticationProvider _authProvider;
        private readonly AppDatabase _appDb;

        //const
        private readonly string KEY_ENUMERATOR_INFO = "EnumeratorInfo";
        private readonly string KEY_IP_DATA = "IpData";
        /// <summary>
        /// The cache is filled NETWORK_PAGE_SIZE items per request and sliced into service pages of
        /// SERVICE_PAGE_SIZE. With 100 and 10, one network page serves ten service pages.
        /// </summary>
        public const int NETWORK_PAGE_SIZE = 100;
        /// <summary>
        /// If the <see cref="NETWORK_PAGE_SIZE"/> is greater than the SERVICE_PAGE_SIZE, then SERVICE_PAGE_SIZE MUST be a divisor of NETWORK_PAGE_SIZE.
        /// This is required for this service as described in the javadoc for <see cref="GetPendingTransactionsAsync(int)"/>. If this is not the case,
        /// then there will be transactions left out. This will have caused crashes in some of the logic when looking for the transaction at index
        /// NETWORK_PAGE_SIZE, as the transaction was not in the List as it wasn't requested.
        /// </summary>
        public const int SERVICE_PAGE_SIZE = 10;

        //fields
        private string _sideDoorUser;
        private ResponseIpData _ipData;
        private EnumeratorInfo _enumeratorInfo;

        private ResponseBillingBalance _billingBalance;
        private IList<BillingTransaction> _pendingTransactions = new List<BillingTransaction>();
        /// <summary>
        /// -1 means the total is unknown, so the next request goes to the network. The same applies
        /// to the processed total.
        /// </summary>
        private long _pendingTransactionsTotal = -1;
        private IList<BillingTransaction> _processedTransactions = new List<BillingTransaction>();
        private long _processedTransactionsTotal = -1;
        private ResponseBillingCashOutModes _cashOutModes;

        public EnumeratorService(IRestService restService, INetworkSettings networkSettings,
            IKeyValueStorage keyValueStorage, IFileSystemMobile fileSystem, IAuthenticationProvider authProvider, AppDatabase appDb)
        {
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _authProvider = authProvider ?? throw new ArgumentNullException(nameof(authProvider));
            _appDb = appDb ?? throw new ArgumentNullException(nameof(AppDatabase));
        }
    #region load
        /// <summary>
        /// Reads from the app database under KEY_ENUMERATOR_INFO, defaulting to an empty
        /// EnumeratorInfo so that UserId and Email can be read before any download.
        /// </summary>
        public void Load()
        {
            // Load EnumeratorInfo from key store first so the app is usable while the app attempts to download this info
            _enumeratorInfo = _appDb.GetObject<EnumeratorInfo>(KEY_ENUMERATOR_INFO, new EnumeratorInfo());
        }

    #endregion load
    #region ipdata & userid

        /// <summary>
        /// Goes through the EnumeratorInfo getter, so a null backing field is replaced rather than
        /// dereferenced.
        /// </summary>
        public string UserId { get { return EnumeratorInfo.UserId; } }

        public string SideDoorUser
        {
            get { return _sideDoorUser; }
            private set { _sideDoorUser = value; }
        }

        public void ClearSideDoorUser()
        {
            _sideDoorUser = null;
        }

        public void SetSideDoorUser(string user)
        {
            _sideDoorUser = user;
        }

        public ResponseIpData IpData
        {
            get
            {
                // Loaded lazily from key-value storage and attached to the app's log data. If
                // nothing is stored, it stays null and the load is retried on the next read.
                if (_ipData == null)
                {
                    _ipData = _keyValueStorage.GetObject<ResponseIpData>(KEY_IP_DATA, null);
                    if(Application.Current is CatiApp app)
                    {
                        app.LogData.AddExtraData("ipData", _ipData);
                    }

                }
                return _ipData;
            }
            private set
            {
                _ipData = value;
            }
        }

        public EnumeratorInfo EnumeratorInfo {
            get
            {
                // Read before Load or after a null was set: this is logged as critical, then
                // refilled from key-value storage or with an empty instance.
                if(_enumeratorInfo == null)
                {
                    // just to debug if we have this situation
                    ArgumentNullException e = new ArgumentNullException( nameof(_enumeratorInfo) + " is null");
                    Log.Critical($"{nameof(_enumeratorInfo)} is null and has not been set. Creating an empty one to ensure the stability of the application.", e);
                    _enumeratorInfo = _keyValueStorage.GetObject<EnumeratorInfo>(KEY_ENUMERATOR_INFO, new EnumeratorInfo());
                }
                return _enumeratorInfo;
			}
			private set
			{
                _enumeratorInfo = value;
            }
        }

        /// <summary>
        /// Deletes the stored copy and replaces the in-memory one with an empty instance, not null,
        /// so the getter's fallback path is not triggered.
        /// </summary>
        public void ClearEnumeratorInfo()
        {
            _keyValueStorage.ClearKey(KEY_ENUMERATOR_INFO);
            _enumeratorInfo = new EnumeratorInfo();
            if (Application.Current is CatiApp app)
            {
                app.LogData.AddExtraData("enumerator", _enumeratorInfo);
            }
        }

        public void SetEnumeratorInfo(EnumeratorInfo info)
        {
            // Null is refused only when info is already held. With nothing held, null is set and
            // passed to storage.
            if (info == null && _enumeratorInfo != null)
            {
                Log.Critical("info is null and would erase existing enumerator info. Nothing will happen. If you intend to erase the existing enumerator info, use ClearEnumeratorInfo().");
                return;
            }
            EnumeratorInfo = info;
            if (Application.Current is CatiApp app)
            {
                app.LogData.AddExtraData("enumerator", info);
            }
            // Memory and log data are updated before the unawaited write, so reads straight after
            // see the new info even before it is stored.
            ThreadHelper.RunOffUiThread(async () =>
            {
                await SaveEnumeratorInfoAsync(info);
            });
        }

        private Task SaveEnumeratorInfoAsync(EnumeratorInfo info)
        {
            _keyValueStorage.PutObject(KEY_ENUMERATOR_INFO, info);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Task.Delay(0) is already complete, so the method continues synchronously on the caller's
        /// thread.
        /// </summary>
        public async Task ClearIpDataAsync()
        {
            //Not sure how this works, but want it to be async for save to storage so dont have to wait
            await Task.Delay(0);
            _keyValueStorage.ClearKey(KEY_IP_DATA);
            _ipData = null;
        }

        private async Task SaveIpDataAsync(ResponseIpData ipData)
        {
            await Task.Delay(0);
            _keyValueStorage.PutObject(KEY_IP_DATA, ipData);
        }

        /// <summary>
        /// Updates the ipdata in memory then sets it asynchronously to storage
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateIpDataAsync()
        {
            // Uses CustomIpDataEndpoint when configured, else the default lookup endpoint. On
            // failure, the held IP data and storage are left as they were.
            ResponseIpData ipData = await new RequestIpData(_networkSettings.AuthProvider).DoRequestAsync(_restService,
                CatiApp.Config.CustomIpDataEndpoint ?? RequestIpData.IP_LOOKUP_ENDPOINT);
            ResponseIpData response = ipData;

            if (response.IsSuccess())
            {
                //set into memory
                _ipData = response;
                if (Application.Current is CatiApp app)
                {
                    app.LogData.AddExtraData("ipData", _ipData);
                }
                //this isn't urgent, so can run in background asynchronously without waiting
                ThreadHelper.RunOffUiThread(async () =>
                {
                    await SaveIpDataAsync(response);
                });
            }

            return response.IsSuccess();
        }

    #endregion ipdata & userid
    #region billing data

        /// <summary>
        /// Setting both totals back to -1 forces the next transaction request to refetch from the
        /// network.
        /// </summary>
        public void ClearCachedBillingData()
        {
            _billingBalance = null;
            _pendingTransactions = new List<BillingTransaction>();
            _pendingTransactionsTotal = -1;
            _processedTransactions = new List<BillingTransaction>();
            _processedTransactionsTotal = -1;
            _cashOutModes = null;
        }

        /// <summary>
        /// Only a successful response is cached. A failed one is returned, and the next call tries
        /// again. The redownload flag drops the cache first.
        /// </summary>
        public async Task<ResponseBillingBalance> GetBallanceAsync(bool redownload = false)
        {
            if (redownload)
            {
                _billingBalance = null;
            }
            if (_billingBalance != null)
            {
                return _billingBalance;
            }
            return await RefreshBallance();
        }

        private async Task<ResponseBillingBalance> RefreshBallance()
        {
            ResponseBillingBalance response = await new RequestBillingBalance(CatiApp.Config.UseMockBilling).DoRequestAsync(
                _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider
            );
            // Update
            if (response.IsSuccess())
            {
                _billingBalance = response;
            }

            return response;
        }

        public async Task<BillingTransaction> GetTransaction(long transactionId)
        {
            var response = await new RequestBillingTransaction(transactionId, CatiApp.Config.UseMockBilling).DoRequestAsync(
                _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider
            );

            if (response.IsSuccess())
            {
                // Update the pending and processed transactions
                int index = -1;
                // Matching uses BillingTransaction equality. A transaction found in either cached
                // list is replaced in place; one not found is not added.
                index = _pendingTransactions.IndexOf(response);
                if (index >= 0)
                {
                    _pendingTransactions[index] = response;
                }
                index = _processedTransactions.IndexOf(response);
                if (index >= 0)
                {
                    _processedTransactions[index] = response;
                }
            }

            return response;
        }

        /// <summary>
        /// Retrieves either all available pending transactions or up to the first <see cref="SERVICE_PAGE_SIZE"/> pending transactions.
        /// </summary>
        /// <param name="page">1 is the first page</param>
        /// <returns><see cref="ResponseBillingTransactions.Items"/> will be a list up to length <see cref="SERVICE_PAGE_SIZE"/></returns>
        public async Task<ResponseBillingPendingTransactions> GetPendingTransactionsAsync(int page = 1)
        {
            ResponseBillingPendingTransactions response = null;
            // Pages start at 1 here: page 3 gives indices 20 to 29.
            int start = (page - 1) * SERVICE_PAGE_SIZE;
            int end = start + SERVICE_PAGE_SIZE;
            // End is clamped to a known positive total. A total of 0 or -1 skips the clamp.
            if (_pendingTransactionsTotal > 0 && end > _pendingTransactionsTotal)
            {
                end = (int)_pendingTransactionsTotal;
            }
            // Fetches when the total is unknown or the cache does not reach end. networkPage =
            // start / 100 + 1, so start 230 fetches network page 3, items 200 to 299.
            if (_pendingTransactionsTotal < 0 || end > _pendingTransactions.Count)
            {
                // we need to update the cached pending transactions to get the data
                int networkPage = (start / NETWORK_PAGE_SIZE) + 1; // add one since network uses 1 for first page while service uses 0
                response = await UpdatePendingTransactions(networkPage);
                if (response.IsSuccess())
                {
                    // The fetched items are already appended to the cache. Items is emptied so the
                    // loop below fills it with just the requested slice.
                    response.Items = new List<BillingTransaction>(); // it is just an empty version of the other as a workaround
                }
            }
            else
            {
                // just fake a response
                response = new ResponseBillingPendingTransactions
                {
                    HttpCode = 200,
                    NetworkEx = null,
                    TotalRecords = _pendingTransactionsTotal,
                    Items = new List<BillingTransaction>()
                };
            }
            if (response.IsSuccess())
            {
                // Clamped again against the total just returned, which may differ from the one
                // held before the fetch.
                if (end > response.TotalRecords)
                {
                    end = (int)response.TotalRecords;
                }
                // move this foor loop into the if/else statement if we ever need a full list so we don't loop through twice
                for (int i = start; i < end; i++)
                {
                    // Cache index i is taken to be item i. This holds only while network pages
                    // were appended in order.
                    response.Items.Add(_pendingTransactions[i]);
                }
            }
            return response;
        }

        /// <summary>
        /// Updates the total and appends the items on success. The cached list is replaced only
        /// when page is 0.
        /// </summary>
        private async Task<ResponseBillingPendingTransactions> UpdatePendingTransactions(int page)
        {
            // from our documentation, we can't be sure we have the full page. To ensure we have the whole page, update with one page
            // from network first. We also know it is ordered by datetime
            ResponseBillingPendingTransactions response = await new RequestBillingPendingTransactions(page, NETWORK_PAGE_SIZE, CatiApp.Config.UseMockBilling).DoRequestAsync(
                _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider
            );
            if(response.IsSuccess())
            {
                if(_pendingTransactionsTotal != response.TotalRecords)
                {
                    _pendingTransactionsTotal = response.TotalRecords;
                }
                if(page == 0)
                {
                    _pendingTransactions = new List<BillingTransaction>();
                }
                foreach(BillingTransaction bt in response.Items)
                {
                    _pendingTransactions.Add(bt);
                }
            }
            return response;
        }

        /// <summary>
        /// Retrieves either all available processed transactions or up to the first <see cref="SERVICE_PAGE_SIZE"/> processed transactions.
        /// </summary>
        /// <param name="page">0 is the first page</param>
        /// <returns><see cref="ResponseBillingTransactions.Items"/> will be a list up to length <see cref="SERVICE_PAGE_SIZE"/></returns>
        public async Task<ResponseBillingTransactions> GetProcessedTransactionsAsync(int page = 0)
        {
            ResponseBillingTransactions response = null;
            // Pages start at 0 here, unlike pending: page 2 gives indices 20 to 29, served from
            // network page 1.
            int start = page * SERVICE_PAGE_SIZE;
            int end = start + SERVICE_PAGE_SIZE;
            if (_processedTransactionsTotal > 0 && end > _processedTransactionsTotal)
            {
                end = (int)_processedTransactionsTotal;
            }
            if (_processedTransactionsTotal < 0 || end > _processedTransactions.Count)
            {
                // we need to update the cached Processed transactions to get the data
                int networkPage = (start / NETWORK_PAGE_SIZE) + 1; // add one since network uses 1 for first page while service uses 0
                response = await UpdateProcessedTransactions(networkPage);
                if (response.IsSuccess())
                {
                    response.Items = new List<BillingTransaction>(); // it is just an empty version of the other as a workaround
                }
            }
            else
            {
                // just fake a response
                response = new ResponseBillingTransactions
                {
                    HttpCode = 200,
                    NetworkEx = null,
                    TotalRecords = _processedTransactionsTotal,
                    Items = new List<BillingTransaction>()
                };
            }
            if (response.IsSuccess())
            {
                if (end > response.TotalRecords)
                {
                    end = (int)response.TotalRecords;
                }
                // move this foor loop into the if/else statement if we ever need a full list so we don't loop through twice
                for (int i = start; i < end; i++)
                {
                    response.Items.Add(_processedTransactions[i]);
                }
            }
            return response;
        }

        /// <summary>
        /// Same caching as UpdatePendingTransactions: items are appended, and the list is replaced
        /// only when page is 0.
        /// </summary>
        private async Task<ResponseBillingTransactions> UpdateProcessedTransactions(int page = 1)
        {
            // from our documentation, we can't be sure we have the full page. To ensure we have the whole page, update with one page
            // from network first. We also know it is ordered by datetime
            ResponseBillingTransactions response = await new RequestBillingTransactions(page, NETWORK_PAGE_SIZE, CatiApp.Config.UseMockBilling).DoRequestAsync(
                _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider
            );
            if (response.IsSuccess())
            {
                if (_processedTransactionsTotal != response.TotalRecords)
                {
                    _processedTransactionsTotal = response.TotalRecords;
                }
                if(page == 0)
                {
                    _processedTransactions = new List<BillingTransaction>();
                }
                foreach (BillingTransaction bt in response.Items)
                {
                    _processedTransactions.Add(bt);
                }
            }
            return response;
        }

        /// <summary>
        /// Same rule as the balance: only a successful response is cached, and redownload drops the
        /// cache.
        /// </summary>
        public async Task<ResponseBillingCashOutModes> GetCashOutModesAsync(bool redownload = false)
        {
            if (redownload)
            {
                _cashOutModes = null;
            }
            if (_cashOutModes != null)
            {
                return _cashOutModes;
            }
            ResponseBillingCashOutModes response = await new RequestBillingCashOutModes().DoRequestAsync(
                _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider
            );
            if (response.IsSuccess())
            {
                _cashOutModes = response;
            }

            return response;
        }
        #endregion billing data
    }
}
