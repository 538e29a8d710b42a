/*
 * Base class that makes disposal happen once: both Dispose and the finalizer go through a private
 * Dispose(bool), which uses an atomic compare-exchange on the disposed flag so OnDispose runs at
 * most once. Subclasses implement OnDispose and can call CheckDisposed to guard their members. The
 * Disposed event is raised only on an explicit Dispose call, never from the finalizer.
 */
using System;
using System.Threading;

namespace Mivivel.Windows.Client.Misc
{
    public abstract class Disposable : IDisposable
    {
        private int disposed;

        protected abstract void OnDispose(bool disposing);

        protected bool IsDisposed
        {
            get { return Thread.VolatileRead(ref disposed) == 1; }
        }

        protected void CheckDisposed()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);
        }

        ~Disposable()
        {
            this.Dispose(false);
        }

        private event EventHandler DisposedEventHandler;
        public event EventHandler Disposed
        {
            add
            {
                DisposedEventHandler += value;
            }
            remove
            {
                DisposedEventHandler -= value;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // A second call sees the flag already at 1 and does nothing, even when it comes from
            // another thread or from the finalizer.
            if (Interlocked.CompareExchange(ref this.disposed, 1, 0) == 0)
            {
                this.OnDispose(disposing);

                if (disposing)
                {
                    EventHandler handler = DisposedEventHandler;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
