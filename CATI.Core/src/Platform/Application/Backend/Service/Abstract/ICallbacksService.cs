/*
 * Contract for storing, listing, fetching by InstanceId and changing the status of Callback
 * records, with each call returning an IAbstractTask that completes once its work finishes.
 */
using System.Collections.Generic;
using GarmeRia.Core.Common.Threading;
using CATI.Core.Platform.Application.Backend.Model;

namespace CATI.Core.Platform.Application.Backend.Service.Abstract
{
    public interface ICallbacksService
    {
        IAbstractTask<Callback> SaveCallbackEntryAsync(Callback entry);

        IAbstractTask<List<Callback>> GetCallbacksAsync();

        IAbstractTask<Callback> GetCallbackRecord(string instanceId);

        IAbstractTask<Callback> UpdateTaskAsync(Callback entry, CallbackStatus status);
    }

}
