namespace Fennotor.Integration.KvalitetsKontroll
{
    /// <summary>
    /// Each value equals its handler's Type.
    /// </summary>
    public enum KKSyncHandlerTypes : int
    {
        Employes = (int)RegistryTypes.SyncEmployees,
        Project = (int)RegistryTypes.SyncProjects,
        Deviations = (int)RegistryTypes.SyncDeviations,
    };
}
