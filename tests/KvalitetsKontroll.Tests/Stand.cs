using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Fennotor.Integration.KvalitetsKontroll;
using Fennotor.Interop.UniV3.UserConnections;
using Fennotor.Sync;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KvalitetsKontroll.Tests
{
    /// <summary>The stand-ins that stubs/start.sh runs: the database (KK_DB) and the KK service's folder (KK_STATE).</summary>
    internal static class Stand
    {
        public static readonly IUniClientConnection Connection = ConnectionHelper.CreateUniClientConnectionFromUS(Environment.GetEnvironmentVariable("KK_DB"));
        public static readonly string State = Environment.GetEnvironmentVariable("KK_STATE");
        public static string Settings;

        /// <summary>Empties every table and the KK service's folder, then stores the sync settings.</summary>
        public static void Reset(string varenr = "AVVIK", bool orderWithDeviationName = true, bool detailedNames = false, string password = null)
        {
            Sql("TRUNCATE c.OrderContract, c.ORDRE, c.DEBITOR, c.c_Name, c.c_Phone, c.c_Email, c.c_Address, c.VARER, c.VARELNORDRE, c.tl_Employee, " +
                "y.Dimensjon, y.LN_EmployeeDetails, t.SyncSettings, t.KvalitetsKontrollProjectLink, t.KvalitetsKontrollDeviations");
            if (Directory.Exists(State))
                Directory.Delete(State, true);
            Settings = string.Format("<ConnectionInfoSync><UserName>{0}</UserName><Password>{1}</Password><Varenr>{2}</Varenr>" +
                "<ImportAsTextOrderline>false</ImportAsTextOrderline><OrderWithDeviationName>{3}</OrderWithDeviationName>" +
                "<DetailedNames>{4}</DetailedNames></ConnectionInfoSync>",
                Environment.GetEnvironmentVariable("KK_USER"), password ?? Environment.GetEnvironmentVariable("KK_PASSWORD"), varenr,
                orderWithDeviationName ? "true" : "false", detailedNames ? "true" : "false");
            Sql("INSERT INTO t.SyncSettings (SyncTypeRef, Enable, ConnectionInfo) VALUES (10010, 1, @1)", Settings);
            Sql("INSERT INTO c.VARER VALUES ('AVVIK')");
            KKDbManager.Connection = Connection;
        }

        public static void Sql(string sql, params object[] args)
        {
            Connection.Execute(sql, args);
        }

        /// <summary>A linked project as the order tab leaves it: SyncActive 0, a DimType 1 dimension and a contract.</summary>
        public static void Project(int number, string name, DateTime lastEdit, DateTime syncDate, short handling = 0, int order = 0, int customer = 0, int ended = 0)
        {
            Sql("INSERT INTO y.Dimensjon VALUES (@1, 1, @2, @3)", number, lastEdit, ended);
            Sql("INSERT INTO c.OrderContract VALUES (@1, @2, 'Beskrivelse', 0)", number, name);
            Sql("INSERT INTO t.KvalitetsKontrollProjectLink VALUES (@1, 0, @2, '7','8','','','','','','Oslo','Gata 2','0150','Oslo', @3, @4, @5)",
                number, syncDate, handling, order, customer);
        }

        /// <summary>Runs one handler the way the sync service does: through the manager, after the sync has started.</summary>
        public static SyncRegisterResult Run(KKSyncHandlerTypes type, List<string> messages, DateTime? lastChange = null)
        {
            var manager = new KKSyncManager(null, Connection, Settings);
            manager.StartSync();
            ISyncHandler handler = manager.GetSyncRegisterHandler((int)type);
            handler.Message += messages.Add;
            return handler.Sync(new SyncRegisterArgs { LastChange = lastChange });
        }

        /// <summary>What the KK service stored in folder (employees, projects, deviations, received), or null.</summary>
        public static XElement Stored(string folder, object id)
        {
            string file = Path.Combine(State, folder, id + ".xml");
            return File.Exists(file) ? XElement.Parse(File.ReadAllText(file).TrimStart('\uFEFF')) : null;
        }
    }
}
