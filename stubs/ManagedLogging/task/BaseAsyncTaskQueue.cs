// Stand-in for the managed logging library's background task queue (ManagedLogging.task.BaseAsyncTaskQueue), over the .NET thread pool.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ManagedLogging.task
{
    public abstract class BaseAsyncTaskQueue : IDisposable
    {
        private readonly ConcurrentQueue<object> tasks = new ConcurrentQueue<object>();
        private readonly string threadName;
        private int draining;
        private bool disposed;

        protected BaseAsyncTaskQueue(string threadName)
        {
            this.threadName = threadName;
        }

        /// <summary>True: each task runs on a pool thread of its own; false: the tasks run one after another, in order.</summary>
        public bool SetMultiThread { get; set; }

        public void EnqueueTask(object task)
        {
            if (disposed)
                throw new ObjectDisposedException(threadName);
            if (SetMultiThread)
            {
                ThreadPool.QueueUserWorkItem(doTask, task);
                return;
            }
            tasks.Enqueue(task);
            if (Interlocked.CompareExchange(ref draining, 1, 0) == 0)
                ThreadPool.QueueUserWorkItem(_ => Drain());
        }

        private void Drain()
        {
            do
            {
                object task;
                while (tasks.TryDequeue(out task))
                    doTask(task);
                Interlocked.Exchange(ref draining, 0);
            }
            while (!tasks.IsEmpty && Interlocked.CompareExchange(ref draining, 1, 0) == 0);
        }

        protected abstract void doTask(object task);

        protected abstract void customDispose();

        public void Dispose()
        {
            disposed = true;
            customDispose();
        }
    }
}
