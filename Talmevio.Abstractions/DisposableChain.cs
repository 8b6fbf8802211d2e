using System;

namespace Talmevio.Abstractions
{
    /// <summary>
    /// Disposes the given items in order.
    /// </summary>
    public class DisposableChain: IDisposable
    {
        private readonly IDisposable[] _disposables;

        public DisposableChain(params IDisposable[] disposables)
        {
            _disposables = disposables;
        }

        public void Dispose()
        {
            // An item's exception is swallowed, and the remaining items are still disposed.
            foreach (var disposable in _disposables)
            {
                try
                {
                    disposable.Dispose();
                }
                catch { }
            }
        }
    }
}
