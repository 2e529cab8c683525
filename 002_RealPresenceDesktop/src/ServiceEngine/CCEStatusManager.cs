using System;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Holds the pair status of the CCE session. RpwsInteractionCore moves it as pairing and
    /// meetings go on; every change is raised through PairStatusChanged, which CCEEngine passes on
    /// to the service engine's event dispatcher.
    /// </summary>
    public class CCEStatusManager
    {
        private static readonly CCEStatusManager _instance = new CCEStatusManager();

        private CCE_PAIR_STATUS _pairStatus = CCE_PAIR_STATUS.UNKNOWN;

        /// <summary>
        /// Raised on the thread that set the status, once per actual change, with the new and the
        /// old status.
        /// </summary>
        public event EventHandler<CCEPairStatusChangedEventArgs> PairStatusChanged;

        private CCEStatusManager()
        {
        }

        public static CCEStatusManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Assigning the current value again changes nothing and raises nothing.
        /// </summary>
        public CCE_PAIR_STATUS PairStatus
        {
            get { return _pairStatus; }
            set
            {
                CCE_PAIR_STATUS oldStatus = _pairStatus;
                if (oldStatus == value)
                {
                    return;
                }

                _pairStatus = value;
                LogManager.Debug(String.Format("[RPWS] Pair status {0} -> {1}", oldStatus, value));

                EventHandler<CCEPairStatusChangedEventArgs> handler = PairStatusChanged;
                if (handler != null)
                {
                    handler(this, new CCEPairStatusChangedEventArgs(value, oldStatus));
                }
            }
        }
    }
}
