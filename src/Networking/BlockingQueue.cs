/*
 * A thread-safe FIFO of reference items. Producers Enqueue under a lock and signal an auto-reset
 * event. Consumers either poll with DequeueNonBlocking, which returns null when the queue is
 * empty, or wait in Dequeue until an item arrives, the shutdown handle fires or the timeout runs
 * out. Because null stands for empty, an enqueued null looks like an empty queue and ends a drain
 * loop early. After Close, Enqueue and every Dequeue variant throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace MIVEFEN.Networking
{
    internal sealed class BlockingQueue<T> : IBlockingQueue<T>, IDisposable where T : class
    {

        private Queue<T> _queue = new Queue<T>();
        private readonly object _lock = new object();
        /// <summary>
        /// An auto-reset event wakes at most one waiter and then resets, so several Enqueue calls
        /// before a wait leave a single signal; Dequeue checks the queue again on each pass, so it
        /// takes every item.
        /// </summary>
        private readonly AutoResetEvent _waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Index 1 in the wait arrays: signalling it makes a waiting Dequeue return null.
        /// SetShutdownWaitHandle can replace it.
        /// </summary>
        private EventWaitHandle _shutdownHandle = new ManualResetEvent(false);
        private bool disposed = false;

        internal BlockingQueue()
        {
        }

        public void Enqueue(T message)
        {
            if (disposed)
                throw new ObjectDisposedException("MessageQueue.waitHandle");
            
            lock (_lock)
            {
                _queue.Enqueue(message);
            }
            _waitHandle.Set();
        }

        public T DequeueNonBlocking()
        {
            if (disposed)
                throw new ObjectDisposedException("MessageQueue.waitHandle");
            
            lock (_lock)
            {
                try
                {
                    // Queue.Dequeue throws InvalidOperationException on an empty queue, and that
                    // is turned into a null result.
                    return _queue.Dequeue();
                }
                catch (InvalidOperationException)
                {
                    //Either queue was empty or was concurrently read and became empty
                    return null;
                }
            }
        }

        public T Dequeue()
        {
            if (disposed)
                throw new ObjectDisposedException("MessageQueue.waitHandle");

            T data = null;
            while (true)
            {
                lock (_lock)
                {
                    try
                    {
                        data = _queue.Dequeue();
                    }
                    catch (InvalidOperationException)
                    {
                        //Either queue was empty or was concurrently read and became empty
                    }
                }
                if (data != null)
                {
                    return data;
                }
                // WaitAny returns the index of the signalled handle: 0 means new data, so the loop
                // tries again, and 1 means shutdown.
                if (WaitHandle.WaitAny(new WaitHandle[] { _waitHandle, _shutdownHandle }) == 1)
                {
                    return null;
                }
            }
        }


        public T Dequeue(int timeout)
        {
            if (disposed)
                throw new ObjectDisposedException("MessageQueue.waitHandle");

            T data = null;
            while (true)
            {
                lock (_lock)
                {
                    try
                    {
                        data = _queue.Dequeue();
                    }
                    catch (InvalidOperationException)
                    {
                        //Either queue was empty or was concurrently read and became empty
                    }
                }
                if (data != null)
                {
                    return data;
                }
                // The timeout is in milliseconds and starts over on each pass, so the total wait
                // can exceed it when a wake-up finds the item already taken.
                int handleIndex = WaitHandle.WaitAny(new WaitHandle[] { _waitHandle, _shutdownHandle }, timeout);
                if (handleIndex == 1 || handleIndex == WaitHandle.WaitTimeout)
                {
                    return null;
                }
            }
        }

        public IBlockingQueue<T> GetForNewPeer()
        {
            // Returns the same instance, so every caller shares one queue.
            return this;
        }

        public void SetShutdownWaitHandle(EventWaitHandle shutdownHandle)
        {
            _shutdownHandle = shutdownHandle;
        }

        public void Close()
        {
            // Only the event handle is closed. Items still in the queue stay there but can no
            // longer be dequeued.
            _waitHandle.Reset();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposed = true;
                try
                {
                    _waitHandle.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
