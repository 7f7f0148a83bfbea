/*
 * Pulls deviations from the Kvalitetskontroll web service into the local database and turns each
 * one into an order line, following per-project settings. DoSync sets up the web client and a
 * KKDbManager (after assigning its static Connection) and checks that a default Varenr is set. It
 * then runs ProcessDeviations for newly fetched deviations and RerunUnhandledDeviations for ones
 * already stored. Both paths go through HandleDeviation, which picks an existing or newly created
 * order and calls CreateOrderLine to add the row. Run status lives in the SHS and
 * StatusDescription fields, which any step can set to Failed while the run goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Data;
using Fennotor.Interop.UniV3.Orders;
using Fennotor.Interop.UniV3.Orders.OrderNumberProviders;
using Fennotor.Sync;

namespace Fennotor.Integration.KvalitetsKontroll
{
    using TestServiceRef;

    internal class KKSyncDeviationsHandler : SyncHandler, IProjectSyncHandler
    {
        /// <summary>
        /// Default product number copied from InfoSync in DoSync; every order line created here
        /// uses it.
        /// </summary>
        private string Varenr;
        private KKWebServer ServiceRef;
        private KKDbManager DataBase;
        /// <summary>
        /// Overall run status; DoSync starts it as Ok, and any caught error switches it to Failed
        /// without it ever being set back.
        /// </summary>
        private SyncHandlerStatus SHS;
        public string StatusDescription = "";
        /// <summary>
        /// Per-deviation results filled by ProcessDeviations; null until that method runs.
        /// </summary>
        public List<SyncRecordResult> SyncResults;
        
        public override int Type
        {
            get { return (int)RegistryTypes.SyncDeviations; }
        }

        public KKSyncDeviationsHandler(ISyncManager syncManager) : base(syncManager)
        {
            Name = "KKDimensionsSync";
            DisplayName = "DimensjonSynkronisering";
            Description = "Dimensjon synkronisering";
        }

        /// <summary>
        /// Returns SyncResults on success. If an exception escapes, it returns the empty local list
        /// instead, with Failed status and the exception text.
        /// </summary>
        protected override SyncRegisterResult DoSync(SyncRegisterArgs args)
        {
            List<SyncRecordResult> results = new List<SyncRecordResult>();

            if (SyncManager == null)
            {
                OnMessage("DoSync: Sync manager is null!");
            }
            else
            {
                try
                {
                    OnMessage("Avviker: reporting details ...");

                    SHS = SyncHandlerStatus.Ok;

                    KKSyncManager SM = SyncManager as KKSyncManager;

                    ServiceRef = new KKWebServer();
  
                    // KKDbManager.Connection is static, so it must be set before the manager is
                    // constructed, and it is shared with every other user of the class.
                    KKDbManager.Connection = SM.Connection;
                    DataBase = new KKDbManager(0);
                    // Database errors arrive through this event and are only reported as messages,
                    // not thrown.
                    DataBase.Error += new EventHandler<KKDbManager.ErrorEventArgs>(DataBase_Error);

                    Varenr = SM.InfoSync.Varenr;
                    if (!SM.SettingsAreCorrect(ServiceRef))
                    {
                        throw new Exception("Kvalitetskontroll login settings are not correct");
                    }

                    // A null Varenr makes Trim throw; the catch turns that into the same exception
                    // as a blank one, so both stop the sync before any deviation is touched.
                    try
                    {
                        if (SM.InfoSync.Varenr.Trim().Equals(string.Empty))
                        {
                            throw new Exception("Default varenr is not set, sync of deviations terminated");
                        }
                    }
                    catch
                    {
                        throw new Exception("Default varenr is not set, sync of deviations terminated");
                    }

                    // New deviations are fetched and stored first; the rerun pass then walks the
                    // stored deviations that GetNextUnhandledDeviation reports.
                    ProcessDeviations(SM);
                    RerunUnhandledDeviations(SM);

                    return new SyncRegisterResult
                    {
                                Status = SHS,
                                StatusDescription = StatusDescription,
                                RecordResults = SyncResults,
                    };
                }
                catch (Exception e)
                {
                    OnMessage("Prosesserer avviker failed: " + e.ToString());
                    SHS = SyncHandlerStatus.Failed;
                    StatusDescription = e.ToString();
                }
            }

            return new SyncRegisterResult
                        {
                            Status = SHS,
                            StatusDescription = StatusDescription,
                            RecordResults = results,
                        };
        }

        private void DataBase_Error(object sender, KKDbManager.ErrorEventArgs e)
        {
            OnMessage(e.ErrorMessage);
        }

        /// <summary>
        /// Walks stored deviations as a chain: GetNextUnhandledDeviation is first called with 0,
        /// then with the last id handled, until it returns -1. Any exception ends the walk and is
        /// only logged, leaving SHS unchanged.
        /// </summary>
        private void RerunUnhandledDeviations(KKSyncManager sm)
        {
            try
            {
                int deviationId = DataBase.GetNextUnhandledDeviation(0);
                // A first result of 0 or any negative value skips the pass entirely; inside the
                // loop only -1 ends it.
                if (deviationId > 0)
                {
                    OnMessage("Unhandled deviations' sync started");
                    // Product lines need the default product to exist; text lines do not, so the
                    // check is skipped for them.
                    if (!DataBase.ProductIsExisting(Varenr) && !sm.InfoSync.ImportAsTextOrderline)
                    {
                        OnMessage("Product with number " + Varenr + " does no exist.");
                        return;
                    }
                    while (deviationId != -1)
                    {
                        DeviationModel model = DataBase.GetDeviationModel(deviationId);

                        OnMessage("Project " + model.ExtId);

                        HandleDeviation(model, sm);

                        deviationId = DataBase.GetNextUnhandledDeviation(deviationId);
                    }
                }                
            }
            catch (Exception e)
            {
                OnMessage("KK - KKSyncDeviationsHandler - RerunUnhandledDeviations \n" + e.Message);
            }
        }

        /// <summary>
        /// Adds one row to order orderRef and, once it is confirmed saved, finalizes the deviation
        /// with the new tracking id. Errors are logged and swallowed, so callers cannot tell
        /// whether the line was created.
        /// </summary>
        private void CreateOrderLine(DeviationModel model, KKSyncManager sm, int orderRef)
        {
            try
            {
                OnMessage("Processing deviation " + model.AvviksNr + "...");

                UniOrder o = new UniOrder(sm.Connection, new ContractingOrderNumberProvider(sm.Connection));
                o.Header["OrdreNr"] = orderRef;
                dynamic syncObject;
                try 
                {
                    // The uniSyncLib.uniSync component is created late-bound from its ProgID and
                    // used through dynamic, so the member names below are only resolved at run
                    // time.
                    syncObject = Activator.CreateInstance(System.Type.GetTypeFromProgID("uniSyncLib.uniSync"));
                }
                catch
                {
                    OnMessage("Trouble creating insteance of uniSyncLib.uniSync");
                    return;
                }
                syncObject = Activator.CreateInstance(System.Type.GetTypeFromProgID("uniSyncLib.uniSync"));
                // When Setup returns false, nothing is written and no message is logged.
                if (syncObject.Setup(sm.Connection.US))
                {
                    // GetSerie hands out the next value of the Ordre_Tracking series; -1 signals
                    // failure, with the reason in m_error.
                    int trackingId = syncObject.GetSerie("Ordre_Tracking");
                    if (trackingId == -1)
                    {
                        throw new Exception(syncObject.m_error);
                    }
                    syncObject.Release(true, "Ordre_Tracking");

                    // Example: AvviksNr 7 with title "Lekkasje\r\nbad" becomes "Avvik 7, Lekkasje"
                    // after the split below. A blank title gives the fixed text, without the
                    // number.
                    string title = model.avvikTittel.Trim() == string.Empty ? "Ingen tittel angitt" : "Avvik " + model.AvviksNr + ", " + model.avvikTittel;
                    // Only the first line is kept; a title that starts with a line break leaves an
                    // empty string.
                    title = title.Split('\n', '\r').FirstOrDefault();
                    // Titles over 150 characters are cut to 150.
                    if (title.Length > 150)
                    {
                        title = title.Substring(0, 150);
                    }
                    // Stays 0 for text lines, where no item number is set.
                    int itemNr = 0;

                    //Skrive inn i ordren uniSync
                    DataRow r = o.Rows.NewRow();
                    r["Ordrenr"] = orderRef;
                    r["Varenr"] = Varenr;
                    r["Varetekst"] = title;
                    r["TrackingID"] = trackingId;
                    // Product lines get an item number from the database, quantity 1 and price 0.
                    // Text lines carry only the text and the tracking id.
                    if (!sm.InfoSync.ImportAsTextOrderline)
                    {
                        itemNr = DataBase.GetItemNumber(orderRef);
                        r["itemnr"] = itemNr;
                        r["anbudtype"] = 1;
                        r["Antall"] = 1;
                        r["Pris"] = 0;
                    }
                    o.Rows.Rows.Add(r);


                    // The deviation is finalized only after Save succeeds and, for product lines,
                    // after OrderLineWasAdded confirms the row; otherwise it is left unfinalized.
                    if (o.Save())
                    {
                        if (!sm.InfoSync.ImportAsTextOrderline)
                        {
                            if (DataBase.OrderLineWasAdded(orderRef, itemNr))
                            {
                                DataBase.FinalizeDeviation(model.AvvikId, trackingId, orderRef, -1);
                                OnMessage("Order line added with item number " + DataBase.GetItemNrFromTrackingID(trackingId));
                            }
                        }
                        else
                        {
                            DataBase.FinalizeDeviation(model.AvvikId, trackingId, orderRef, -1);
                            OnMessage("Info order line was added.");
                        }
                    }
                    else
                    {
                        OnMessage("Order line failed " + model.AvviksNr + "...");
                    }
                }
            }
            catch (Exception e)
            {
                OnMessage("KK - KKSyncDeviationsHandler - CreateOrderLine \n" + e.Message);
            }
        }
        
        private void ProcessDeviations(KKSyncManager sm)
        {
            // Read outside the try, so a failure here propagates to DoSync's catch.
            bool orderWithDeviationName = DataBase.GetConnectionInfo().OrderWithDeviationName;

            try
            {
                // process each deviation
                SyncResults = new List<SyncRecordResult>();
                int rec = 0;

                // Ids of the projects this database syncs; deviations for any other project are
                // skipped.
                IList<int> syncIds = DataBase.GetSynIds();
                if (syncIds.Count > 0)
                {
                    OnMessage("Deviations sync started to Kvalitetskontroll");
                }
                // All deviations are fetched with the stored credentials; a null result makes
                // Length throw, and the outer catch records that as Failed.
                DeviationModel[] newDeviations = ServiceRef.Service.GetAllDeviations(sm.InfoSync.UserName, sm.InfoSync.Password);
                if (newDeviations.Length == 0)
                {
                    OnMessage("No deviation found");
                    return;
                }
                foreach (var deviation in newDeviations)
                {
                    int extId;
                    // ExtId must parse as an integer project id; deviations without one are logged
                    // and skipped with no result record.
                    if (!int.TryParse(deviation.ExtId, out extId))
                    {
                        OnMessage(string.Format("Failed get project ext id of deviation AvvikId {0}", deviation.AvvikId));
                        continue;
                    }
                    else
                    {
                        if (!syncIds.Contains(extId))
                        {
                            OnMessage(string.Format("OBS: Avviknummer: {0} Prosjektnummer: {1} - {2}", deviation.AvviksNr, deviation.ProsjektId, deviation.ProsjektNavn) + " kunne ikke lastes ned. Vennligst sjekk prosjektnummeret eksisterer i Uni og at tilhørende prosjekt er markert 'Last opp prosjekt til Kvalitetskontroll' i innstillingsvinduet under Kvalitetskontroll-tabben i Uni Contracting.");
                            continue;
                        }
                    }

                    // rec counts only deviations that passed both checks, while the total is every
                    // fetched deviation.
                    OnProgress(new SyncProgressEventArgs(new SyncProgress(0, 0, ++rec, newDeviations.Length, deviation.ExtId)));
                    SyncRecordResult result = new SyncRecordResult();
                    result.Status = SyncHandlerStatus.Ok;
                    try
                    {
                        OnMessage("Processing deviation " + deviation.AvviksNr + " for project " + deviation.ExtId);

                        // Only when InsertDeviation reports success is the service told the
                        // deviation was received and the deviation handled; otherwise it still
                        // gets an Ok result.
                        if (DataBase.InsertDeviation(extId, deviation))
                        {
                            ServiceRef.Service.DeviationReceived(sm.InfoSync.UserName, sm.InfoSync.Password, deviation.AvvikId);
                            if (deviation.Lukket)
                            {
                                OnMessage("deviation " + deviation.AvviksNr + "/" + deviation.AvvikId + "  " + deviation.avvikTittel + " is closed");
                            }

                            // HandleDeviation catches its own exceptions, so the catch below only
                            // sees failures from InsertDeviation and DeviationReceived.
                            HandleDeviation(deviation, sm);
                        }
                    }
                    catch (Exception deviationException)
                    {
                        OnMessage("Processing project: fatal error! " + deviationException.ToString());
                        SHS = SyncHandlerStatus.Failed;
                        StatusDescription = deviationException.ToString();
                        result.Status = SyncHandlerStatus.Failed;
                    }
                    SyncResults.Add(result);
                }
            }
            catch (Exception e)
            {
                OnMessage("KK - KKSyncDeviationsHandler - ProcessDeviations \n" + e.Message);
                SHS = SyncHandlerStatus.Failed;
                StatusDescription = e.ToString();
            }
        }

        /// <summary>
        /// Chooses how a deviation becomes an order line from the project's DeviationHandling
        /// setting: 1 adds to the order in DeviationOrderRef, 2 first creates a new order for
        /// DeviationCustomerRef. Any other value does nothing.
        /// </summary>
        private void HandleDeviation(DeviationModel deviation, KKSyncManager sm)
        {
            try
            {
                OnMessage("Handle deviation " + deviation.AvviksNr);
                // int.Parse throws on a non-numeric ExtId; the catch below logs it and the
                // deviation is left as it is.
                int extId = int.Parse(deviation.ExtId);

                IDictionary<string, object> settings = DataBase.GetPluginSettings(extId);

                // Unboxing needs the stored value to be exactly a short, and the later refs
                // exactly ints; any other type throws InvalidCastException, which is logged.
                short handling = (short)settings["DeviationHandling"];

                if (!DataBase.ProductIsExisting(Varenr) && !sm.InfoSync.ImportAsTextOrderline)
                {
                    OnMessage("Product with number " + Varenr + " does no exist.");
                    return;
                }

                switch (handling)
                {
                    case 1:
                        int orderReference = (int)settings["DeviationOrderRef"];
                        CreateOrderLine(deviation, sm, orderReference);
                        break;
                    case 2:
                        string title = "Avvik " + deviation.AvviksNr + ", " + deviation.avvikTittel;
                        title = title.Split('\n', '\r').FirstOrDefault();
                        // New order titles keep at most their first 99 characters, while order
                        // line text allows 150.
                        if (title.Length > 99) title = title.Substring(0, 99);

                        int orderReferenceEx = DataBase.CreateNewOrder((int)settings["DeviationCustomerRef"], title, extId);
                        CreateOrderLine(deviation, sm, orderReferenceEx);
                        break;
                }
            }
            catch (Exception e)
            {
                OnMessage("KK - KKSyncDeviationsHandler - HandleDeviation \n" + e.Message);
            }
        }
    }
}
