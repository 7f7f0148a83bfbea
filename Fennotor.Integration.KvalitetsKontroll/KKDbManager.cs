/*
 * Reads and writes quality-control project links and deviation rows through one static database
 * connection, and creates orders for deviations. A deviation's Status moves through fixed values:
 * InsertDeviation writes 0, GetNextUnhandledDeviation sets -2 on the row it claims,
 * FinalizeDeviation sets 1, and DeleteDeviation sets 2, which GetDeviations then leaves out. Most
 * methods catch every exception, report it through the Error event via OnError, and return a
 * fallback value such as "", 0, -1, false, null or an empty object. Callers must therefore check
 * return values rather than rely on exceptions. Several methods take an optional project argument
 * and fall back to the instance's Project when it holds its sentinel.
 */
using Fennotor.Common.Utils;
using Fennotor.Integration.KvalitetsKontroll.TestServiceRef;
using Fennotor.Interop.UniV3.Orders;
using Fennotor.Interop.UniV3.Orders.OrderNumberProviders;
using Fennotor.Interop.UniV3.UserConnections;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Fennotor.Integration.KvalitetsKontroll
{
    /// <summary>
    /// Instance methods depend on both the shared static Connection and the per-instance Project.
    /// CreateNewOrder and GetPluginSettings treat -1 as "use Project", and GetLastEditedOrderNumber
    /// treats 0 that way.
    /// </summary>
    public class KKDbManager
    {
        /// <summary>
        /// Shared by every instance and must be assigned before any method runs. While it is null,
        /// most methods catch the resulting exception and report it, but GetConnectionUS lets it
        /// reach the caller.
        /// </summary>
        public static IUniClientConnection Connection;
        /// <summary>
        /// Project number matched against ProjectRef, Dim1 and DimTall in the queries. It is 0 when
        /// the constructor gets no argument, and then GetDeviations returns an empty list without
        /// querying.
        /// </summary>
        private readonly int Project;

        /// <summary>
        /// Raised by OnError with a message naming the failing method followed by the exception
        /// text.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        protected void OnError(string message)
        {
            // Copying to a local first keeps a subscriber that is removed on another thread
            // between the check and the call from causing a NullReferenceException.
            var handler = Error;
            if (handler != null) handler(this, new ErrorEventArgs(message));
        }

        public KKDbManager(int project = 0)
        {
            Project = project;
        }

        /// <summary>
        /// Legg til ny overføring til t..KvalitetsKontrollProjectLink (mapping til denne maskinen)
        /// </summary>
        /// <returns></returns>
        public String AddNewProjectToTheList()
        {
            try
            {
                // The VALUES list is positional, so it only fits while the table's column order
                // matches. The @2 value is DateTime.MinValue.AddYears(1800), which evaluates to 1
                // January 1801.
                Connection.Execute(
                    "INSERT INTO t..KvalitetsKontrollProjectLink " +
                    "VALUES (@1, 1, @2,'','','','','','','','','','','',0,0,0)"
                    , Project, DateTime.MinValue.AddYears(1800));
                // Touches the project's y..Dimensjon LastEdit, which GetProjectObjectById reads
                // back as the project's LastEdit.
                UpdateProjectLastEdit();

                // An empty string means success. A failure is returned as text here and is not
                // raised through Error, so callers must test the result.
                return "";
            }
            catch (Exception e)
            {
                return "KK - KKDbManager - AddNewProjectToTheList \n" + e.Message;
            }
        }

        /// <summary>
        /// Sjekk om prosjektet er lagt til t..KvalitetsKontrollProjectLink
        /// </summary>
        /// <returns>True hvis ProjectRef == Project</returns>
        public bool ProjectIsAlreadyAdded()
        {
            try
            {
                // The SELECT yields a single 1 only when a link row exists. Any nonzero result
                // counts as already added, and an exception falls through to false.
                int antall = Connection.GetSQL<int>(
                    "SELECT 1 " +
                    "WHERE EXISTS(SELECT * FROM t..KvalitetsKontrollProjectLink WHERE ProjectRef = @1)",
                    Project);

                return antall != 0;
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - ProjectIsAlreadyAdded \n" + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Henter prosjekt navn fra kontrakt
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        private String GetProjectName(int project)
        {
            try
            {
                // Supplies the project name that CreateNewOrder writes into Fritekst and, as a
                // fallback, Kommentarer. It returns "" on error.
                return
                    Connection.GetSQL<String>("SELECT Name " +
                                              "FROM c..OrderContract " +
                                              "WHERE Dim1 = @1", project);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetProjectName \n" + e.Message);
            }

            return "";
        }

        /// <summary>
        /// Update LastEdit på t..KvalitetsKontrollProjectLink
        /// </summary>
        /// <param name="id"></param>
        public void UpdateSyncDate(int id)
        {
            try
            {
                // GETDATE uses the database server's clock, not the client's; id is matched
                // against ProjectRef.
                Connection.Execute("UPDATE t..KvalitetsKontrollProjectLink " +
                                   "SET SyncDate = GETDATE() " +
                                   "WHERE ProjectRef = @1", id);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - UpdateSyncDate \n" + e.Message);
            }
        }

        /// <summary>
        /// Hent prosjekt objekt fra t..KvalitetsKontrollProjectLink
        /// </summary>
        /// <param name="id">ID som skal hentes</param>
        /// <returns></returns>
        public Prosjekt GetProjectObjectById(int id)
        {
            try
            {
                // This update is not limited to the requested id: it stamps every Dimensjon row
                // whose LastEdit is still null.
                string sql_CheckDimenshonrecords = "UPDATE y..Dimensjon SET LastEdit=GETDATE() where LastEdit is null";//sjekk om dimensjon er opprettet 
                Connection.Execute(sql_CheckDimenshonrecords);//hvis last edit feltet er null for dimensjon oppdater med dagens dato

                // The result is read by position (row[0] to row[16]), so adding or reordering
                // columns shifts every index below. ISNULL gives LastEdit a value of one day
                // before now when no Dimensjon row matches, so the cast at row[14] never meets
                // DBNull. SyncDate has no such fallback.
                const string sql = "SELECT k.gnr, k.bnr, k.fnr, k.snr, k.tiltakshaver, k.byggnr, k.bolignr, k.kommune, k.adresse, k.postnr, k.poststed,\r\n" +
                                   "co.Name, co.Description, k.ProjectRef, ISNULL(d.LastEdit, DATEADD(day,-1,GETDATE())), SyncDate, d.Ended\r\n" +
                                   "FROM t..KvalitetsKontrollProjectLink AS k\r\n" +
                                   "LEFT JOIN c..OrderContract co ON co.Dim1 = k.ProjectRef\r\n" +
                                   "LEFT JOIN y..Dimensjon d ON d.DimTall = k.ProjectRef\r\n" +
                                   "WHERE ProjectRef = @1";

                // Stays at its default values when no link row matches the id.
                var pr = new Prosjekt();

                DataTable dt = Connection.ExecuteDataTable(sql, id);
                // Only the first row of the result is used.
                if (dt.Rows.Count > 0)
                {
                    Object[] row = dt.Rows[0].ItemArray;

                    // extId carries ProjectRef, which is column 13 in the SELECT.
                    pr.extId = row[13].ToString();
                    pr.gnr = row[0].ToString();
                    pr.bnr = row[1].ToString();
                    pr.fnr = row[2].ToString();
                    pr.snr = row[3].ToString();
                    pr.tiltakshaver = row[4].ToString();
                    pr.byggnr = row[5].ToString();
                    pr.bolignr = row[6].ToString();
                    pr.kommune = row[7].ToString();
                    pr.adresse = row[8].ToString();
                    pr.postnr = row[9].ToString();
                    pr.poststed = row[10].ToString();
                    var name = row[11].ToString().Trim();
                    // A missing contract gives DBNull, whose ToString is "", and that case ends up
                    // as "n/a" just like a blank name does.
                    name = name.Length == 0 ? "n/a" : name;
                    // When DetailedNames is set, the id is prefixed, so id 1234 with name "Hall"
                    // becomes "1234 Hall". GetConnectionInfo queries the settings each time; if it
                    // returns null, the property access throws and the method returns an empty
                    // Prosjekt.
                    pr.navn = GetConnectionInfo().DetailedNames ? id + " " + name : name;
                    pr.beskrivelse = row[12].ToString();
                    // These are direct casts, so a null SyncDate makes the cast throw and the
                    // method then returns an empty Prosjekt.
                    pr.LastEdit = (DateTime)row[14];
                    pr.SyndDate = (DateTime)row[15];
                    // Only an Ended value whose text is "-1" marks the project archived (1); null
                    // or any other value gives 0.
                    pr.arkivert = ((row[16]?.ToString() ?? "") == "-1" ? 1 : 0);
                }

                return pr;
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetProjectObjectById \n" + e.Message);
            }

            // Failure and "no row" both yield an empty Prosjekt, so callers cannot tell the two
            // apart.
            return new Prosjekt();
        }

        /// <summary>
        /// Hent info om avvik fra t..KvalitetsKontrollDeviations
        /// </summary>
        /// <returns>Liste av DeviationInfo</returns>
        public List<DeviationInfo> GetDeviations()
        {
            try
            {
                List<DeviationInfo> dil = new List<DeviationInfo>();

                if (Project != 0)
                {
                    // Rows with Status 2, soft-deleted by DeleteDeviation, are excluded, and
                    // ordering by Status groups the remaining states. ISNULL turns a null Closed
                    // into 0 and a null ClosedDate into a 1990 placeholder that the loop later
                    // recognises and skips.
                    string sql = "SELECT DeviationRef, DeviationTitle, DeviationNumber, RegistrationDate, TrackingID, kkd.Status, OrderRef, CustomerRef,\r\n" +
                                 "ISNULL(o.Kommentarer,''), ISNULL(Closed,0), ISNULL(ClosedDate, '01.01.1990'), ISNULL(n.Name,'')\r\n" +
                                 "FROM t..KvalitetsKontrollDeviations AS kkd\r\n" +
                                 "LEFT JOIN c..ORDRE AS o ON OrderRef = o.Ordrenr\r\n" +
                                 "LEFT JOIN c..DEBITOR AS d ON CustomerRef = d.Kontonr\r\n" +
                                 "LEFT JOIN c..c_Name AS n ON d.NameID = n.ID\r\n" +
                                 "WHERE ProjectRef = @1 AND kkd.Status<>2 ORDER BY kkd.Status";

                    DataTable dt = Connection.ExecuteDataTable(sql, Project);

                    foreach (DataRow item in dt.Rows)
                    {
                        DeviationInfo di = new DeviationInfo();
                        di.Chosen = false;
                        // Each cast must match the column's stored type exactly. A mismatch or a
                        // DBNull in these columns throws, which abandons the whole list and makes
                        // the method return null.
                        di.DeviationID = (int)item.ItemArray[0];
                        di.DeviationTitle = (string)item.ItemArray[1];
                        di.DeviationNumber = (int)item.ItemArray[2];
                        // RegistrationDate is stored as text in yyyyMMddHHmmss form, so a value in
                        // any other form throws here.
                        di.RegDate = DateTime.ParseExact((string)item.ItemArray[3], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                        // Runs one extra query per row to turn the TrackingID into the order
                        // line's item number, which is "" when no line matches.
                        di.ItemNr = GetItemNrFromTrackingID((int)item.ItemArray[4]);
                        di.Status = (short)item.ItemArray[5];

                        di.Order = (int)item.ItemArray[6];
                        di.Customer = (int)item.ItemArray[7];

                        di.OrderName = (string)item.ItemArray[8];

                        // Closed is read as a short, and only exactly 1 counts as closed.
                        di.Closed = (short)item.ItemArray[9] == 1;
                        // If column 10 is not a DateTime, the empty catch leaves ClosedDate at its
                        // default instead of failing the whole list. A year of 1990 is the ISNULL
                        // placeholder, so it is not copied.
                        try
                        {
                            if (((DateTime)item.ItemArray[10]).Year != 1990)
                            {
                                di.ClosedDate = (DateTime)item.ItemArray[10];
                            }
                        }
                        catch
                        {
                        }
                        di.CustomerName = (string) item.ItemArray[11];

                        dil.Add(di);
                    }
                }

                return dil;

            }

            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetDeviations:\n" + e.Message + "\n");
            }

            // Failure returns null, whereas Project 0 returns an empty list.
            return null;
        }

        /// <summary>
        /// Oppdater DeviationTitle i t_KvalitetsKontrollDeviations
        /// </summary>
        /// <param name="devId">DeviationRef</param>
        /// <param name="title">Ny Tittel</param>
        public void UpdateDeviatonTitle(int devId, string title, bool devclosed, DateTime devcloseddate, int deviationnr)
        {
            try
            {
                // Keeps only the first line of the title, so "Crack\r\nin wall" becomes "Crack". A
                // null title throws and is reported through Error.
                title = title.Split('\r', '\n').FirstOrDefault();
                // Caps the title at 150 characters, keeping the first 150.
                if (title.Length > 150) title = title.Substring(0, 150);
                var iclosed = devclosed ? 1 : 0;
                // The @ numbers map to the argument order of the Execute call: devId, title,
                // iclosed, devcloseddate, deviationnr.
                const string sql = "UPDATE t..KvalitetsKontrollDeviations SET DeviationTitle = @2, Closed=@3, ClosedDate=@4, DeviationNumber=@5 WHERE DeviationRef = @1";
                Connection.Execute(sql, devId, title, iclosed, devcloseddate, deviationnr);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - UpdateDeviatonTitle \n" + e.Message);
            }
        }



        /// <summary>
        /// Sett Status i t_KvalitetsKontrollDeviation til 2
        /// </summary>
        /// <param name="devId">DeviationRef</param>
        public void DeleteDeviation(int devId)
        {
            try
            {
                // This is a soft delete. The row stays with Status 2, so GetDeviations hides it
                // and GetNextUnhandledDeviation, which only takes null, 0 or -2, never claims it.
                const string sql = "UPDATE t..KvalitetsKontrollDeviations SET Status=2 WHERE DeviationRef = @1";
                Connection.Execute(sql, devId);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - DeleteDeviation \n" + e.Message);
            }
        }

        /// <summary>
        /// Lagre Order og Customer tilknyttet Deviation
        /// </summary>
        /// <param name="currentItem"></param>
        public void SaveOrderCustomer(DeviationInfo currentItem)
        {
            try
            {
                // Only OrderRef and CustomerRef change; Status and TrackingID are left as they
                // are.
                const string sql = "UPDATE t..KvalitetsKontrollDeviations " +
                                   "SET OrderRef = @2, CustomerRef = @3 " +
                                   "WHERE DeviationRef = @1";

                Connection.Execute(sql, currentItem.DeviationID, currentItem.Order, currentItem.Customer);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - SaveOrderCustomer \n" + e.Message);
            }
        }

        /// <summary>
        /// Henter gjeldene avvikerordre for valgt KK prosjekt
        /// </summary>
        /// <param name="project">KKProj</param>
        /// <returns>Int for DeviationOrder</returns>
        public int GetDeviationOrder(int project)
        {
            try
            {
                const string sql = "SELECT DeviationOrderRef " +
                                   "FROM t..KvalitetsKontrollProjectLink WHERE ProjectRef = @1";

                // Returns 0 on error, the same as a project whose DeviationOrderRef is 0.
                return Connection.GetSQL<int>(sql, project);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetDeviationOrder \n" + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Henter gjeldene avviksdebitor for valgt KK prosjekt 
        /// </summary>
        /// <param name="project">KK Prosjekt</param>
        /// <returns>Int for DeviationCustomer</returns>
        public int GetDeviationCustomer(int project)
        {
            try
            {
                const string sql = "SELECT DeviationCustomerRef " +
                                   "FROM t..KvalitetsKontrollProjectLink " +
                                   "WHERE ProjectRef = @1";

                // Returns 0 on error, the same as a project whose DeviationCustomerRef is 0.
                return Connection.GetSQL<int>(sql, project);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetDeviationCustomer \n" + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Sett TrackingId og OrderRef i t..KvalitetsKontrollDeviations pr DevratingRef (Avvik)
        /// </summary>
        /// <param name="deviationRef"></param>
        /// <param name="trackingID"></param>
        /// <param name="orderRef"></param>
        /// <param name="customerRef"></param>
        public void FinalizeDeviation(int deviationRef, int trackingID, int orderRef, int customerRef = -1)
        {
            try
            {
                // The default of -1 means "take the order's customer". GetCustomerForOrder gives 0
                // for an order with no Kundenr or on failure, and that 0 is stored.
                if (customerRef == -1)
                    customerRef = GetCustomerForOrder(orderRef);

                // Status 1 marks the deviation as handled. GetDeviations later turns the stored
                // TrackingID into an item number through GetItemNrFromTrackingID.
                Connection.Execute("UPDATE t..KvalitetsKontrollDeviations " +
                                   "SET Status = 1, TrackingID = @2, OrderRef = @3, CustomerRef = @4 " +
                                   "WHERE DeviationRef = @1",
                    deviationRef, trackingID, orderRef, customerRef);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - FinalizeDeviation \n" + e.Message);
            }
        }

        /// <summary>
        /// Hent Customer som er nr parameter
        /// </summary>
        /// <param name="orderRef"></param>
        /// <returns></returns>
        public int GetCustomerForOrder(int orderRef)
        {
            try
            {
                // ISNULL maps a null Kundenr to 0, which is also the value returned on error.
                return Connection.GetSQL<int>("SELECT ISNULL(Kundenr,0) " +
                                              "FROM c..ORDRE " +
                                              "WHERE Ordrenr = @1", orderRef);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetCustomerForOrder \n" + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Lagrer avvik i t..KvalitetsKontrollDeviations
        /// </summary>
        /// <param name="projectRef">Int for prosjekt (dim1)</param>
        /// <param name="deviation">Avviket i model</param>
        /// <returns></returns>
        public bool InsertDeviation(int projectRef, DeviationModel deviation)
        {
            try
            {
                var lukket = deviation.Lukket ? 1 : 0;
                // Trim is used only for the emptiness test, so a non-blank title is stored with
                // its original whitespace. A null avvikTittel throws and the method returns false.
                var tittel = (deviation.avvikTittel.Trim() == string.Empty)
                    ? "Ingen tittel angitt"
                    : deviation.avvikTittel;

                // Applies the same first-line and 150-character rules as UpdateDeviatonTitle.
                tittel = tittel.Split('\r', '\n').FirstOrDefault();
                if (tittel.Length > 150) tittel = tittel.Substring(0, 150);
                // For a closed deviation, the code first tries an insert that includes Closed and
                // ClosedDate. If LukketDato does not parse as yyyyMMddHHmmss, or that insert
                // throws, the empty catch falls through to the insert below, which stores the
                // deviation as open with no close date.
                if (deviation.Lukket)
                {
                    try
                    {
                        const string dateFormat = "yyyyMMddHHmmss";
                        // A null format provider makes ParseExact use the current culture.
                        var lukketdato = DateTime.ParseExact(deviation.LukketDato, dateFormat, null);
                        Connection.Execute("INSERT INTO t..KvalitetsKontrollDeviations " +
                                           "(ProjectRef, OrderRef, CustomerRef, DeviationRef," +
                                           " DeviationTitle, TrackingID, Status, DeviationNumber, RegistrationDate, Closed, ClosedDate) " +
                                           "VALUES (@1,0,0,@2,@3,0,0,@4,@5,@6,@7)",
                            projectRef,
                            deviation.AvvikId,
                            tittel,
                            deviation.AvviksNr,
                            deviation.RegistrertDato,
                            lukket,
                            lukketdato);
                        return true;
                    }
                    catch
                    {
                    }
                }
                // Status, TrackingID, OrderRef and CustomerRef all start at 0, which makes the row
                // eligible for GetNextUnhandledDeviation.
                Connection.Execute("INSERT INTO t..KvalitetsKontrollDeviations " +
                                   "(ProjectRef, OrderRef, CustomerRef, DeviationRef," +
                                   " DeviationTitle, TrackingID, Status, DeviationNumber, RegistrationDate, closed) " +
                                   "VALUES (@1,0,0,@2,@3,0,0,@4,@5,0)",
                    projectRef,
                    deviation.AvvikId,
                    tittel,
                    deviation.AvviksNr,
                    deviation.RegistrertDato);
                return true;
            }
            catch (Exception e)
            {
                // The message includes the project, ExtId and deviation number; e.Message follows
                // the number with no separator.
                OnError("KK - KKDbManager - InsertDeviation \n project " + projectRef + " = " + deviation.ExtId + ", deviation " + deviation.AvviksNr + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Hent DeviationModel for deviationID
        /// </summary>
        /// <param name="deviationID"></param>
        /// <returns></returns>
        public DeviationModel GetDeviationModel(int deviationID)
        {
            try
            {
                DeviationModel devRet = new DeviationModel();

                string sql = "SELECT DeviationTitle, DeviationNumber, ProjectRef " +
                             "FROM t..KvalitetsKontrollDeviations " +
                             "WHERE DeviationRef = @1";

                // Values are read by column name, so the selected column names must stay as they
                // are. Only AvvikId, AvviksNr, avvikTittel and ExtId are filled; other model
                // fields keep their defaults.
                IDictionary<string, object> iRet = Connection.GetDict(sql, deviationID);

                devRet.AvvikId = deviationID;
                devRet.AvviksNr = (int) iRet["DeviationNumber"];
                devRet.avvikTittel = iRet["DeviationTitle"].ToString();
                devRet.ExtId = iRet["ProjectRef"].ToString();

                return devRet;
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetDeviationModel \n" + e.Message);
            }

            // On failure the model comes back empty, with AvvikId not set.
            return new DeviationModel();
        }

        /// <summary>
        /// Claims one deviation with a DeviationRef above currentDevId and returns its ref, -1 when
        /// none qualifies, or 0 on error. It only considers rows whose Status is null, 0 or -2 and
        /// whose project link has DeviationHandling 1 or 2. Because a claimed row keeps Status -2
        /// until FinalizeDeviation sets 1, it stays eligible. Passing the last returned ref as
        /// currentDevId is what moves the scan forward.
        /// </summary>
        public int GetNextUnhandledDeviation(int currentDevId)
        {
            try
            {
                // One batch sets Status -2 and, through OUTPUT INTO the table variable, captures
                // which row it changed, so claiming and reading the ref cannot be split. UPDATE
                // TOP (1) has no ORDER BY, so the database may pick any qualifying row, not
                // necessarily the lowest ref.
                const string sql = "DECLARE @UpdatedDeviatons table (DeviationRef int);\r\n" +
                                   "UPDATE TOP (1) t..KvalitetsKontrollDeviations\r\n" +
                                   "SET Status = -2\r\n" +
                                   "OUTPUT inserted.DeviationRef\r\n" +
                                   "INTO @UpdatedDeviatons\r\n" +
                                   "WHERE (ISNULL(Status,0) = 0 OR (Status = -2)) AND DeviationRef> @1\r\n" +
                                   "AND projectref in (select projectref from t..KvalitetsKontrollProjectLink kkpl1 where kkpl1.projectref=projectref and deviationhandling in (1,2));\r\n" +
                                   "SELECT DeviationRef FROM @UpdatedDeviatons;";

                return Connection.GetSQLDefault(sql, -1, currentDevId);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetNextUnhandledDeviation \n" + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Hent neste ordrelinje for ordrenr parameter 
        /// </summary>
        /// <param name="orderRef"></param>
        /// <returns></returns>
        public int GetItemNumber(int orderRef)
        {
            try
            {
                return Connection.GetSQL<int>("SELECT(SELECT ISNULL(MAX(itemnr),0) FROM c..VARELNORDRE WHERE ordrenr = @1)+1", orderRef);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetItemNumber \n" + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Sjekker om produktet finnes i Varekatalogen
        /// </summary>
        /// <param name="vareNr"></param>
        /// <returns></returns>
        public bool ProductIsExisting(string vareNr)
        {
            try
            {
                // The SELECT yields 1 only when the product number exists, so any positive result
                // means it exists; an error gives false.
                return Connection.GetSQL<int>("SELECT 1 " +
                                              "WHERE EXISTS(SELECT * FROM c..VARER WHERE Varenr = @1)", vareNr) > 0;
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - ProductIsExisting \n" + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Sjekker om avvikslinje er lagt til
        /// </summary>
        /// <param name="orderRef"></param>
        /// <param name="itemNr"></param>
        /// <returns></returns>
        public bool OrderLineWasAdded(int orderRef, int itemNr)
        {
            try
            {
                // itemNr is sent as text, and the comparison with itemnr happens on the server.
                return Connection.GetSQL<int>("SELECT 1 " +
                                              "WHERE EXISTS(SELECT * FROM c..VARELNORDRE WHERE Ordrenr = @1 AND itemnr = @2)", orderRef, itemNr.ToString()) > 0;
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - OrderLineWasAdded \n" + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Opprett ny ordre
        /// </summary>
        /// <returns></returns>
        public int CreateNewOrder(int customer, string deviationname, int project = -1)
        {
            // Declared outside the try so the error message can include the project name fetched
            // so far.
            string proj = "";

            try
            {
                if (project == -1)
                    project = Project;

                proj = GetProjectName(project);
                // The order number is not set here; after Save the code reads it back from
                // Header["ordrenr"].
                var numberProvider = new ContractingOrderNumberProvider(Connection);
                var ordre = new UniOrder(Connection, numberProvider);
                ordre.Header.Add(new KeyValuePair<string, object>("dim1", project));
                ordre.Header.Add(new KeyValuePair<string, object>("Kundenr", customer));
                ordre.Header.Add(new KeyValuePair<string, object>("Fritekst", proj));

                // Kommentarer gets the deviation name when one is given and OrderWithDeviationName
                // is set, otherwise the project name. Either is cut to 99 characters, so a
                // 120-character name keeps its first 99. With an empty deviationname the settings
                // are not read at all.
                if (deviationname != "" && GetConnectionInfo().OrderWithDeviationName)
                {
                    if (deviationname.Length > 99)
                        deviationname = deviationname.Substring(0, 99);

                    ordre.Header.Add(new KeyValuePair<string, object>("Kommentarer", deviationname));
                }
                else
                {
                    if (proj.Length > 99) proj = proj.Substring(0, 99);
                    ordre.Header.Add(new KeyValuePair<string, object>("Kommentarer", proj));
                }

                // DateTime.Today has no time part; .Date keeps it that way.
                ordre.Header.Add(new KeyValuePair<string, object>("Ordredato", DateTime.Today.Date));
                ordre.Save();

                // Returns -1 on any failure, including a failed Save.
                return (int)ordre.Header["ordrenr"];
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - CreateNewOrder \n--" + deviationname + "--\n" + proj + "  " + project + "\n" + e.Message);
            }

            return -1;
        }

        /// <summary>
        /// Henter ID for alle ansatte
        /// </summary>
        /// <returns>Liste av ansatt ID</returns>
        public IList<Int32> GetEmployeesIds()
        {
            try
            {
                // Includes employees with no details row and those whose EmpStatus is null or 0.
                return Connection.GetList<Int32>("SELECT EmployeeNumber FROM c..tl_Employee e\r\n" +
                                                 "LEFT JOIN y..LN_EmployeeDetails ed ON e.EmployeeNumber = ed.EmpNo\r\n" +
                                                 "WHERE ISNULL(ed.EmpStatus,0) = 0");
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetEmployeesIds \n" + e.Message);
                return new List<int>();
            }
        }

        /// <summary>
        /// Henter Ansattes info ut i fra ansatt ID parameter
        /// </summary>
        /// <param name="empId">ID til ansatt som skal hentes</param>
        /// <returns>Ansatt objekt</returns>
        public IDictionary<string, object> GetEmployeeInfo(int empId)
        {
            try
            {

                // The dictionary is keyed by the aliases extId, Name, phoneNo, mobileNo, email,
                // Address, City, Postal_code and LastEdit. A missing phone becomes 0 and missing
                // mail or address parts become '-'. Each phone subquery takes one standard entry
                // of its type.
                return Connection.GetDict("SELECT tle.EmployeeNumber AS extId\r\n" +
                                          ", cn.Name\r\n" +
                                          ", ISNULL((SELECT TOP 1 CP.Phone FROM c..c_Phone CP WHERE CP.NameLink=tle.NameID AND CP.standard<>0 AND CP.phonetype=150101), 0) as phoneNo\r\n" +
                                          ", ISNULL((SELECT TOP 1 CP.Phone FROM c..c_Phone CP WHERE CP.NameLink=tle.NameID AND CP.standard<>0 AND CP.phonetype=150102), 0) as mobileNo\r\n" +
                                          ", ISNULL(ce.mailadr, '-') as email\r\n" +
                                          ", ISNULL(ca.Address,'-') as Address\r\n" +
                                          ", ISNULL(ca.City,'-') as City\r\n" +
                                          ", ISNULL(ca.Postal_code,'-') as Postal_code\r\n" +
                                          ", ISNULL(tle.LastEdit, CAST(-33690 as DATETIME)) as LastEdit\r\n" +
                                          "FROM c..tl_Employee AS tle\r\n" +
                                          "LEFT JOIN c..c_Name cn ON cn.ID = tle.NameID\r\n" +
                                          "LEFT JOIN c..c_Email ce ON ce.NameLink = tle.NameID AND ISNULL(ce.standard,0) <> 0\r\n" +
                                          "LEFT JOIN c..c_Address ca ON ca.NameLink = tle.NameID AND ISNULL(ca.mail,0) <> 0\r\n" +
                                          "WHERE tle.EmployeeNumber=@1", empId);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetEmployeeInfo \n" + e.Message);
            }

            // Returns null on failure, so callers must check for it before indexing the
            // dictionary.
            return null;
        }

        /// <summary>
        /// Henter navn på ordre
        /// </summary>
        /// <param name="orderNr"></param>
        /// <returns></returns>
        public string GetOrderName(int orderNr)
        {
            try
            {
                // Reads Kommentarer, the same field CreateNewOrder fills with the deviation or
                // project name.
                return Connection.GetSQL<string>("SELECT Kommentarer FROM c..ORDRE WHERE Ordrenr = @1", orderNr);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetOrderName \n" + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Henter navn på Debitor
        /// </summary>
        /// <param name="customerNr"></param>
        /// <returns></returns>
        public string GetCustomerName(int customerNr)
        {
            try
            {
                String sql = "SELECT n.Name\r\n" +
                             "FROM c..DEBITOR AS d\r\n" +
                             "LEFT JOIN c..c_Name AS n ON d.NameID = n.ID\r\n" +
                             "WHERE d.Kontonr = @1";

                // Follows the customer's NameID to c_Name; an error gives "".
                return Connection.GetSQL<string>(sql, customerNr);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetCustomerName \n" + e.Message);
            }

            return "";
        }

        /// <summary>
        /// Returns the item number as text, or "" when no order line has this TrackingID or the
        /// query fails.
        /// </summary>
        public String GetItemNrFromTrackingID(int trackingID)
        {
            try
            {
                return Connection.GetSQLDefault("SELECT itemnr FROM c..VARELNORDRE WHERE TrackingID = @1", "", trackingID);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetItemNrFromTrackingID \n" + e.Message);
            }

            return "";
        }

        /// <summary>
        /// Hent IDer for prosjekter som skal synkroniseres
        /// </summary>
        /// <returns></returns>
        public IList<Int32> GetSynIds()
        {
            try
            {
                // Returns linked projects whose SyncActive is 0 and that also exist as DimType 1
                // dimensions.
                return Connection.GetList<Int32>("SELECT ProjectRef FROM t..KvalitetsKontrollProjectLink WHERE SyncActive = 0 and projectref in (select dimtall from y..Dimensjon where DimType=1)");
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetSynIds \n" + e.Message);
                return new List<int>();
            }
        }


        public IList<Int32> GetAllProjects()
        {
            try
            {
                // Returns every DimType 1 dimension, whether or not it has a quality-control link
                // row.
                return Connection.GetList<Int32>("select dimtall from y..Dimensjon where DimType=1");
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetAllProjects \n" + e.Message);
                return new List<int>();
            }
        }


        /// <summary>
        /// Henter ConnectionInfoSync objektet fra t..SyncSettings
        /// </summary>
        /// <returns></returns>
        public ConnectionInfoSync GetConnectionInfo()
        {
            try
            {
                // Reads the settings row whose sync type is named 'KvalitetsKontroll'. A missing
                // or empty value throws inside the try, so it is reported through Error and null
                // is returned.
                string ci = Connection.GetSQLDefault<string>("SELECT ss.ConnectionInfo FROM t..SyncSettings ss\r\n" +
                                                             "LEFT JOIN t..SyncTypes AS st ON ss.SyncTypeRef = st.ID\r\n" +
                                                             "WHERE st.Name = 'KvalitetsKontroll'", "");

                if (String.IsNullOrEmpty(ci))
                    throw new Exception("Sync innstilinger er ikke set.");

                // Deserialises on every call with no caching. GetProjectObjectById and
                // CreateNewOrder use the result directly.
                return SerializeUtils.FromXmlString<ConnectionInfoSync>(ci);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetConnectionInfo \n" + e.Message);
            }

            return null;
        }

        /// <summary>
        /// lagre innstillinger for plugin
        /// </summary>
        /// <param name="syncActive"></param>
        /// <param name="handlingMode"></param>
        /// <param name="deviationOrder"></param>
        /// <param name="deviationCustomer"></param>
        public void SavePluginSettings(int syncActive, short handlingMode, int deviationOrder = -1, int deviationCustomer = -1)
        {
            try
            {
                // Mode 1 also stores DeviationOrderRef, mode 2 stores DeviationCustomerRef, and
                // any other mode leaves both refs unchanged. Only modes 1 and 2 make a project's
                // deviations eligible for GetNextUnhandledDeviation. The placeholder numbering
                // differs per statement, so the arguments must stay in their listed order.
                switch (handlingMode)
                {
                    case 1: //Ordre
                        Connection.Execute("UPDATE t..KvalitetsKontrollProjectLink SET DeviationHandling = @1, DeviationOrderRef = @2, SyncActive = @4 WHERE ProjectRef = @3",
                            handlingMode, deviationOrder, Project, syncActive);
                        break;
                    case 2: //Debitor
                        Connection.Execute("UPDATE t..KvalitetsKontrollProjectLink SET DeviationHandling = @1, DeviationCustomerRef = @2, SyncActive = @4 WHERE ProjectRef = @3",
                            handlingMode, deviationCustomer, Project, syncActive);
                        break;
                    default:
                        Connection.Execute("UPDATE t..KvalitetsKontrollProjectLink SET DeviationHandling = @1, SyncActive = @2 WHERE ProjectRef = @3", handlingMode, syncActive, Project);
                        break;
                }
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - SavePluginSettings \n" + e.Message);
            }
        }

        public Int32 GetCustomerNr(Int32 projectNr)
        {
            try
            {
                var sql = "select MainCustomerNo from c..ordercontract where dim1=@1";
                // Any error returns 0 without raising Error.
                return Connection.GetSQL<int>(sql, projectNr);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Hent ordrenr til første ordre koblet på prosjekt.
        /// </summary>
        /// <param name="projectNr"></param>
        /// <returns>Ordrenr som integer</returns>
        public Int32 GetFirstOrderNr(Int32 projectNr)
        {
            try
            {
                // Returns the lowest order number with this dim1; any error gives 0 silently.
                var sql = "select min(Ordrenr)from c..ORDRE where dim1 =@1";
                return Connection.GetSQL<int>(sql, projectNr);
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// Henter gjeldene innstillinger for prosjekt
        /// </summary>
        /// <returns>IDictionary med SyncActive, DeviationHandling, DeviationOrderRef og DeviationCustomerRef</returns>
        public IDictionary<string, object> GetPluginSettings(int project = -1)
        {
            try
            {
                const string sql = "SELECT SyncActive, DeviationHandling, DeviationOrderRef, DeviationCustomerRef FROM t..KvalitetsKontrollProjectLink WHERE ProjectRef = @1";
                // Applies the -1 sentinel: the instance's Project is used instead.
                if (project == -1)
                    project = Project;
                // Keys are the selected column names SyncActive, DeviationHandling,
                // DeviationOrderRef and DeviationCustomerRef.
                return Connection.GetDict(sql, project);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetPluginSettings \n" + e.Message);
            }

            // Returns null on failure, so callers must check for it before reading settings.
            return null;
        }

        /// <summary>
        /// Hent alle ordre i prosjekt
        /// </summary>
        /// <returns>Liste av ordrenr</returns>
        public IList<int> GetOrdersForProject()
        {
            try
            {
                return Connection.GetList<int>("SELECT Ordrenr FROM c..ORDRE WHERE dim1 = @1", Project);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetOrdersForProject \n" + e.Message);
            }

            return new List<int>();
        }

        /// <summary>
        /// Hent siste ordre distinct må endres etc..
        /// </summary>
        /// <param name="projectID"></param>
        /// <returns>Ordre nr</returns>
        public Int32 GetLastEditedOrderNumber(Int32 projectID = 0)
        {
            try
            {
                // Picks the project's order whose LastEdit equals the latest LastEdit among its
                // orders, and only counts order numbers not below the project number. The error
                // text calls this method GetLatestOrderNumber.
                const string sql = "SELECT ISNULL(Ordrenr,0) FROM c..ORDRE\r\n" +
                                   "WHERE dim1 = @1 AND Ordrenr >= @1 AND LastEdit =\r\n" +
                                   "(SELECT MAX(LastEdit) FROM c..ORDRE WHERE dim1 = @1)";

                // Applies the 0 sentinel: the instance's Project is used instead.
                if (projectID == 0)
                    projectID = Project;

                return Connection.GetSQL<int>(sql, projectID);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetLatestOrderNumber \n" + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Henter liste med debitorer som ikke er deaktivert
        /// </summary>
        /// <returns>ID til kunder</returns>
        public IList<Int32> GetCustomersForProject()
        {
            try
            {
                // The SQL has no @1, so the list holds every debitor whose Ikke_Aktiv is null or
                // 0, whatever Project is.
                return Connection.GetList<int>("SELECT Kontonr FROM c..DEBITOR WHERE ISNULL(Ikke_Aktiv,0) = 0", Project);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetCustomersForProject \n" + e.Message);
            }

            return new List<int>();
        }

        /// <summary>
        /// Henter hvilken debitor som er registrert på ordrekontrakten. Header-info for avviksrapport
        /// </summary>
        /// <returns>Kontonr på debitor</returns>
        public Int32 GetMainCustomer()
        {
            try
            {
                // Returns 0 both when the contract has no main customer and on error.
                return Connection.GetSQL<int>("SELECT ISNULL(MainCustomerNo,0) FROM c..OrderContract WHERE Dim1 = @1", Project);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetMainCustomer \n" + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Proxy til Unieconomy
        /// </summary>
        /// <returns></returns>
        public object GetConnectionUS()
        {
            // Not wrapped in try, so a null Connection throws to the caller.
            return Connection.US;
        }

        /// <summary>
        /// Sjekker om plugins er aktiverte i Unieconomy
        /// </summary>
        /// <returns>SyncID</returns>
        public int GetSyncSettings()
        {
            try
            {
                string sql = "SELECT TOP 1 ID FROM t..SyncSettings WHERE Enable=1 AND SyncTypeRef=10010;";
                // Returns the ID of one enabled settings row of this sync type, -1 when none
                // exists, or 0 on error.
                return Connection.GetSQLDefault(sql, -1);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - GetSyncSettings \n" + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Proxy til Unieconomy
        /// </summary>
        /// <returns></returns>
        public IUniClientConnection GetConnectionObj()
        {
            return Connection;
        }

        /// <summary>
        /// metode for å oppdatere "LastEdit" felt sånn at dette kan brukes til å avgjøre radene som skal bli hentet i XmlSync_DLL.Plugin.GetProjectObjects
        /// </summary>
        public void UpdateProjectLastEdit()
        {
            try
            {
                // Only touches the dimension row of this instance's Project; GetProjectObjectById
                // reads this value back as LastEdit.
                Connection.Execute("UPDATE y..Dimensjon SET LastEdit = GETDATE() WHERE DimTall = @1", Project);
            }
            catch (Exception e)
            {
                OnError("KK - KKDbManager - UpdateProjectLastEdit \n" + e.Message);
            }
        }

        /// <summary>
        /// Carries the text built by OnError to Error subscribers.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
            public string ErrorMessage;

            public ErrorEventArgs(string message)
            {
                ErrorMessage = message;
            }
        }
    }
}
