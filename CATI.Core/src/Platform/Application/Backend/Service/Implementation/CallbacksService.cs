/*
 * Persists Callback records in a SQLite database through SQLite-net's async connection. Each
 * method creates an AbstractTask and starts a database call inside a shared lock. It returns the
 * task at once; a continuation later sets OperationResult and calls CompleteOperation(false).
 * Callers must wait for completion before reading OperationResult.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;
using GarmeRia.Core.Common.Threading;
using CATI.Core.Platform.Application.Backend.Service.Abstract;
using CATI.Core.Platform.Application.Backend.Model;

namespace CATI.Core.Platform.Application.Backend.Service.Implementation
{
    public class CallbacksService : ICallbacksService
    {
        /// <summary>
        /// Static, so every instance shares it, but it only serializes starting the queries, not
        /// their completion.
        /// </summary>
        static readonly object locker = new object();

        SQLiteAsyncConnection database;
        public CallbacksService(string dbPath)
        {
            this.database = new SQLiteAsyncConnection(dbPath);
        }

        public IAbstractTask<Callback> SaveCallbackEntryAsync(Callback entry)
        {
            var operation = new AbstractTask<Callback>((result) => { });
            operation.OperationResult = entry;

            lock (locker)
            {
                // int.Parse throws on a null or non-numeric QuestionnaireId; any value parsing to
                // zero, such as "0" or "00", completes immediately without inserting, still
                // returning the entry.
                if (int.Parse(entry.QuestionnaireId) != 0)
                    this.database.InsertAsync(entry).ContinueWith((task) =>
                     {
                         operation.OperationResult = entry;
                         operation.CompleteOperation(false);
                         return task;
                     });
                else
                    operation.CompleteOperation(false);
            }

            return operation;
        }


        public IAbstractTask<List<Callback>> GetCallbacksAsync()
        {
            IAbstractTask<List<Callback>> operation = new AbstractTask<List<Callback>>((result) => { });
            lock (locker)
            {
                this.database.Table<Callback>().ToListAsync().ContinueWith((task) =>
                {
                    operation.OperationResult = task.Result.ToList();
                    operation.CompleteOperation(false);
                    return task;
                });
            }

            return operation;
        }

        /// <summary>
        /// Completes with a null result when no stored row has this InstanceId.
        /// </summary>
        public IAbstractTask<Callback> GetCallbackRecord(string instanceId)
        {
            var operation = new AbstractTask<Callback>((result) => { });
            operation.OperationResult = null;

            lock (locker)
            {
                var query = this.database.Table<Callback>().Where(x => x.InstanceId == instanceId);

                query.FirstOrDefaultAsync().ContinueWith((task) =>
                {

                    operation.OperationResult = task.Result;
                    operation.CompleteOperation(false);
                    return task;
                });

                return operation;
            }
        }

        public IAbstractTask<Callback> UpdateTaskAsync(Callback task, CallbackStatus status)
        {

            var operation = new AbstractTask<Callback>((result) => { });
            operation.OperationResult = null;

            // Sets the status on the caller's object before the lookup, so it changes even when no
            // stored row matches.
            task.CallbackStatus = status;

            lock (locker)
            {
                var query = this.database.Table<Callback>().Where(x => x.InstanceId == task.InstanceId);

                query.FirstOrDefaultAsync().ContinueWith((t) =>
                {
                    // No matching row: completes with a null OperationResult and writes nothing.
                    if (t.Result == null)
                    {
                        operation.CompleteOperation(false);
                        return t;
                    }

                    // Only the status is copied onto the stored row, so other fields edited on the
                    // caller's object are not saved.
                    t.Result.CallbackStatus = task.CallbackStatus;
                    // Completion waits on this nested continuation, so the task ends only after
                    // the update finishes, returning the caller's object.
                    database.UpdateAsync(t.Result).ContinueWith((t1) =>
                    {
                        operation.OperationResult = task;
                        operation.CompleteOperation(false);

                        return t1;
                    });
                    return t;
                });

            }
            return operation;
        }

    }
}
