/*
 * Shows one project at a time. SetProject loads the project's orders, customers, plug-in settings
 * and stored deviations into the controls, SaveInputs writes them back, and DeleteChosen removes
 * ticked deviations at once. Control changes count as edits only while Loading is false, so values
 * that SetProject and Clear put in are never taken for user edits. SaveInputs ends by calling
 * SetProject, which clears the edit state that ChangesWereMade reports. SetProject must run before
 * SaveInputs or DeleteChosen, because only SetProject creates DataBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fennotor.Interop.UniV3.UserConnections;

namespace Fennotor.Integration.KvalitetsKontroll.OrderTab
{
    /// <summary>
    /// The order screen's "Kvalitetskontroll" tab for one project: whether it is uploaded to KK, how
    /// its deviations are handled, and the deviations stored for it.
    /// </summary>
    public partial class KKOrderTabView : Window
    {
        private KKDbManager DataBase;
        private int Project;
        /// <summary>
        /// True while code fills or resets the controls, so Edited ignores the change events that
        /// this raises.
        /// </summary>
        private bool Loading;
        private bool SettingsChanged;
        /// <summary>
        /// Holds the row objects whose committed cell edits SaveInputs must write back.
        /// DeviationInfo does not override Equals, so each row object is kept once however often it
        /// is edited.
        /// </summary>
        private readonly HashSet<DeviationInfo> EditedDeviations = new HashSet<DeviationInfo>();

        public KKOrderTabView(IUniClientConnection connection)
        {
            // Connection is set on the type rather than on an instance, so every KKDbManager that
            // SetProject creates later uses it.
            KKDbManager.Connection = connection;
            InitializeComponent();
        }

        public void SetProject(int project)
        {
            Clear();
            // Clear sets Loading back to false on its way out, so it is raised again here before
            // the controls are filled.
            Loading = true;
            try
            {
                Project = project;
                DataBase = new KKDbManager(project);
                DataBase.Error += (s, e) => MessageBox.Show(e.ErrorMessage);

                ExistingOrders.Orders = DataBase.GetOrdersForProject();
                ExistingCustomers.Customers = DataBase.GetCustomersForProject();
                OrderBox.ItemsSource = ExistingOrders.Orders;
                CustomerBox.ItemsSource = ExistingCustomers.Customers;

                IDictionary<string, object> settings = DataBase.ProjectIsAlreadyAdded() ? DataBase.GetPluginSettings() : null;
                if (settings != null)
                {
                    // SyncActive is stored inverted: 0 means the project is uploaded, which
                    // matches upload ? 0 : 1 in SaveInputs.
                    SyncCheckBox.IsChecked = Convert.ToInt32(settings["SyncActive"]) == 0;
                    // The unboxing cast needs the column to come back as a short. A value of 1
                    // ticks order handling and 2 ticks customer handling; any other value leaves
                    // NoHandling, set by Clear, in place.
                    short handling = (short)settings["DeviationHandling"];
                    OrderHandling.IsChecked = handling == 1;
                    CustomerHandling.IsChecked = handling == 2;
                    OrderBox.SelectedItem = settings["DeviationOrderRef"];
                    CustomerBox.SelectedItem = settings["DeviationCustomerRef"];
                }
                DeviationGrid.ItemsSource = DataBase.GetDeviations();
            }
            catch (Exception e)
            {
                MessageBox.Show("KK - KKOrderTabView - SetProject \n" + e.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        public bool ChangesWereMade()
        {
            return SettingsChanged || EditedDeviations.Count > 0;
        }

        public bool SaveInputs()
        {
            bool upload = SyncCheckBox.IsChecked == true;
            // The project joins the KK list only when upload is ticked and it is not on the list
            // yet. Any non-empty error text is shown, and the save goes on.
            if (upload && !DataBase.ProjectIsAlreadyAdded())
            {
                string error = DataBase.AddNewProjectToTheList();
                if (error != "")
                    MessageBox.Show(error);
            }

            short handling = (short)(OrderHandling.IsChecked == true ? 1 : CustomerHandling.IsChecked == true ? 2 : 0);
            DataBase.SavePluginSettings(upload ? 0 : 1, handling, (OrderBox.SelectedItem as int?) ?? -1, (CustomerBox.SelectedItem as int?) ?? -1);

            foreach (DeviationInfo deviation in EditedDeviations)
            {
                // The title, closed state, closed date and number are written for every edited
                // row, even when the check below then rejects its order or customer. For example,
                // Order 12 that is missing from ExistingOrders.Orders keeps its title change but
                // gets a message instead of SaveOrderCustomer.
                DataBase.UpdateDeviatonTitle(deviation.DeviationID, deviation.DeviationTitle, deviation.Closed, deviation.ClosedDate, deviation.DeviationNumber);
                // 0 is no order or customer; any other must be one the tab offers.
                if ((deviation.Order == 0 || ExistingOrders.Orders.Contains(deviation.Order)) &&
                    (deviation.Customer == 0 || ExistingCustomers.Customers.Contains(deviation.Customer)))
                    DataBase.SaveOrderCustomer(deviation);
                else
                    MessageBox.Show("Avvik " + deviation.DeviationNumber + ": ordre " + deviation.Order + " eller kunde " + deviation.Customer + " finnes ikke.");
            }

            SetProject(Project);
            return true;
        }

        public void Clear()
        {
            Loading = true;
            SyncCheckBox.IsChecked = false;
            NoHandling.IsChecked = true;
            OrderBox.ItemsSource = null;
            CustomerBox.ItemsSource = null;
            OrderName.Text = "";
            CustomerName.Text = "";
            DeviationGrid.ItemsSource = null;
            EditedDeviations.Clear();
            SettingsChanged = false;
            Loading = false;
        }

        private void Edited(object sender, RoutedEventArgs e)
        {
            if (!Loading)
                SettingsChanged = true;
        }

        private void OrderChosen(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as when Clear drops the items, skips the lookup, so this needs no
            // DataBase before SetProject has run.
            OrderName.Text = OrderBox.SelectedItem == null ? "" : DataBase.GetOrderName((int)OrderBox.SelectedItem);
            Edited(sender, e);
        }

        private void CustomerChosen(object sender, SelectionChangedEventArgs e)
        {
            CustomerName.Text = CustomerBox.SelectedItem == null ? "" : DataBase.GetCustomerName((int)CustomerBox.SelectedItem);
            Edited(sender, e);
        }

        private void DeviationEdited(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Ticking Chosen only marks a row for DeleteChosen, and a cancelled edit changes
            // nothing, so neither one is recorded.
            if (e.Column != ChosenColumn && e.EditAction == DataGridEditAction.Commit)
                EditedDeviations.Add((DeviationInfo)e.Row.Item);
        }

        private void DeleteChosen(object sender, RoutedEventArgs e)
        {
            var deviations = (IEnumerable<DeviationInfo>)DeviationGrid.ItemsSource ?? new List<DeviationInfo>();
            foreach (DeviationInfo deviation in deviations.Where(d => d.Chosen))
            {
                // Deletion happens at once rather than in SaveInputs. The row also leaves
                // EditedDeviations, so SaveInputs will not write it back.
                DataBase.DeleteDeviation(deviation.DeviationID);
                EditedDeviations.Remove(deviation);
            }
            DeviationGrid.ItemsSource = DataBase.GetDeviations();
        }
    }
}
