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
            try
            {
                // The first exception is swallowed and stops the remaining items from being
                // disposed.
                foreach (var disposable in _disposables)
                {
                    disposable.Dispose();
                }
            }
            catch { }
        }
    }
}
