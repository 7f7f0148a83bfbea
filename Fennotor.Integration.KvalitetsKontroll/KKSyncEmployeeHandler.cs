/*
 * Sends changed employees from the local database to the Kvalitetskontroll web service. DoSync
 * sets up the web client and a KKDbManager, loads the employee ids and turns the last recorded
 * change time into a lower bound. ProcessEachEmployee then sends each employee edited after that
 * bound. The newest edit time it returns becomes the result's LastChange for the next run, while
 * run status is kept in the SHS and StatusDescription fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennotor.Sync;

namespace Fennotor.Integration.KvalitetsKontroll
{
    internal class KKSyncEmployeeHandler : SyncHandler, IProjectSyncHandler
    {
        /// <summary>
        /// Employee ids loaded in DoSync; ProcessEachEmployee reads them without a null check, so
        /// DoSync must set them first.
        /// </summary>
        public IList<int> Sync_ids;
        private KKWebServer ServiceRef;
        private KKDbManager DataBase;
        /// <summary>
        /// Newest edit time sent so far; returned as LastChange both on success and after a
        /// failure.
        /// </summary>
        private DateTime BiggestDT;
        private SyncHandlerStatus SHS;
        public string StatusDescription = "";
        public List<SyncRecordResult> SyncResults;
        
        public override int Type
        {
            get { return (int)RegistryTypes.SyncEmployees; }
        }

        public KKSyncEmployeeHandler(ISyncManager syncManager) : base(syncManager)
        {
            Name = "KKEmployeeSync";
            DisplayName = "EmployeeSynkronisering";
            Description = "Employee synkronisering";
        }

        protected override SyncRegisterResult DoSync(SyncRegisterArgs args)
        {
            OnMessage("Employee: reporting details...");
            List<SyncRecordResult> results = new List<SyncRecordResult>();

            // Lower bound for the change time: a null LastChange becomes DateTime.MinValue and is
            // then raised to 1 January 1753, so a first run sends every employee edited after that
            // date.
            System.DateTime minLastChange = new DateTime(1753, 1, 1, 0, 0, 0, 0);

            try
            {
                KKSyncManager SM = SyncManager as KKSyncManager;

                ServiceRef = new KKWebServer();

                KKDbManager.Connection = SM.Connection;
                DataBase = new KKDbManager(0);
                DataBase.Error += new EventHandler<KKDbManager.ErrorEventArgs>(DataBase_Error);

                if (!SM.SettingsAreCorrect(ServiceRef))
                {
                    throw new Exception("Kvalitetskontroll login settings are not correct");
                }
                SHS = SyncHandlerStatus.Ok;

                Sync_ids = DataBase.GetEmployeesIds();

                DateTime UploadCheckedFromDT = (args.LastChange != null) ? (DateTime) args.LastChange : DateTime.MinValue;
                if (UploadCheckedFromDT < minLastChange)
                    UploadCheckedFromDT = minLastChange;
                BiggestDT = UploadCheckedFromDT;

                BiggestDT = ProcessEachEmployee(SM, BiggestDT);

                return new SyncRegisterResult
                {
                    Status = SHS,
                    StatusDescription = StatusDescription,
                    RecordResults = SyncResults,
                    LastChange = BiggestDT
                };
            }
            catch (Exception e)
            {
                OnMessage("Prosesserer ansatt failed: " + e.ToString());
                SHS = SyncHandlerStatus.Failed;
                StatusDescription = e.ToString();
            }

            // Reached only after an exception. It returns the empty local list, and BiggestDT
            // keeps whatever value it had when the exception was thrown.
            return new SyncRegisterResult
            {
                Status = SHS,
                StatusDescription = StatusDescription,
                RecordResults = results,
                LastChange = BiggestDT
            };
        }

        private void DataBase_Error(object sender, KKDbManager.ErrorEventArgs e)
        {
            OnMessage(e.ErrorMessage);
        }

        /// <summary>
        /// Sends each employee whose LastEdit is after lastEditBar and returns the newest edit time
        /// sent. The first failure stops the loop and returns lastEditBar, so the employees not yet
        /// sent go in the next run.
        /// </summary>
        private DateTime ProcessEachEmployee(KKSyncManager sm, DateTime lastEditBar)
        {
            int rec = 0;
            SyncResults = new List<SyncRecordResult>();
            DateTime biggest = lastEditBar;

            if (Sync_ids.Count > 0)
            {
                OnMessage("Employee sync started to Kvalitetskontroll");
            }
            foreach (int ID in Sync_ids)
            {
                // Every id gets a progress event and a result record, including ids skipped
                // because they were not edited after the bar.
                OnProgress(new SyncProgressEventArgs(new SyncProgress(0, 0, ++rec, Sync_ids.Count, ID.ToString())));
                SyncRecordResult result = new SyncRecordResult();
                result.Status = SyncHandlerStatus.Ok;
                try
                {
                    IDictionary<string, object> sqlLookUps = DataBase.GetEmployeeInfo(ID);

                    // A LastEdit that is not a DateTime, such as a database null, fails the cast
                    // and ends the loop through the catch.
                    if ((DateTime)sqlLookUps["LastEdit"] > lastEditBar)
                    {
                        OnMessage("Processing employee " + ID + "...");

                        Ansatt employee = new Ansatt();

                        string fullName = sqlLookUps["Name"].ToString().Trim();
                        string firstName, lastName;
                        lastName = "";
                        // Splits on the first space: "Ola Nordmann" gives first name "Ola" and
                        // last name "Nordmann". A single word becomes the first name with an empty
                        // last name.
                        if (fullName.IndexOf(' ') > 0)
                        {
                            firstName = fullName.Substring(0, fullName.IndexOf(' '));
                            lastName = fullName.Remove(0, fullName.IndexOf(' ') + 1);
                            // With two or more spaces, the second word joins the first name and
                            // the last name is whatever follows the last space. "Kari Anne
                            // Nordmann" gives "Kari Anne" and "Nordmann", and "A B C D" gives "A
                            // B" and "D".
                            if (HasMiddleName(fullName))
                            {
                                firstName = firstName + " " + lastName.Substring(0, lastName.IndexOf(' '));
                                lastName = lastName.Remove(0, lastName.LastIndexOf(' ') + 1);
                            }
                        }
                        else
                        {
                            firstName = fullName;
                        }
                        employee.firstName = firstName;
                        employee.lastName = lastName;
                        employee.address = sqlLookUps["Address"].ToString().Trim();
                        employee.zipcode = sqlLookUps["Postal_code"].ToString().Trim();
                        employee.city = sqlLookUps["City"].ToString().Trim();
                        employee.email = sqlLookUps["email"].ToString().Trim();
                        employee.phoneNo = sqlLookUps["phoneNo"].ToString().Trim();
                        employee.mobileNo = sqlLookUps["mobileNo"].ToString().Trim();
                        employee.extId = sqlLookUps["extId"].ToString().Trim();

                        string serializedEmployee = sm.SerializeObjectToXML(employee);
                        string responseMessage = ServiceRef.Service.UpdateEmployee(sm.InfoSync.UserName, sm.InfoSync.Password, serializedEmployee);
                        // The service reports failure in its reply text, and any reply containing
                        // "False" counts as a failed update. A null reply throws and counts as a
                        // failure too.
                        if (responseMessage.Contains("False"))
                        {
                            throw new Exception("Employee " + employee.extId + " was not synced : " + responseMessage);
                        }

                        // Only employees that were sent successfully can raise the returned time.
                        if (biggest < (DateTime)sqlLookUps["LastEdit"])
                            biggest = (DateTime)sqlLookUps["LastEdit"];
                    }
                }
                catch (Exception e)
                {
                    OnMessage("Processing employee: fatal error! " + e.ToString());
                    SHS = SyncHandlerStatus.Failed;
                    StatusDescription = e.ToString();
                    result.Status = SyncHandlerStatus.Failed;
                    // The failed record is added here because break skips the Add below.
                    SyncResults.Add(result);
                    // Resetting to the bar means the next run starts from the same point, so
                    // employees already sent in this run are sent again as well.
                    biggest = lastEditBar;
                    break;
                }
                SyncResults.Add(result);
            }
 
            return biggest;
        }

        /// <summary>
        /// Counts spaces, so it returns true for any name with at least two, including a doubled
        /// space between two words.
        /// </summary>
        private bool HasMiddleName(string fullName)
        {
            int count = 0;
            foreach (char item in fullName)
            {
                if (item == ' ')
                {
                    count++;
                }
            }
            return count > 1;
        }
    }
}
