namespace Vellanex.Dallarel
{
    /// <summary>
    /// The data center's settings, filled from the program's settings at start (MainWindow.SetupCoreConfig).
    /// </summary>
    public static class Config
    {
        public static int HTTPPort = 31008;
        public static string Datafolder = "";
        public static string CustomTimezone = "";
        public static bool CustomTimezoneEnabled = false;
    }
}
