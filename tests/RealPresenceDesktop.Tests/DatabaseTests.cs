using System;
using System.Collections.Generic;
using System.Linq;
using RealPresenceDesktop.Model.CCE;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// The client's own database where no other test reaches it: the room pairing history, through
    /// the CCE manager's history manager, on a fresh database made by start-up (preferences,
    /// contacts, call history and chat are driven through their managers in the other tests).
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        public DatabaseTests()
        {
            ModelHarness.Start();
        }

        public void Dispose()
        {
            ModelHarness.Finish();
        }

        [Fact]
        public void PairedRoomsAreKeptOncePerEndpointNewestFirstAndDeletingAnUnknownPairIsIgnored()
        {
            IPairHistoryManager pairs = ModuleContext.Instance.CCEManager.HistoryPairManager;
            int changes = 0;
            pairs.PairHistoryChanged += (sender, e) => changes++;
            DateTime first = new DateTime(2020, 3, 1, 9, 0, 0);
            pairs.UpdatePairInfo(new PairHistoryInfo("loc-1", "Room One", "ep-1", "10.0.0.1", "GroupSeries", "Room One EP", first));
            pairs.UpdatePairInfo(new PairHistoryInfo("loc-2", "Room Two", "ep-2", "10.0.0.2", "GroupSeries", "Room Two EP", first.AddHours(1)));
            // Pairing the first room again updates its row.
            pairs.UpdatePairInfo(new PairHistoryInfo("loc-1", "Room One", "ep-1", "10.0.0.9", "GroupSeries", "Room One EP", first.AddHours(2)));
            Assert.Equal(3, changes);

            List<PairHistoryInfo> recent = pairs.GetRecentPairList();
            Assert.Equal(new[] { "loc-1", "loc-2" }, recent.Select(p => p.LocationID));
            Assert.Equal("10.0.0.9", recent[0].EpIP);
            Assert.Equal(first.AddHours(2), recent[0].LastPairTime);

            pairs.DeletePairInfo(new PairHistoryInfo("loc-3", "Room Three", "ep-3", "", "", "", first));
            Assert.Equal(2, pairs.GetRecentPairList().Count);
            pairs.DeletePairInfo(recent[0]);
            Assert.Equal("loc-2", Assert.Single(pairs.GetRecentPairList()).LocationID);
        }
    }
}
