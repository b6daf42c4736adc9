using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalmetix.Threading
{
    /// <summary>
    /// Thread safe queue: producers add items, consumers wait for them.
    /// </summary>
    public class ProducerConsumer<T> where T : class
    {
        private readonly Queue<T> _queue = new Queue<T>();

        public void Produce(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                // Pulse wakes one waiting consumer for each item enqueued.
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// Waits until an item is available and returns it.
        /// </summary>
        public T Consume()
        {
            return Consume(Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Waits at most <paramref name="timeout"/> for an item; returns null when the time runs out.
        /// </summary>
        public T Consume(TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            lock (_queue)
            {
                // The count is checked again after each wake, because another consumer may already
                // have taken the item.
                while (_queue.Count == 0)
                {
                    if (timeout == Timeout.InfiniteTimeSpan)
                    {
                        // A null item can be queued, but a consumer using a timeout cannot tell it
                        // apart from a timeout.
                        Monitor.Wait(_queue);
                    }
                    else
                    {
                        TimeSpan remaining = end - DateTime.Now;
                        // Wait returns false on timeout, with the lock held again. An item may
                        // still have arrived meanwhile, so the count decides.
                        if (remaining <= TimeSpan.Zero || !Monitor.Wait(_queue, remaining))
                        {
                            if (_queue.Count == 0) return null;
                        }
                    }
                }
                return _queue.Dequeue();
            }
        }
    }
}
