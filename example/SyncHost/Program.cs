// The ERP sync service's part, no more: it loads the plug-in's sync manager with the stored
// settings and runs each handler once. Usage: SyncHost [LastChange, e.g. 2026-01-31]
// The database is the one in the environment variable KK_DB.
using System;
using System.Globalization;
using Fennotor.Integration.KvalitetsKontroll;
using Fennotor.Interop.UniV3.UserConnections;
using Fennotor.Sync;

internal static class Program
{
    private static int Main(string[] args)
    {
        IUniClientConnection connection = ConnectionHelper.CreateUniClientConnectionFromUS(Environment.GetEnvironmentVariable("KK_DB"));
        // The sync service keeps each plug-in's settings XML in t..SyncSettings and hands it to the manager.
        string connectionInfo = connection.GetSQL<string>("SELECT ss.ConnectionInfo FROM t..SyncSettings ss\r\n" +
                                                          "LEFT JOIN t..SyncTypes AS st ON ss.SyncTypeRef = st.ID\r\n" +
                                                          "WHERE st.Name = @1", "KvalitetsKontroll");
        if (string.IsNullOrEmpty(connectionInfo))
        {
            Console.WriteLine("No KvalitetsKontroll settings in t..SyncSettings.");
            return 1;
        }

        var manager = new KKSyncManager(null, connection, connectionInfo);
        manager.StartSync();

        var syncArgs = new SyncRegisterArgs();
        if (args.Length > 0)
            syncArgs.LastChange = DateTime.Parse(args[0], CultureInfo.InvariantCulture);

        foreach (int type in manager.GetSupportedSyncHandlerTypes())
        {
            using (ISyncHandler handler = manager.GetSyncRegisterHandler(type))
            {
                handler.Message += Console.WriteLine;
                handler.Progress += (s, e) => Console.WriteLine("Progress " + e.Progress);
                SyncRegisterResult result = handler.Sync(syncArgs);
                Console.WriteLine("Handler {0}: {1} {2} LastChange {3:yyyy-MM-dd HH:mm:ss}", type, result.Status, result.StatusDescription, result.LastChange);
            }
        }
        return 0;
    }
}
