/*
 * Each deviation test resets the environment through Stand.Reset, where Varenr and
 * OrderWithDeviationName can be overridden. It then adds projects with their deviation handling,
 * writes DeviationModel files into the service's deviations folder, and runs the Deviations
 * handler once through Stand.Run. The assertions read back t.KvalitetsKontrollDeviations, c.ORDRE,
 * the deviations and received folders, and the handler's messages. The last two tests skip the
 * handler and call KKDbManager's steps directly on rows inserted with Stand.Sql.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Fennotor.Integration.KvalitetsKontroll;
using Fennotor.Sync;
using Xunit;

namespace KvalitetsKontroll.Tests
{
    public class DeviationSyncTests
    {
        /// <summary>
        /// One fixed timestamp is passed as both dates of every project, so the setup does not
        /// depend on the clock.
        /// </summary>
        private static readonly DateTime Edited = new DateTime(2026, 3, 1);

        /// <summary>A deviation registered in KK, as the stand-in's folder holds it.</summary>
        private static void Registered(int avvikId, string extId, string title, string closedDate = null)
        {
            // AvviksNr is AvvikId plus 100, so AvvikId 12 comes back as number 112. Lukket is
            // "true" only when a closed date is given, as yyyyMMddHHmmss text. ExtId carries the
            // project number as text, so a non-numeric one can be tested.
            var model = new XElement("DeviationModel",
                new XElement("AvvikId", avvikId), new XElement("avvikTittel", title),
                new XElement("RegistrertDato", "20260301101500"), new XElement("Lukket", closedDate != null ? "true" : "false"),
                new XElement("LukketDato", closedDate ?? ""), new XElement("AvviksNr", avvikId + 100), new XElement("ExtId", extId));
            model.Save(Path.Combine(Directory.CreateDirectory(Path.Combine(Stand.State, "deviations")).FullName, avvikId + ".xml"));
        }

        private static IDictionary<string, object> Stored(int avvikId)
        {
            // GetDict gives null when no row matches, and the tests use that to show that nothing
            // was stored.
            return Stand.Connection.GetDict("SELECT * FROM t.KvalitetsKontrollDeviations WHERE DeviationRef = @1", avvikId);
        }

        private static IDictionary<string, object> OrderOf(int project)
        {
            return Stand.Connection.GetDict("SELECT * FROM c.ORDRE WHERE dim1 = @1", project);
        }

        [Fact]
        public void StoresConfirmsAndHandlesADeviationOfASyncedProject()
        {
            Stand.Reset();
            Stand.Project(500, "Nybygg", Edited, Edited, handling: 2, customer: 7);
            // The title has a second line, and the stored title keeps only the first line.
            Registered(12, "500", "Lekkasje i tak\nmer tekst");
            var messages = new List<string>();

            SyncRegisterResult result = Stand.Run(KKSyncHandlerTypes.Deviations, messages);

            Assert.Equal(SyncHandlerStatus.Ok, result.Status);
            IDictionary<string, object> stored = Stored(12);
            Assert.Equal(500, stored["ProjectRef"]);
            Assert.Equal("Lekkasje i tak", stored["DeviationTitle"]);
            Assert.Equal(112, stored["DeviationNumber"]);
            Assert.Equal("20260301101500", stored["RegistrationDate"]);
            // The file moving from deviations to received shows that the deviation was confirmed
            // through DeviationReceived.
            Assert.Null(Stand.Stored("deviations", 12));
            Assert.NotNull(Stand.Stored("received", 12));

            // Handling 2 with customer 7 gives a new order for that customer. Its comment joins
            // the number and the title, because OrderWithDeviationName is on unless Reset turns it
            // off, and Fritekst holds the project name.
            IDictionary<string, object> order = OrderOf(500);
            Assert.Equal(7, order["Kundenr"]);
            Assert.Equal("Avvik 112, Lekkasje i tak", order["Kommentarer"]);
            Assert.Equal("Nybygg", order["Fritekst"]);

            // The ERP's uniSync COM object can't be made here: the deviation stays unhandled for the rerun.
            Assert.Contains("Trouble creating insteance of uniSyncLib.uniSync", messages);
            Assert.Contains("Unhandled deviations' sync started", messages);
            Assert.NotEqual((short)1, stored["Status"]);
        }

        [Fact]
        public void AnEmptyVarenrFailsTheRun()
        {
            // A Varenr of a single space counts as not set. The run fails before any deviation is
            // confirmed, so the file stays in deviations.
            Stand.Reset(varenr: " ");
            Stand.Project(500, "Nybygg", Edited, Edited, handling: 2, customer: 7);
            Registered(12, "500", "Lekkasje");

            SyncRegisterResult result = Stand.Run(KKSyncHandlerTypes.Deviations, new List<string>());

            Assert.Equal(SyncHandlerStatus.Failed, result.Status);
            Assert.Contains("Default varenr is not set, sync of deviations terminated", result.StatusDescription);
            Assert.NotNull(Stand.Stored("deviations", 12));
        }

        [Fact]
        public void DeviationsOfUnsyncedProjectsOrWithoutANumberAreLeftOnKK()
        {
            Stand.Reset();
            Stand.Project(500, "Nybygg", Edited, Edited, handling: 2, customer: 7);
            // ExtId 501 matches no synced project, and "abc" is not a number. Each gets its own
            // message, neither is stored, and both files stay on KK.
            Registered(12, "501", "Ukjent prosjekt");
            Registered(13, "abc", "Uten nummer");
            var messages = new List<string>();

            Stand.Run(KKSyncHandlerTypes.Deviations, messages);

            Assert.Contains(messages, m => m.StartsWith("OBS: Avviknummer: 112 "));
            Assert.Contains("Failed get project ext id of deviation AvvikId 13", messages);
            Assert.NotNull(Stand.Stored("deviations", 12));
            Assert.NotNull(Stand.Stored("deviations", 13));
            Assert.Null(Stored(12));
            Assert.Null(Stored(13));
        }

        [Fact]
        public void AClosedDeviationIsStoredWithItsClosedDate()
        {
            Stand.Reset();
            Stand.Project(500, "Nybygg", Edited, Edited);
            // The closed date 20260302120000 is read as 2026-03-02 12:00:00.
            Registered(12, "500", "Lukket avvik", "20260302120000");

            Stand.Run(KKSyncHandlerTypes.Deviations, new List<string>());

            Assert.Equal((short)1, Stored(12)["Closed"]);
            Assert.Equal(new DateTime(2026, 3, 2, 12, 0, 0), Stored(12)["ClosedDate"]);
        }

        [Fact]
        public void ANewOrderIsNamedAfterTheProjectWhenOrderWithDeviationNameIsOff()
        {
            // With OrderWithDeviationName off, the new order's comment is the project name alone.
            Stand.Reset(orderWithDeviationName: false);
            Stand.Project(500, "Nybygg", Edited, Edited, handling: 2, customer: 7);
            Registered(12, "500", "Lekkasje");

            Stand.Run(KKSyncHandlerTypes.Deviations, new List<string>());

            Assert.Equal("Nybygg", OrderOf(500)["Kommentarer"]);
        }

        [Fact]
        public void AVarenrMissingFromTheProductsStopsTheHandling()
        {
            // When the Varenr is not a product, the deviation is still stored, but no order is
            // made.
            Stand.Reset(varenr: "FINNES-IKKE");
            Stand.Project(500, "Nybygg", Edited, Edited, handling: 2, customer: 7);
            Registered(12, "500", "Lekkasje");
            var messages = new List<string>();

            Stand.Run(KKSyncHandlerTypes.Deviations, messages);

            Assert.Contains("Product with number FINNES-IKKE does no exist.", messages);
            Assert.NotNull(Stored(12));
            Assert.Null(OrderOf(500));
        }

        [Fact]
        public void GetNextUnhandledDeviationWalksUnhandledDeviationsOfProjectsWithHandling()
        {
            Stand.Reset();
            Stand.Project(1, "Til ordre", Edited, Edited, handling: 1, order: 9);
            Stand.Project(2, "Ingen", Edited, Edited, handling: 0);
            Stand.Project(3, "Ny ordre", Edited, Edited, handling: 2, customer: 7);
            // Each call returns the next DeviationRef above its argument that is not yet handled
            // and whose project has handling. So 0 gives 10; 10 skips 20 (project 2 has handling
            // 0) and 30 (Status 1) to give 40; and 40 gives -1 because none are left.
            Stand.Sql("INSERT INTO t.KvalitetsKontrollDeviations (DeviationRef, ProjectRef, OrderRef, CustomerRef, TrackingID, Status, DeviationNumber) " +
                      "VALUES (40, 3, 0, 0, 0, 0, 4), (30, 3, 0, 0, 0, 1, 3), (20, 2, 0, 0, 0, 0, 2), (10, 1, 0, 0, 0, 0, 1)");
            var db = new KKDbManager();

            Assert.Equal(10, db.GetNextUnhandledDeviation(0));
            Assert.Equal(40, db.GetNextUnhandledDeviation(10));
            Assert.Equal(-1, db.GetNextUnhandledDeviation(40));
            // A claimed deviation (-2) is found again by the next run.
            Assert.Equal(10, db.GetNextUnhandledDeviation(0));
        }

        [Fact]
        public void OrderLineStepsNumberFindAndFinalize()
        {
            Stand.Reset();
            Stand.Project(1, "Til ordre", Edited, Edited, handling: 1, order: 9);
            Stand.Sql("INSERT INTO c.ORDRE (Ordrenr, dim1, Kundenr) VALUES (9, 1, 7)");
            // Order 9 has lines with itemnr 1, 2 and 5. The next item number is therefore 6, the
            // highest plus one, while order 8 has no lines and gets 1.
            Stand.Sql("INSERT INTO c.VARELNORDRE (Ordrenr, itemnr, TrackingID) VALUES (9, 1, 501), (9, 2, 502), (9, 5, 505)");
            Stand.Sql("INSERT INTO t.KvalitetsKontrollDeviations (DeviationRef, ProjectRef, OrderRef, CustomerRef, TrackingID, Status, DeviationNumber) " +
                      "VALUES (10, 1, 0, 0, 0, 0, 1)");
            var db = new KKDbManager();

            Assert.Equal(6, db.GetItemNumber(9));
            Assert.Equal(1, db.GetItemNumber(8));
            Assert.True(db.OrderLineWasAdded(9, 5));
            Assert.False(db.OrderLineWasAdded(9, 3));
            Assert.Equal("5", db.GetItemNrFromTrackingID(505));
            // An unknown TrackingID gives an empty string, not null.
            Assert.Equal("", db.GetItemNrFromTrackingID(999));

            // Finalizing sets Status to 1 and stores the line's TrackingID and the order.
            // CustomerRef 7 comes from order 9's Kundenr, and the walk then finds nothing left.
            db.FinalizeDeviation(10, 505, 9);
            IDictionary<string, object> stored = Stored(10);
            Assert.Equal((short)1, stored["Status"]);
            Assert.Equal(505, stored["TrackingID"]);
            Assert.Equal(9, stored["OrderRef"]);
            Assert.Equal(7, stored["CustomerRef"]);
            Assert.Equal(-1, db.GetNextUnhandledDeviation(0));
        }
    }
}
