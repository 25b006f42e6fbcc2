/*
 * Serializes work across threads and processes with named system mutexes kept in a static pool,
 * one per name, which is never emptied. Acquire waits up to waitMs and throws TimeoutException
 * when the wait fails. An abandoned mutex counts as acquired. The returned lease releases the
 * mutex on Dispose, and this must happen on the thread that acquired it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace WpfCommonLib
{
  public static class IpcFileLock
  {
    private static readonly ConcurrentDictionary<string, Mutex>
      _pool = new ConcurrentDictionary<string, Mutex>(StringComparer.Ordinal);

    public static LockLease Acquire(string mutexName, int waitMs = 5000)
    {
      var m = _pool.GetOrAdd(mutexName, n => new Mutex(false, n));
      bool entered = false;
      try { entered = m.WaitOne(waitMs);
        if (!entered)
          throw new TimeoutException("ロック取得タイムアウト: " + mutexName);
      }
      catch (AbandonedMutexException) { entered = true; }
      return new LockLease(m, entered);
    }

    public struct LockLease : IDisposable
    {
      private readonly Mutex _mtx;
      private readonly bool _entered;
      internal LockLease(Mutex mtx, bool entered)
      { _mtx = mtx; _entered = entered; }

      /// <summary>
      /// A default-constructed lease has _entered false, so disposing it does nothing.
      /// </summary>
      public void Dispose()
      {
        if (_entered)
          _mtx.ReleaseMutex();    // _mtx は開放しない（プールが保持）
      }
    }
  }
}
