/*
 * Implements IResetEvent over a single ManualResetEventSlim per closed type T, held in a static
 * field.
 */
using System;
using System.Threading;

namespace Talmevio.Abstractions
{
    public class StaticResetEvent<T> : IResetEvent<T>
    {
        /// <summary>
        /// Static in a generic class, so all instances with the same T share one event that starts
        /// unset. Set on one releases waiters on another, while StaticResetEvent&lt;A&gt; and
        /// StaticResetEvent&lt;B&gt; stay independent.
        /// </summary>
        private static readonly ManualResetEventSlim _resetEvent = new ManualResetEventSlim();

        public void Wait(CancellationToken cancellationToken)
        {
            _resetEvent.Wait(cancellationToken);
        }

        public bool Wait(TimeSpan timeout)
        {
            return _resetEvent.Wait(timeout);
        }

        public bool Wait(TimeSpan timeout, CancellationToken cancellationToken)
        {
            return _resetEvent.Wait(timeout, cancellationToken);
        }

        public void Set()
        {
            _resetEvent.Set();
        }

        public void Reset()
        {
            _resetEvent.Reset();
        }

        public bool IsSet => _resetEvent.IsSet;
    }
}
