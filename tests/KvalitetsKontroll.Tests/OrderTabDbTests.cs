/*
 * Tests KKDbManager's database methods behind the order tab against the shared database. Each test
 * resets the tables, inserts rows with SQL, and reads the results back through the manager or
 * through direct queries. The tests cover linking a project, how saved settings keep an order or a
 * customer reference depending on the deviation handling, how deviations for a project are listed
 * and joined with order, customer and item data, and how edits and deletions of a deviation are
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennotor.Integration.KvalitetsKontroll;
using Xunit;

namespace KvalitetsKontroll.Tests
{
    /// <summary>The database rules the order tab rests on (WPF itself does not run under Mono).</summary>
    public class OrderTabDbTests
    {
        private static readonly DateTime Edited = new DateTime(2026, 3, 1);

        /// <summary>
        /// The deviation belongs to project 500 with 9 and 7 in the columns read back as its order
        /// and customer. The id fills two columns, the registration text reads back as 10:15 on the
        /// first of March, and closedDate is cast to a timestamp, staying null when omitted.
        /// </summary>
        private static void Deviation(int id, short status, int trackingId, string closedDate = null)
        {
            Stand.Sql("INSERT INTO t.KvalitetsKontrollDeviations VALUES (@1, 500, 9, 7, 'Avvik', @2, @3, @1, '20260301101500', 0, CAST(@4 AS timestamp))",
                id, trackingId, status, closedDate);
        }

        [Fact]
        public void AddingAProjectLinksItAndBumpsItsDimension()
        {
            Stand.Reset();
            // A DimType 1 dimension with LastEdit set to Edited is what AddNewProjectToTheList
            // links; the check at the end compares against this value.
            Stand.Sql("INSERT INTO y.Dimensjon VALUES (500, 1, @1, 0)", Edited);
            var db = new KKDbManager(500);

            Assert.False(db.ProjectIsAlreadyAdded());
            // An empty string is the success answer.
            Assert.Equal("", db.AddNewProjectToTheList());

            Assert.True(db.ProjectIsAlreadyAdded());
            IDictionary<string, object> settings = db.GetPluginSettings();
            Assert.Equal(1, settings["SyncActive"]);
            Assert.Equal((short)0, settings["DeviationHandling"]);
            // A freshly added link starts with SyncActive 1, handling 0 and a SyncDate of 1
            // January 1801.
            Assert.Equal(new DateTime(1801, 1, 1), Stand.Connection.GetSQL<DateTime>("SELECT SyncDate FROM t.KvalitetsKontrollProjectLink WHERE ProjectRef = 500"));
            Assert.True(Stand.Connection.GetSQL<DateTime>("SELECT LastEdit FROM y.Dimensjon WHERE DimTall = 500") > Edited);
        }

        [Fact]
        public void SavePluginSettingsKeepsTheReferenceOfItsHandling()
        {
            Stand.Reset();
            Stand.Project(500, "Nybygg", Edited, Edited);
            var db = new KKDbManager(500);

            // The arguments are the SyncActive value, the handling, the order and the customer.
            // With handling 1, order 9 is stored and customer 7 is not, so GetDeviationCustomer
            // still reads 0.
            db.SavePluginSettings(0, 1, 9, 7);
            Assert.Equal((short)1, db.GetPluginSettings()["DeviationHandling"]);
            Assert.Equal(9, db.GetDeviationOrder(500));
            Assert.Equal(0, db.GetDeviationCustomer(500));

            // With handling 2, customer 7 is stored and the new order 8 is ignored, so order 9
            // survives; GetPluginSettings(500) reads the same row as the no-argument call.
            db.SavePluginSettings(1, 2, 8, 7);
            Assert.Equal((short)2, db.GetPluginSettings(500)["DeviationHandling"]);
            Assert.Equal(1, db.GetPluginSettings(500)["SyncActive"]);
            Assert.Equal(9, db.GetDeviationOrder(500));
            Assert.Equal(7, db.GetDeviationCustomer(500));

            // Handling 0 writes neither reference, so 9 and 7 stay from the earlier saves.
            db.SavePluginSettings(0, 0, 1, 1);
            Assert.Equal((short)0, db.GetPluginSettings()["DeviationHandling"]);
            Assert.Equal(0, db.GetPluginSettings()["SyncActive"]);
            Assert.Equal(9, db.GetDeviationOrder(500));
            Assert.Equal(7, db.GetDeviationCustomer(500));
        }

        [Fact]
        public void GetDeviationsListsTheProjectsDeviationsUnhandledFirst()
        {
            Stand.Reset();
            // Order 9 on project 500 belongs to customer 7, whose DEBITOR row points to name 2.
            // The order line carries TrackingID 77, the value deviation 1 uses to find item 4.
            Stand.Sql("INSERT INTO c.ORDRE (Ordrenr, dim1, Kundenr, Kommentarer) VALUES (9, 500, 7, 'Avviksordre')");
            Stand.Sql("INSERT INTO c.c_Name VALUES (2, 'Kari Kunde AS')");
            Stand.Sql("INSERT INTO c.DEBITOR VALUES (7, 2, 0)");
            Stand.Sql("INSERT INTO c.VARELNORDRE (Ordrenr, itemnr, TrackingID) VALUES (9, 4, 77)");
            Deviation(1, 1, 77, "2026-03-05 08:00");
            Deviation(2, 2, 0);
            Deviation(3, 0, 0);

            List<DeviationInfo> deviations = new KKDbManager(500).GetDeviations();

            // Deviation 2 (status 2) is left out, and status 0 sorts before status 1, giving 3
            // then 1.
            Assert.Equal(new[] { 3, 1 }, deviations.Select(d => d.DeviationID));
            DeviationInfo handled = deviations[1];
            Assert.Equal("4", handled.ItemNr);
            Assert.Equal(new DateTime(2026, 3, 5, 8, 0, 0), handled.ClosedDate);
            Assert.Equal(new DateTime(2026, 3, 1, 10, 15, 0), handled.RegDate);
            Assert.Equal("Avviksordre", handled.OrderName);
            Assert.Equal("Kari Kunde AS", handled.CustomerName);
            // Deviation 3 has TrackingID 0 and no closed date, so its ItemNr comes back empty and
            // its ClosedDate stays at the default DateTime.
            Assert.Equal("", deviations[0].ItemNr);
            Assert.Equal(default(DateTime), deviations[0].ClosedDate);

            // A manager built for project 0 finds no deviations.
            Assert.Empty(new KKDbManager(0).GetDeviations());
        }

        [Fact]
        public void EditsAndDeletionsOfADeviationAreStored()
        {
            Stand.Reset();
            Deviation(1, 0, 0);
            var db = new KKDbManager(500);

            // Only the first line of the title is kept, and the closed flag, closed date and
            // deviation number 42 are stored with it.
            db.UpdateDeviatonTitle(1, "Ny tittel\r\nandre linje", true, new DateTime(2026, 4, 1), 42);
            DeviationInfo deviation = db.GetDeviations().Single();
            Assert.Equal("Ny tittel", deviation.DeviationTitle);
            Assert.True(deviation.Closed);
            Assert.Equal(new DateTime(2026, 4, 1), deviation.ClosedDate);
            Assert.Equal(42, deviation.DeviationNumber);

            db.UpdateDeviatonTitle(1, new string('x', 151), false, new DateTime(2026, 4, 1), 42);
            // A 151-character title is cut to 150.
            Assert.Equal(150, db.GetDeviations().Single().DeviationTitle.Length);

            deviation.Order = 12;
            deviation.Customer = 13;
            // SaveOrderCustomer writes the Order and Customer values set on the object it is
            // given.
            db.SaveOrderCustomer(deviation);
            Assert.Equal(12, db.GetDeviations().Single().Order);
            Assert.Equal(13, db.GetDeviations().Single().Customer);

            db.DeleteDeviation(1);
            Assert.Empty(db.GetDeviations());
        }
    }
}
