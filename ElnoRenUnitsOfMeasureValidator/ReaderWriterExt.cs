/*
 * Provides extension methods that enter the read or write side of a ReaderWriterLockSlim and
 * return a token whose Dispose releases it. This lets a using block hold the lock, as
 * CachedFactory does. The token's constructor enters the lock, so the lock is already held when
 * Read or Write returns.
 */
using System.Threading;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    public static class ReaderWriterExt
    {
        sealed private class ReadLockToken : System.IDisposable
        {
            private ReaderWriterLockSlim sync;

            public ReadLockToken(ReaderWriterLockSlim sync)
            {
                this.sync = sync;
                sync.EnterReadLock();
            }
            
            public void Dispose()
            {
                // Clearing sync turns a second Dispose into a no-op instead of exiting the lock
                // twice.
                if (sync != null)
                {
                    sync.ExitReadLock();
                    sync = null;
                }
            }
        }

        sealed private class WriteLockToken : System.IDisposable
        {
            private ReaderWriterLockSlim sync;

            public WriteLockToken(ReaderWriterLockSlim sync)
            {
                this.sync = sync;
                sync.EnterWriteLock();
            }

            public void Dispose()
            {
                if (sync != null)
                {
                    sync.ExitWriteLock();
                    sync = null;
                }
            }
        }

        public static System.IDisposable Read(this ReaderWriterLockSlim obj)
        {
            return new ReadLockToken(obj);
        }

        public static System.IDisposable Write(this ReaderWriterLockSlim obj)
        {
            return new WriteLockToken(obj);
        }
    }
}
