// Stand-in for the IObservable<T> results Akavache returns (an AsyncSubject there): one value or one error.
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Akavache
{
    /// <summary>
    /// The outcome of a cache call, observable once and awaitable directly, so callers need no
    /// Rx using to await it or call ToTask/Wait.
    /// </summary>
    public sealed class CacheResult<T> : IObservable<T>
    {
        #region Fields

        private readonly Task<T> m_task;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs <paramref name="operation"/> now; an exception it throws becomes the result's error.
        /// </summary>
        internal CacheResult(Func<T> operation)
        {
            try
            {
                this.m_task = Task.FromResult(operation());
            }
            catch (Exception ex)
            {
                this.m_task = Task.FromException<T>(ex);
            }
        }

        #endregion

        #region Methods

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return this.m_task.ToObservable().Subscribe(observer);
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return this.m_task.GetAwaiter();
        }

        public Task<T> ToTask()
        {
            return this.m_task;
        }

        public T Wait()
        {
            return this.m_task.GetAwaiter().GetResult();
        }

        #endregion
    }
}
