using System;

namespace Lanvalor.TL1_WirecastCtrlWin.Common
{
    /// <summary>
    /// The IDisposable base of the view models: a derived class releases its own resources in
    /// Dispose(bool), which runs once.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        bool disposed;

        public void Dispose()
        {
            if (disposed) return;
            Dispose(true);
            disposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
