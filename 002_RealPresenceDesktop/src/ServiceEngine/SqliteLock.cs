/*
 * Provides a per-path reader/writer lock that threads take by polling rather than blocking. All
 * instances share static dictionaries, guarded by one monitor, that record which thread holds the
 * read or write slot for each path and how many times each thread has entered. Acquire calls loop
 * until the slot is free, releasing the monitor and sleeping between checks. Repeat acquires by
 * the holding thread only raise its count. Each acquire must be matched by a release on the same
 * thread, because counts are looked up by the calling thread's id.
 */
using System.Collections.Generic;
using System.Threading;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    public class SqliteLock
    {
        /// <summary>
        /// Milliseconds slept between retries, as passed to Thread.Sleep.
        /// </summary>
        const short WAIT_TIME = 10;

        static readonly object writeLocker = new object();
        /// <summary>
        /// Both names point to the same object, so readers and writers serialize on one monitor and
        /// all four dictionaries change under it.
        /// </summary>
        static readonly object readLocker = writeLocker;

        /// <summary>
        /// Maps a path to the thread id holding its write slot; there is at most one entry per
        /// path.
        /// </summary>
        static Dictionary<string, int> _dbWriteThreadIdDict = new Dictionary<string, int>();
        /// <summary>
        /// Maps a thread id to how many unreleased write acquires it holds.
        /// </summary>
        static Dictionary<int, int> _writeEnterCountDict = new Dictionary<int, int>();
        static Dictionary<string, int> _dbReadThreadIdDict = new Dictionary<string, int>();
        static Dictionary<int, int> _readEnterCountDict = new Dictionary<int, int>();
        readonly string _connString;

        /// <summary>
        /// Being private, it leaves the path constructor as the only way for outside code to create
        /// an instance, so callers must supply _connString.
        /// </summary>
        SqliteLock()
        {   
        }

        public SqliteLock(string connString)
        {
            _connString = connString;
        }

        public void AcquireWriteLock()
        {
            int curThreadId = Thread.CurrentThread.ManagedThreadId;
            Monitor.Enter(writeLocker);
            // Waits while another thread holds the write slot for this path, or while any read is
            // held other than this thread's read on this path alone. For example, thread 5 reading
            // path A and now writing A passes, but a read on any other path, even by thread 5,
            // blocks it.
            while (_dbWriteThreadIdDict.ContainsKey(_connString) && _dbWriteThreadIdDict[_connString] != curThreadId || _dbReadThreadIdDict.Count > 0 && (_dbReadThreadIdDict.Count != 1 || !_dbReadThreadIdDict.ContainsKey(_connString) || _dbReadThreadIdDict[_connString] != curThreadId))
            {
                // Leaving the monitor during the sleep lets the holder enter it to release;
                // sleeping while holding it would stall every other acquire and release.
                Monitor.Exit(writeLocker);
                Thread.Sleep(WAIT_TIME);
                Monitor.Enter(writeLocker);
            }

            // The lock is held from the last check through the insert below.
            try
            {
                if (!_dbWriteThreadIdDict.ContainsKey(_connString))
                {
                    _dbWriteThreadIdDict.Add(_connString, curThreadId);
                    _writeEnterCountDict.Add(curThreadId, 1);
                    LogManager.Info("ThreadID: {0} get write key", Thread.CurrentThread.ManagedThreadId.ToString());
                }
                else
                {
                    // The existing entry belongs to this thread, because the loop above exits for
                    // a held path only when the holder is the current thread.
                    _writeEnterCountDict[curThreadId] = _writeEnterCountDict[curThreadId] + 1;
                    LogManager.Info("ThreadID: {0} get write key, Count : {1}", Thread.CurrentThread.ManagedThreadId.ToString(), _writeEnterCountDict[curThreadId]);
                }
            }
            finally
            {
                Monitor.Exit(writeLocker);
            }
        }

        public void AcquireReadLock()
        {
            int curThreadId = Thread.CurrentThread.ManagedThreadId;
            // Waits while any writer exists other than this thread alone, so the writing thread
            // may also read, and while another thread holds the read lock for this path.
            Monitor.Enter(readLocker);
            while (_dbWriteThreadIdDict.Count > 0 && (_dbWriteThreadIdDict.Count != 1 || !_dbWriteThreadIdDict.ContainsKey(_connString) || _dbWriteThreadIdDict[_connString] != curThreadId) || _dbReadThreadIdDict.ContainsKey(_connString) && _dbReadThreadIdDict[_connString] != curThreadId)
            {
                Monitor.Exit(readLocker);
                Thread.Sleep(WAIT_TIME);
                Monitor.Enter(readLocker);
            }

            try
            {
                // Only one thread id is stored per path; only that thread reaches the else branch,
                // which indexes its own count by its thread id.
                if (!_dbReadThreadIdDict.ContainsKey(_connString))
                {
                    _readEnterCountDict.Add(curThreadId, 1);
                    _dbReadThreadIdDict.Add(_connString, curThreadId);
                    LogManager.Info("ThreadID: {0} get read key", Thread.CurrentThread.ManagedThreadId.ToString());
                }
                else
                {
                    _readEnterCountDict[curThreadId] = _readEnterCountDict[curThreadId] + 1;
                    LogManager.Info("ThreadID: {0} get read key, Count : {1}", Thread.CurrentThread.ManagedThreadId.ToString(), _readEnterCountDict[curThreadId]);
                }
            }
            finally
            {
                Monitor.Exit(readLocker);
            }
        }

        public void ReleaseWriteLock()
        {
            int curThreadId = Thread.CurrentThread.ManagedThreadId;
            lock (writeLocker)
            {
                // With a count of 1, the path entry and the thread's count are both removed, which
                // frees waiters; with a higher count, such as 3, the count only drops to 2.
                if (_dbWriteThreadIdDict.ContainsKey(_connString) && _writeEnterCountDict[curThreadId] == 1)
                {
                    _dbWriteThreadIdDict.Remove(_connString);
                    _writeEnterCountDict.Remove(curThreadId);
                    LogManager.Info("ThreadID: {0} release write key", curThreadId);
                }
                else if (_dbWriteThreadIdDict.ContainsKey(_connString))
                {
                    _writeEnterCountDict[curThreadId] = _writeEnterCountDict[curThreadId] - 1;
                    LogManager.Info("ThreadID: {0} decrease write enter count to: {1}", curThreadId , _writeEnterCountDict[curThreadId]);
                }
            }
        }

        public void ReleaseReadLock()
        {
            int curThreadId = Thread.CurrentThread.ManagedThreadId;
            lock (readLocker)
            {
                // Mirrors ReleaseWriteLock for the read slot; a path with no read entry is left
                // untouched.
                if (_dbReadThreadIdDict.ContainsKey(_connString) && _readEnterCountDict[curThreadId] == 1)
                {
                    _dbReadThreadIdDict.Remove(_connString);
                    _readEnterCountDict.Remove(curThreadId);

                    LogManager.Info("ThreadID: {0} release read key", curThreadId);
                }
                else if (_dbReadThreadIdDict.ContainsKey(_connString))
                {
                    _readEnterCountDict[curThreadId] = _readEnterCountDict[curThreadId] - 1;
                    LogManager.Info("ThreadID: {0} decrease read enter count to: {1}", curThreadId, _readEnterCountDict[curThreadId]);
                }
            }
        }

        public void Dispose()
        {
            // Drops one read level and then one write level; either call does nothing when this
            // path has no matching entry.
            ReleaseReadLock();
            ReleaseWriteLock();
        }
    }
}
