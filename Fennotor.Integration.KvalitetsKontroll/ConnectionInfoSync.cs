namespace Fennotor.Integration.KvalitetsKontroll
{
    /// <summary>
    /// The sync settings, stored as XML in t..SyncSettings.ConnectionInfo for the KvalitetsKontroll
    /// sync type.
    /// </summary>
    public class ConnectionInfoSync
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Varenr { get; set; }
        public bool ImportAsTextOrderline { get; set; }
        public bool OrderWithDeviationName { get; set; }
        public bool DetailedNames { get; set; }
    }
}
