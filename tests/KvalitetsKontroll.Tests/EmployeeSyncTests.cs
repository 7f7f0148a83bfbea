/*
 * Runs the employee handler end to end through Stand. Each test resets the shared database and the
 * KK service's folder, seeds employee and contact rows with SQL, and runs the handler with an
 * optional LastChange watermark. It then reads the XML the service wrote under the employees
 * folder, named by employee number. Together the tests fix how a full name splits into first and
 * last name, which employees go out, and which LastChange comes back after success, a rejected
 * login or a failure partway through.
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
    public class EmployeeSyncTests
    {
        /// <summary>
        /// Adds one c_Name row and one tl_Employee row whose first two columns both take the
        /// number, so the employee and its name share an id; lastEdit is the time the handler
        /// compares with the LastChange watermark.
        /// </summary>
        private static void Employee(int number, string name, DateTime lastEdit)
        {
            Stand.Sql("INSERT INTO c.c_Name VALUES (@1, @2)", number, name);
            Stand.Sql("INSERT INTO c.tl_Employee VALUES (@1, @1, @2)", number, lastEdit);
        }

        [Fact]
        public void SendsEachEditedEmployeeWithContactDetails()
        {
            // Tests share one database and folder, so every test starts with Reset; parallel runs
            // are switched off at assembly level for the same reason.
            Stand.Reset();
            Employee(101, "Ola Per Hansen Nordmann", new DateTime(2026, 3, 1, 10, 0, 0));
            // The two phone rows for employee 101 differ only in their last column; the test
            // expects the first number as phoneNo and the second as mobileNo.
            Stand.Sql("INSERT INTO c.c_Phone VALUES (101, '22334455', 1, 150101), (101, '99887766', 1, 150102)");
            Stand.Sql("INSERT INTO c.c_Email VALUES (101, 'ola@example.no', 1)");
            Stand.Sql("INSERT INTO c.c_Address VALUES (101, 'Gata 1', 'Oslo', '0150', 1)");

            SyncRegisterResult result = Stand.Run(KKSyncHandlerTypes.Employes, new List<string>());

            Assert.Equal(SyncHandlerStatus.Ok, result.Status);
            // No LastChange is passed in, so the returned watermark is the newest edit that was
            // sent, 10:00 on the first of March.
            Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), result.LastChange);
            XElement sent = Stand.Stored("employees", 101);
            // Of the four words in the name, the first two make firstName and the last makes
            // lastName; the third word lands in neither field.
            Assert.Equal("Ola Per", (string)sent.Element("firstName"));
            Assert.Equal("Nordmann", (string)sent.Element("lastName"));
            Assert.Equal("22334455", (string)sent.Element("phoneNo"));
            Assert.Equal("99887766", (string)sent.Element("mobileNo"));
            Assert.Equal("ola@example.no", (string)sent.Element("email"));
            Assert.Equal("Gata 1", (string)sent.Element("address"));
            Assert.Equal("0150", (string)sent.Element("zipcode"));
            Assert.Equal("Oslo", (string)sent.Element("city"));
        }

        [Fact]
        public void SendsOnlyActiveEmployeesEditedAfterLastChangeAndKeepsTheNewestEdit()
        {
            Stand.Reset();
            Employee(1, "Old Edit", new DateTime(2026, 1, 1));
            Employee(2, "New Edit", new DateTime(2026, 2, 1));
            Employee(3, "Quit Employee", new DateTime(2026, 2, 2));
            // The row (3, 1) in LN_EmployeeDetails is what leaves employee 3 out, even though its
            // edit on the second of February is after the watermark.
            Stand.Sql("INSERT INTO y.LN_EmployeeDetails VALUES (3, 1)");

            SyncRegisterResult result = Stand.Run(KKSyncHandlerTypes.Employes, new List<string>(), new DateTime(2026, 1, 15));
            Assert.Null(Stand.Stored("employees", 1));
            Assert.NotNull(Stand.Stored("employees", 2));
            Assert.Null(Stand.Stored("employees", 3));
            // Employee 1 (the first of January) is older than the fifteenth of January and is
            // skipped. Employee 3 (the second of February) is not sent, so it does not move the
            // watermark. That leaves employee 2's edit on the first of February.
            Assert.Equal(new DateTime(2026, 2, 1), result.LastChange);

            // Nothing newer: the watermark stays where it was.
            result = Stand.Run(KKSyncHandlerTypes.Employes, new List<string>(), new DateTime(2026, 3, 1));
            Assert.Equal(new DateTime(2026, 3, 1), result.LastChange);
        }

        [Fact]
        public void SplitsTwoWordAndOneWordNames()
        {
            Stand.Reset();
            Employee(1, "Kari Nordmann", new DateTime(2026, 1, 1));
            Employee(2, "Cher", new DateTime(2026, 1, 1));

            Stand.Run(KKSyncHandlerTypes.Employes, new List<string>());

            Assert.Equal("Kari", (string)Stand.Stored("employees", 1).Element("firstName"));
            Assert.Equal("Nordmann", (string)Stand.Stored("employees", 1).Element("lastName"));
            Assert.Equal("Cher", (string)Stand.Stored("employees", 2).Element("firstName"));
            // A missing element would cast to null, so the expected "" also shows that a one-word
            // name still yields an empty lastName element.
            Assert.Equal("", (string)Stand.Stored("employees", 2).Element("lastName"));
        }

        [Fact]
        public void AFalseAnswerFailsTheRunAndKeepsTheWatermark()
        {
            // Reset writes this password into the stored settings, so the KK service rejects every
            // call in this test.
            Stand.Reset(password: "wrong");
            Employee(1, "Kari Nordmann", new DateTime(2026, 2, 1));
            var messages = new List<string>();

            SyncRegisterResult result = Stand.Run(KKSyncHandlerTypes.Employes, messages, new DateTime(2026, 1, 1));

            Assert.Equal(SyncHandlerStatus.Failed, result.Status);
            // The description carries the employee number and the service's own answer after "was
            // not synced :".
            Assert.Contains("Employee 1 was not synced : False: wrong username or password", result.StatusDescription);
            // The watermark passed in comes back unchanged, so a later run retries the same
            // employees.
            Assert.Equal(new DateTime(2026, 1, 1), result.LastChange);
            Assert.Null(Stand.Stored("employees", 1));
        }

        [Fact]
        public void AFailurePartwayKeepsTheWatermarkBelowTheUnsentEmployees()
        {
            Stand.Reset();
            Employee(1, "Kari Nordmann", new DateTime(2026, 2, 5));
            Employee(2, "Ola Nordmann", new DateTime(2026, 2, 10));
            // The KK service can't store employee 1: its file's place is taken by a folder.
            string blocked = Directory.CreateDirectory(Path.Combine(Stand.State, "employees", "1.xml")).FullName;

            // Both edits (the fifth and tenth of February) are newer than the watermark of the
            // first of January, so both are due.
            SyncRegisterResult result = Stand.Run(KKSyncHandlerTypes.Employes, new List<string>(), new DateTime(2026, 1, 1));
            Assert.Equal(SyncHandlerStatus.Failed, result.Status);
            Assert.NotNull(Stand.Stored("employees", 2)); // the newer one went first

            Directory.Delete(blocked);
            // Rerunning from the returned LastChange still sends employee 1. This works only if
            // the failed run kept its watermark below the fifth of February, even though the newer
            // employee 2 was stored.
            result = Stand.Run(KKSyncHandlerTypes.Employes, new List<string>(), result.LastChange);
            Assert.Equal(SyncHandlerStatus.Ok, result.Status);
            Assert.Equal("Kari", (string)Stand.Stored("employees", 1).Element("firstName"));
        }
    }
}
