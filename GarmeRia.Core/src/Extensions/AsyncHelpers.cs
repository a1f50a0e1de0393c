/*
 * Runs async delegates to completion on the calling thread, and adds a timeout wrapper for tasks.
 * RunSync installs a private synchronization context, posts the delegate to it, and then drains
 * that context's queue on the caller's thread until the delegate posts a stop item. Awaits inside
 * the delegate that capture the context post their continuations back to this queue, so they run
 * on the same thread. An exception from the delegate is stored on the context and rethrown from
 * the loop inside an AggregateException. TimeoutAfter races a task against a delay and throws
 * TimeoutException when the delay finishes first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeRia.Core.Extensions
{
    public static class AsyncHelpers
    {
        /// <summary>
        /// Execute's an async Task method which has a void return value synchronously
        /// </summary>
        /// <param name="task">Task method to execute</param>
        public static void RunSync(Func<Task> task)
        {
            // The caller's context is restored afterwards, also when the task throws.
            var oldContext = SynchronizationContext.Current;
            var synch = new ExclusiveSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(synch);
            // The lambda is async void. Its first segment runs when the loop dequeues it, and
            // later segments are posted back to the same queue. The finally block queues the stop
            // item on success and on failure.
            synch.Post(async _ =>
            {
                try
                {
                    await task();
                }
                catch (Exception e)
                {
                    // Stored before the rethrow so that BeginMessageLoop sees it as soon as the
                    // current callback returns and throws before it runs the queued stop item.
                    synch.InnerException = e;
                    throw;
                }
                finally
                {
                    synch.EndMessageLoop();
                }
            }, null);
            try
            {
                // Blocks this thread until the stop item sets done, or until the delegate's stored
                // exception is rethrown.
                synch.BeginMessageLoop();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
        }

        /// <summary>
        /// Execute's an async Task&lt;T&gt; method which has a T return type synchronously
        /// </summary>
        /// <typeparam name="T">Return Type</typeparam>
        /// <param name="task">Task&lt;T&gt; method to execute</param>
        /// <returns></returns>
        public static T RunSync<T>(Func<Task<T>> task)
        {
            var oldContext = SynchronizationContext.Current;
            var synch = new ExclusiveSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(synch);
            // ret is captured by the lambda and assigned on this thread when the awaited result
            // arrives. It is read only after the loop has ended.
            T ret = default(T);
            synch.Post(async _ =>
            {
                try
                {
                    ret = await task();
                }
                catch (Exception e)
                {
                    synch.InnerException = e;
                    throw;
                }
                finally
                {
                    synch.EndMessageLoop();
                }
            }, null);
            try
            {
                synch.BeginMessageLoop();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
            return ret;
        }

        /// <summary>
        /// Holds posted callbacks in a FIFO queue that only BeginMessageLoop's thread drains. Post
        /// may be called from other threads, such as thread-pool completions, so the queue is
        /// locked and the event wakes the waiting loop.
        /// </summary>
        private class ExclusiveSynchronizationContext : SynchronizationContext
        {
            private readonly AutoResetEvent workItemsWaiting = new AutoResetEvent(false);
            private readonly Queue<Tuple<SendOrPostCallback, object>> items = new Queue<Tuple<SendOrPostCallback, object>>();
            /// <summary>
            /// Only the stop item, which runs inside the loop, sets this flag, so it is written and
            /// read on one thread.
            /// </summary>
            private bool done;
            public Exception InnerException { get; set; }

            public override void Send(SendOrPostCallback d, object state)
            {
                throw new NotSupportedException("We cannot send to our same thread");
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (items)
                {
                    items.Enqueue(Tuple.Create(d, state));
                }
                // An AutoResetEvent stays signalled when nobody is waiting, so a post that arrives
                // while the loop is busy makes the next WaitOne return at once.
                workItemsWaiting.Set();
            }

            public void EndMessageLoop()
            {
                // Queued rather than set directly, so callbacks posted before the stop item still
                // run first in FIFO order.
                Post(_ => done = true, null);
            }

            public void BeginMessageLoop()
            {
                while (!done)
                {
                    Tuple<SendOrPostCallback, object> task = null;
                    lock (items)
                    {
                        if (items.Count > 0)
                        {
                            task = items.Dequeue();
                        }
                    }
                    if (task != null)
                    {
                        task.Item1(task.Item2);
                        // Checked after every callback. A failure is seen right after the callback
                        // that caught it and stored InnerException.
                        if (InnerException != null) // the method threw an exeption
                        {
                            throw new AggregateException("AsyncHelpers.Run method threw an exception.", InnerException);
                        }
                    }
                    else
                    {
                        workItemsWaiting.WaitOne();
                    }
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                // Copies are the same instance, so any copy still feeds this queue.
                return this;
            }
        }

        /// <summary>
        /// Converts with TimeSpan.FromSeconds, so 2.5 means two and a half seconds.
        /// </summary>
        public async static Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, double timeoutSeconds)
        {
            return await TimeoutAfter<TResult>(task, TimeSpan.FromSeconds(timeoutSeconds));
        }

        public async static Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                // WhenAny does not throw for a faulted task; it returns whichever task finished
                // first. The token cancels only the delay, and the original task keeps running
                // after a timeout.
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    // Stops the pending delay timer once the task has won the race.
                    timeoutCancellationTokenSource.Cancel();
                    return await task;  // Very important in order to propagate exceptions
                }
                else
                {
                    throw new TimeoutException("The operation has timed out.");
                }
            }
        }
    }
}
