/*
 * Runs the project handler end to end through Stand against linked projects. Stand.Project seeds a
 * dimension row, a contract row and a link row whose SyncDate decides whether the project is due.
 * Each test runs the handler and then checks the XML the KK service stored under the projects
 * folder together with the link's SyncDate afterwards. The tests cover what is sent, the per-link
 * SyncDate rule, name and archive flags, and a rejected login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Fennotor.Integration.KvalitetsKontroll;
using Fennotor.Sync;
using Xunit;

namespace KvalitetsKontroll.Tests
{
    public class ProjectSyncTests
    {
        private static readonly DateTime Edited = new DateTime(2026, 3, 1);

        /// <summary>
        /// Reads the link's SyncDate directly, so the tests can see whether the handler marked a
        /// project as sent.
        /// </summary>
        private static DateTime SyncDate(int project)
        {
            return Stand.Connection.GetSQL<DateTime>("SELECT SyncDate FROM t.KvalitetsKontrollProjectLink WHERE ProjectRef = @1", project);
        }

        [Fact]
        public void SendsAProjectEditedSinceItsSyncDateAndMarksItSynced()
        {
            Stand.Reset();
            Stand.Project(500, "Nybygg", Edited, new DateTime(1801, 1, 1));

            SyncRegisterResult result = Stand.Run(KKSyncHandlerTypes.Project, new List<string>());

            // This handler reports Success and always returns 1 January 1999 as LastChange here,
            // not the project's edit time.
            Assert.Equal(SyncHandlerStatus.Success, result.Status);
            Assert.Equal(new DateTime(1999, 1, 1), result.LastChange);
            XElement sent = Stand.Stored("projects", 500);
            // extId is the project number. navn and beskrivelse come from the contract row, and
            // gnr and adresse come from the link row that Stand.Project writes.
            Assert.Equal("500", (string)sent.Element("extId"));
            Assert.Equal("Nybygg", (string)sent.Element("navn"));
            Assert.Equal("Beskrivelse", (string)sent.Element("beskrivelse"));
            Assert.Equal("7", (string)sent.Element("gnr"));
            Assert.Equal("Gata 2", (string)sent.Element("adresse"));
            Assert.Equal("0", (string)sent.Element("arkivert"));
            // After sending, SyncDate moves past the dimension's LastEdit, so the next run skips
            // the project.
            Assert.True(SyncDate(500) > Edited);
        }

        [Fact]
        public void SendsOnlyProjectsEditedAfterTheirSyncDate()
        {
            Stand.Reset();
            Stand.Project(1, "Unchanged", Edited, Edited);
            Stand.Project(2, "Changed", Edited, Edited.AddDays(-1));

            // The watermark of the first of June is later than both edits, yet project 2 is still
            // sent, because selection uses each link's SyncDate. Project 1's SyncDate equals its
            // edit, so it is not due.
            Stand.Run(KKSyncHandlerTypes.Project, new List<string>(), new DateTime(2026, 6, 1));

            Assert.Null(Stand.Stored("projects", 1));
            Assert.Equal(Edited, SyncDate(1));
            Assert.NotNull(Stand.Stored("projects", 2));
        }

        [Fact]
        public void DetailedNamesPrefixTheNumberAndEndedProjectsAreArchived()
        {
            Stand.Reset(detailedNames: true);
            // An ended value of -1 makes arkivert "1", while the default 0 gives "0"; with
            // detailed names the number is put in front of the name.
            Stand.Project(7, "Ferdig", Edited, Edited.AddDays(-1), ended: -1);

            Stand.Run(KKSyncHandlerTypes.Project, new List<string>());

            Assert.Equal("7 Ferdig", (string)Stand.Stored("projects", 7).Element("navn"));
            Assert.Equal("1", (string)Stand.Stored("projects", 7).Element("arkivert"));
        }

        [Fact]
        public void ARejectedProjectStopsTheRunWithError()
        {
            Stand.Reset(password: "wrong");
            Stand.Project(1, "First", Edited, Edited.AddDays(-1));
            Stand.Project(2, "Second", Edited, Edited.AddDays(-1));
            var messages = new List<string>();

            SyncRegisterResult result = Stand.Run(KKSyncHandlerTypes.Project, messages);

            // This handler reports Error where the employee handler reports Failed.
            Assert.Equal(SyncHandlerStatus.Error, result.Status);
            Assert.Contains("was not synced : False: wrong username or password", result.StatusDescription);
            // Only one project was processed, so the first rejection stops the run. Neither
            // SyncDate moves, which leaves both projects due next time.
            Assert.Single(messages, m => m.StartsWith("Processing project "));
            Assert.Null(Stand.Stored("projects", 1));
            Assert.Null(Stand.Stored("projects", 2));
            Assert.Equal(Edited.AddDays(-1), SyncDate(1));
            Assert.Equal(Edited.AddDays(-1), SyncDate(2));
        }
    }
}
