using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.DataTransfer.Models;

namespace GarmeRia.DataTransfer.Services
{
    /// <summary>
    /// The stored upload queue.
    /// </summary>
    public interface IDataTransferDal
    {
        /// <summary>Adds a record; its id.</summary>
        Task<int> AddAsync(DataTransferRecord record);

        /// <summary>The records still to send, oldest first.</summary>
        Task<IList<DataTransferRecord>> GetQueuedAsync();

        /// <summary>Saves a record's new state.</summary>
        Task UpdateAsync(DataTransferRecord record);
    }
}
