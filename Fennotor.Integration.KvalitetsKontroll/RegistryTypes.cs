namespace Fennotor.Integration.KvalitetsKontroll
{
    /// <summary>
    /// The handlers return these as their Type, so these values must stay stable.
    /// </summary>
    public enum RegistryTypes : int
    {
        SyncProjects = 1,               // Prosjekt
        SyncEmployees = 2,              // Ansatt
        SyncDeviations = 3,             // Avvik
    };
}
