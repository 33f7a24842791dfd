// Stand-in for the SmartThreadPool library (no registry serves it): work items run on the .NET
// thread pool as tasks.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Amib.Threading
{
    public interface IWaitableResult
    {
        Task WaitHandleTask { get; }
    }

    public interface IWorkItemResult : IWaitableResult
    {
    }

    public interface IWorkItemResult<out TResult> : IWorkItemResult
    {
        TResult Result { get; }
    }

    public class SmartThreadPool
    {
        private class WorkItemResult<TResult> : IWorkItemResult<TResult>
        {
            public Task<TResult> Task;

            public Task WaitHandleTask
            {
                get { return Task; }
            }

            public TResult Result
            {
                get
                {
                    try
                    {
                        return Task.Result;
                    }
                    catch (AggregateException e)
                    {
                        throw new WorkItemResultException(e.InnerException);
                    }
                }
            }
        }

        public IWorkItemResult<TResult> QueueWorkItem<T, TResult>(Func<T, TResult> func, T arg)
        {
            return new WorkItemResult<TResult> { Task = System.Threading.Tasks.Task.Run(() => func(arg)) };
        }

        /// <summary>Waits for every work item; false where one of them failed.</summary>
        public static bool WaitAll(IWaitableResult[] results)
        {
            try
            {
                // Unlike this stub, SmartThreadPool's own WaitAll returns true once every item
                // completes, failed ones included.
                Task.WaitAll(results.Select(r => r.WaitHandleTask).ToArray());
                return true;
            }
            catch (AggregateException)
            {
                return false;
            }
        }
    }
}
