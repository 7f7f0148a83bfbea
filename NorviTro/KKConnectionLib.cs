/*
 * Exposes a WPF order-tab view to COM callers. A caller first assigns `us`, which builds the
 * connection that every view needs. `Activate` then shows a modal dialog, or `ActivateForDx` opens
 * a modeless window, keeps it and returns its native handle. `CheckSave`, `SaveData`, `Clear` and
 * `SetCurrent`/`SetProjectNumber` act only on the window kept by `ActivateForDx`. Each public
 * method catches its own exceptions, shows a message box and returns a failure value instead of
 * throwing to the COM caller.
 */
using System;
using System.Windows;
using System.Windows.Interop;

using Fennotor.Integration.KvalitetsKontroll.OrderTab;
using Fennotor.Interop.UniV3.UserConnections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace NorviTro
{
    /// <summary>
    /// No class interface is generated, and the fixed GUID is the identity under which COM
    /// registers the class.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("15E599BB-2F01-44CF-8E5D-9D83CDC8E95B")]
    public class KKConnectionLib
    {
        /// <summary>
        /// Runs once before the first instance or static use, so the grid license is set before any
        /// view is built.
        /// </summary>
        static KKConnectionLib()
        {
            // Set the Xceed DataGrid license.
            XceedDataGridLicense.Install();
        }

        public KKConnectionLib()
        {
            // The finalizer removes this subscription again.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }
        ~KKConnectionLib()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string assemblyFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), new AssemblyName(args.Name).Name + ".dll");
            try
            {
                return Assembly.LoadFrom(assemblyFile);
            }
            catch (Exception)
            {
                // Returning null tells the runtime that this handler could not resolve the
                // assembly.
                return null;
            }
        }

        /// <summary>
        /// Assigned only in `ActivateForDx`, so until then the methods that use it throw, and the
        /// catch blocks turn that into a message and a failure result.
        /// </summary>
        private KKOrderTabView Window;

        private IUniClientConnection Connection { get; set; }
        public dynamic us
        {
            get { return this.Connection.US; }
            // The setter replaces the connection. The getter reads `US` from the current
            // connection and throws if `us` was never set.
            set { this.Connection = ConnectionHelper.CreateUniClientConnectionFromUS(value); }
        }

        public bool CheckSave()
        {
            try
            {
                return !Window.ChangesWereMade();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Check save: " + ex.Message);
                // An error is reported as "no unsaved changes".
                return true;
            }
        }

        public bool SaveData(int number)
        {
            try
            {
                return Window.SaveInputs();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save data: " + ex.Message);
                return false;
            }
        }
        public bool SetCurrent(int no)
        {
            try
            {
                // `SetProjectNumber` catches its own exceptions, so failures come back as false.
                return SetProjectNumber(no);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Set current: " + ex.Message);
                return false;
            }
        }
        public bool Clear()
        {
            try
            {
                Window.Clear();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Clear: " + ex.Message);
                return false;
            }
        }
        public bool Activate()
        {
            try
            {
                if (Connection == null)
                    return false;

                // Blocks until closed and is not stored in `Window`, so the other methods cannot
                // reach it.
                var dlg = new KKOrderTabView(Connection);
                dlg.ShowDialog();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Activate: " + ex.Message);
                return false;
            }
        }
        public IntPtr ActivateForDx()
        {
            try
            {
                if (Connection == null)
                    return IntPtr.Zero;

                // Only one kept window exists at a time; the previous one is closed first.
                if (Window != null)
                    Window.Close();
                Window = new KKOrderTabView(Connection);
                Window.Width = 100;
                Window.Height = 100;
                Window.HorizontalAlignment = HorizontalAlignment.Left;
                Window.VerticalAlignment = VerticalAlignment.Top;
                Window.Show();

                WindowInteropHelper helper = new WindowInteropHelper(Window);
                // `EnsureHandle` creates the native window handle if it does not exist yet and
                // returns it.
                return helper.EnsureHandle();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Activate for dx: " + ex.Message);
            }

            // `IntPtr.Zero` is the failure value, returned after the error message.
            return IntPtr.Zero;
        }
        public bool SetProjectNumber(int projectNr)
        {
            try
            {
                Window.SetProject(projectNr);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Set project number: " + ex.Message);
            }
            return false;
        }
    }
}
