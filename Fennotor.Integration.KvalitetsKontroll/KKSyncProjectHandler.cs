namespace Fennotor.Integration.KvalitetsKontroll
{
    using Fennotor.Sync;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Syncs projects one way to the quality-control SOAP service, marking each sent project as
    /// synced and stopping at the first project that fails.
    /// </summary>
    internal class KKSyncProjectHandler : SyncHandler, IProjectSyncHandler, ISyncHandler, IDisposable
    {
        // Properties
        public IList<int> Sync_ids;

        private KKWebServer ServiceRef;
        private KKDbManager DataBase;
        private DateTime BiggestDT;
        private SyncHandlerStatus SHS;
        public List<SyncRecordResult> SyncResults;

        public override int Type
        {
            get { return (int)RegistryTypes.SyncProjects; }
        }

        public string StatusDescription = "";

        // Methods
        public KKSyncProjectHandler(ISyncManager syncManager) : base(syncManager)
        {
            this.Name = "KKProjectSync";
            DisplayName = "ProsjektSynkronisering";
            Description = "Prosjekt synkronisering";
        }

        /// <summary>
        /// Returns Success with the watermark unchanged or raised to the 1999 floor; any exception
        /// during setup or processing turns the status into Error.
        /// </summary>
        protected override SyncRegisterResult DoSync(SyncRegisterArgs args)
        {
            List<SyncRecordResult> rslt = new List<SyncRecordResult>();

            // Floor for the watermark: a null or earlier LastChange is raised to this value, so a
            // first sync starts here.
            DateTime defaultDT = new DateTime(1999, 01, 01, 00, 00, 00);
            try
            {
                OnMessage("Projsekt: reporting details ...");
                SHS = SyncHandlerStatus.Success;

                KKSyncManager _SyncManager = SyncManager as KKSyncManager;

                // Create a webserver object
                ServiceRef = new KKWebServer();

                // Create a database object
                KKDbManager.Connection = _SyncManager.Connection;
                // The static Connection must be set before this constructor runs so the new
                // manager uses the sync manager's connection.
                DataBase = new KKDbManager(0);
                DataBase.Error += new EventHandler<KKDbManager.ErrorEventArgs>(DataBase_Error);

                //Verify that settings are OK
                if (!_SyncManager.SettingsAreCorrect(ServiceRef))
                {
                    // Checked before any ids are read, so bad login settings send nothing and
                    // report Error.
                    throw new Exception("Kvalitetskontroll login settings are not correct");
                }

                // Get a list of all ids that must by syncronized
                Sync_ids = DataBase.GetSynIds();

                // Vi må håndtere første gangs synkronisering en annen måte siden LastChange vil være null
                var LastChange = args.LastChange ?? DateTime.MinValue;
                if (LastChange < defaultDT)
                {
                    LastChange = defaultDT;    // Derfor setter vi LastChange til en fast startverdi
                }

                // BiggestDT is never raised past this point, so the returned LastChange is the
                // input value or the 1999 floor.
                BiggestDT = LastChange;

                // Process each project that has been edited since its last sync
                ProcessEachProject(_SyncManager);

                // Return the result
                return new SyncRegisterResult() { Status = SHS, StatusDescription = StatusDescription, RecordResults = SyncResults, LastChange = BiggestDT };
            }
            catch (Exception exc)
            {
                // Shared with the per-project catch, which already returns normally, so this only
                // sees setup failures such as bad settings or a database error.
                OnMessage("Prosesserer ansatt failed: " + exc.ToString());
                SHS = SyncHandlerStatus.Error;
                StatusDescription = exc.ToString();
            }

            // Return the result
            return new SyncRegisterResult() { Status = SHS, StatusDescription = StatusDescription, RecordResults = rslt, LastChange = BiggestDT };
        }

        private void DataBase_Error(object sender, KKDbManager.ErrorEventArgs e)
        {
            OnMessage(e.ErrorMessage);
        }

        /// <summary>
        /// Which projects are sent depends on each project's own LastEdit and SyndDate, not on the
        /// handler's LastChange.
        /// </summary>
        private void ProcessEachProject(KKSyncManager sm)
        {
            int cnt = 0;
            SyncResults = new List<SyncRecordResult>();

            if (Sync_ids.Count > 0) { OnMessage("Project sync started to Kvalitetskontroll"); }

            foreach (int id in Sync_ids)
            {
                // Report progress
                OnProgress(new SyncProgressEventArgs(new SyncProgress(0, 0, ++cnt, Sync_ids.Count, id.ToString())));

                // Create result object
                SyncRecordResult srr = new SyncRecordResult();
                srr.Status = SyncHandlerStatus.Success;

                try
                {
                    // Loaded and compared even when unchanged; a failure here ends the run like a
                    // rejected project.
                    Prosjekt P = DataBase.GetProjectObjectById(id);

                    // Hvis prosjektet er endret etter siste synkronisering (P.LastEdit > P.SyndDate), sendes oppdatering av prosjekt til KK via web service.
                    if (P.LastEdit > P.SyndDate)
                    {
                        OnMessage("Processing project " + id.ToString() + "...");
                        string Rslt = ServiceRef.Service.UpdateProject(sm.InfoSync.UserName, sm.InfoSync.Password, sm.SerializeObjectToXML(P));  // Call the web service to update the project
                        // The service answers with a string, and any reply containing "False" is
                        // treated as a rejection.
                        if (Rslt.Contains("False"))
                        {
                            throw new Exception("Project " + P.extId + " was not synced : " + Rslt);
                        }

                        // Oppdaterer SyncDate for prosjektet.
                        DataBase.UpdateSyncDate(id);
                    }
                }
                catch (Exception exp) // Catch all and set status fatal error
                {
                    OnMessage("Processing project: fatal error! " + exp.ToString());
                    SHS = SyncHandlerStatus.Error;
                    StatusDescription = exp.ToString();
                    srr.Status = SyncHandlerStatus.Error;
                    // Projects after this one are neither sent nor marked.
                    SyncResults.Add(srr);
                    return; // Stop processing the remaining projects
                }

                SyncResults.Add(srr);   // Registrer resultat
            }
        }
    }
}
