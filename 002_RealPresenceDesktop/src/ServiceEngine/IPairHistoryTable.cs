/*
 * Declares access to stored pairing history: read the recent list, update one entry and get an int
 * back, or delete one entry.
 */
using System.Collections.Generic;
using RealPresenceDesktop.Model.CCE;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface IPairHistoryTable
    {
        List<PairHistoryInfo> GetRecentPairList();

        int UpdatePairInfo(PairHistoryInfo info);

        void DeletePairInfo(PairHistoryInfo info);
    }
}
