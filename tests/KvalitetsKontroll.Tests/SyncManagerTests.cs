/*
 * Tests how KKSyncManager hands out handlers and loads its settings, and how KKDbManager reads the
 * settings row and the project ids due for sync. Each test resets the shared database through
 * Stand. The manager's InfoSync stays null until StartSync has run.
 */
using System.Collections.Generic;
using System.Linq;
using Fennotor.Integration.KvalitetsKontroll;
using Fennotor.Sync;
using Xunit;

namespace KvalitetsKontroll.Tests
{
    public class SyncManagerTests
    {
        [Fact]
        public void HandsOutOneHandlerForEachTypeAndReadsTheSettingsAtStart()
        {
            Stand.Reset(varenr: "V1", detailedNames: true);
            var manager = new KKSyncManager(null, Stand.Connection, Stand.Settings);

            int[] types = manager.GetSupportedSyncHandlerTypes();
            // Handler types come back in the order 2, 1, 3, and each handler reports the type it
            // was asked for.
            Assert.Equal(new[] { 2, 1, 3 }, types);
            foreach (int type in types)
                Assert.Equal(type, manager.GetSyncRegisterHandler(type).Type);
            // Type 4 is not handled and throws instead of returning null.
            Assert.Throws<SyncHandlerTypeNotSupportedException>(() => manager.GetSyncRegisterHandler(4));

            Assert.Null(manager.InfoSync);
            manager.StartSync();
            Assert.Equal("V1", manager.InfoSync.Varenr);
            Assert.True(manager.InfoSync.DetailedNames);
            Assert.False(manager.InfoSync.ImportAsTextOrderline);
        }

        [Fact]
        public void GetConnectionInfoReadsTheSettingsRowOrReportsItsAbsence()
        {
            Stand.Reset(varenr: "V2");
            var errors = new List<string>();
            var db = new KKDbManager();
            db.Error += (s, e) => errors.Add(e.ErrorMessage);

            Assert.Equal("V2", db.GetConnectionInfo().Varenr);
            Assert.Empty(errors);

            Stand.Sql("DELETE FROM t.SyncSettings");
            // Once the settings row is gone, GetConnectionInfo returns null and raises Error with
            // the message, rather than throwing.
            Assert.Null(db.GetConnectionInfo());
            Assert.Contains("Sync innstilinger er ikke set.", errors.Single());
        }

        [Fact]
        public void GetSynIdsGivesOnlyActiveLinksWithAProjectDimension()
        {
            Stand.Reset();
            var date = new System.DateTime(2026, 1, 1);
            Stand.Project(10, "Synced", date, date);
            Stand.Project(11, "Inactive", date, date);
            Stand.Sql("UPDATE t.KvalitetsKontrollProjectLink SET SyncActive = 1 WHERE ProjectRef = 11");
            Stand.Project(12, "Other dimension", date, date);
            Stand.Sql("UPDATE y.Dimensjon SET DimType = 2 WHERE DimTall = 12");
            Stand.Sql("INSERT INTO y.Dimensjon VALUES (13, 1, @1, 0)", date);

            // Link 11 has SyncActive 1, link 12's dimension has DimType 2, and dimension 13 has no
            // link row, so only link 10 (SyncActive 0, DimType 1) is returned.
            Assert.Equal(new[] { 10 }, new KKDbManager().GetSynIds());
        }
    }
}
