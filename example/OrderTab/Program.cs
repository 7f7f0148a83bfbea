// The ERP order screen's part, no more: it embeds the Kvalitetskontroll tab for one project and,
// when the window closes, saves what is unsaved. Usage: OrderTab PROJECTNUMBER (database from
// KK_DB). It builds here and runs only where WPF does (not under Mono).
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using NorviTro;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        int project = int.Parse(args[0]);
        var tab = new KKConnectionLib();
        tab.us = Environment.GetEnvironmentVariable("KK_DB");

        IntPtr handle = tab.ActivateForDx();
        tab.SetCurrent(project);

        // The screen sizes the tab after embedding it.
        var window = (Window)HwndSource.FromHwnd(handle).RootVisual;
        window.Width = 900;
        window.Height = 600;
        window.Closed += (s, e) => Dispatcher.ExitAllFrames();
        Dispatcher.Run();

        if (!tab.CheckSave())
            tab.SaveData(project);
    }
}
