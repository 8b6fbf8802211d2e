/*
 * Contract for a set/reset signal that callers wait on; the timed waits report whether the signal
 * was set, and T is unconstrained.
 */
using System;
using System.Threading;

namespace Talmevio.Abstractions
{
    public interface IResetEvent<T>
    {
        void Wait(CancellationToken cancellationToken);

        bool Wait(TimeSpan timeout);

        bool Wait(TimeSpan timeout, CancellationToken cancellationToken);

        void Set();

        void Reset();

        bool IsSet { get; }
    }
}
