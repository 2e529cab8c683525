/*
 * Wraps the pair history table taken from DBManager behind one lazily created shared instance, and
 * passes list, delete and update calls straight through to it. Only updates raise
 * PairHistoryChanged, and only after the table write returns. The event's add and remove accessors
 * swap the delegate list with a compare-and-swap loop, so concurrent subscribers don't overwrite
 * each other.
 */
using System;
using System.Collections.Generic;
using RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.Model.CCE
{
    public class PairHistoryManager : IPairHistoryManager
    {
        private EventHandler<EventArgs> onPairHistoryChanged;
        public event EventHandler<EventArgs> PairHistoryChanged
        {
            add
            {
                EventHandler<EventArgs> handler;
                EventHandler<EventArgs> tempHandler;

                tempHandler = onPairHistoryChanged;

                // CompareExchange returns the value it found in the field. If that equals handler,
                // this thread's combined list was stored; otherwise another thread changed the
                // field, and the loop retries with the newer list.
                do
                {
                    handler = tempHandler;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
                    tempHandler =
                        System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(
                            ref onPairHistoryChanged, newHandler, handler);
                } while (tempHandler != handler);
            }
            remove
            {
                EventHandler<EventArgs> handler;
                EventHandler<EventArgs> tempHandler;

                tempHandler = onPairHistoryChanged;

                do
                {
                    handler = tempHandler;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
                    tempHandler =
                        System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(
                            ref onPairHistoryChanged, newHandler, handler);
                } while (tempHandler != handler);
            }
        }

        private IPairHistoryTable _table;
        private static PairHistoryManager _instance;

        private PairHistoryManager()
        {
            _table = DBManager.Instance.PairHistoryTable;
        }

        public static IPairHistoryManager Instance
        {
            get
            {
                // The first access builds the instance, whose constructor reads
                // DBManager.Instance.PairHistoryTable; later accesses return that same object.
                if (_instance == null)
                {
                    _instance = new PairHistoryManager();
                }
                return _instance;
            }
        }

        public List<PairHistoryInfo> GetRecentPairList()
        {
            return _table.GetRecentPairList();
        }

        public void DeletePairInfo(PairHistoryInfo info)
        {
            _table.DeletePairInfo(info);
        }

        public int UpdatePairInfo(PairHistoryInfo info)
        {
            var result = _table.UpdatePairInfo(info);

            // Handlers are called whatever result the table returned, and they get null, not
            // EventArgs.Empty, as their event arguments.
            if (onPairHistoryChanged != null)
                onPairHistoryChanged(this, null);

            return result;
        }
    }
}
