/// <summary>
/// Sets the Xceed DataGrid license key; the `KKConnectionLib` static constructor calls it.
/// </summary>
internal static class XceedDataGridLicense
{
    public static void Install()
    {
        Xceed.Wpf.DataGrid.Licenser.LicenseKey = "XCEED-LICENSE-KEY-PLACEHOLDER";
    }
}
