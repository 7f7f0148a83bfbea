// Stand-in for Xceed's WPF DataGrid licenser (the real package isn't served here): it only keeps the key.
namespace Xceed.Wpf.DataGrid
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }
}
