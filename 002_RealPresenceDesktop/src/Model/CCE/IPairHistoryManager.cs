using System;
using System.Collections.Generic;

namespace RealPresenceDesktop.Model.CCE
{
    /// <summary>
    /// The rooms paired with before, kept in the pair history store.
    /// </summary>
    public interface IPairHistoryManager
    {
        /// <summary>
        /// Raised after UpdatePairInfo has stored a pairing.
        /// </summary>
        event EventHandler<EventArgs> PairHistoryChanged;

        List<PairHistoryInfo> GetRecentPairList();

        void DeletePairInfo(PairHistoryInfo info);

        int UpdatePairInfo(PairHistoryInfo info);
    }
}
